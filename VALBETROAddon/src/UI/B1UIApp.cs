/*
 * Holds the UI and localization helpers. ForegroundWindow presents whatever window is currently in
 * front as an IWin32Window, so a message box can be given an owner without a form of its own.
 * B1CultureManager turns an SAP Business One UI language into a .NET culture name.
 * DotNetResourceManager uses that name to choose the culture in which embedded resource strings
 * are read. GetString reads with the culture SetCulture stored; if SetCulture has not run,
 * GetString creates the resource manager itself while the stored culture is still null.
 */
using System;
using System.Windows.Forms;
using SAPbouiCOM;
using PELogic;
using VALBETRO.Addon.UI;
namespace VALBETRO.Addon.UI
{
    /// <summary>
    /// Singleton: the private constructor leaves the static field as the only instance, reached
    /// through Instance.
    /// </summary>
    public class ForegroundWindow : IWin32Window
    {
        private ForegroundWindow() { }

        //Single instance that represents the foreground Win32 window
        private static ForegroundWindow _fwindow = new ForegroundWindow();

        //This is what you will access.
        public static IWin32Window Instance
        {
            get { return _fwindow; }
        }

        //GetForegroundWindow is a static method in the user32 DLL.   
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        //Implement the interface so this object can be passed to other 
        //methods requiring a Windows Handle.
        IntPtr IWin32Window.Handle
        {
            // The handle is fetched from user32 on every read, not stored, so it names the window
            // in front at the moment a caller asks and may differ between two reads.
            get { return GetForegroundWindow(); }
        }
    }
}

namespace VALBETRO.Addon.Infra
{
#region B1culture
    public class B1CultureManager
    {
        /// <summary>
        /// Returns a culture name such as "de-DE" for ln_German; some entries are language-only,
        /// like "en" for ln_English_Cy or "no" for ln_Norwegian. Any language not listed falls
        /// through the switch and gives an empty string, which SetCulture treats as unsupported.
        /// </summary>
        public static string MapLanguageName(SAPbouiCOM.BoLanguages Bol)
        {
            string strName = string.Empty;

            switch (Bol)
            {
                case BoLanguages.ln_Czech_Cz:
                    strName = "cs-CZ";
                    break;

                case BoLanguages.ln_Danish:
                    strName = "da-DK";
                    break;

                case BoLanguages.ln_Dutch:
                    strName = "nl-NL";
                    break;

                case BoLanguages.ln_English:
                    strName = "en-US";
                    break;

                case BoLanguages.ln_English_Cy:
                    strName = "en";
                    break;

                case BoLanguages.ln_English_Gb:
                    strName = "en-GB";
                    break;

                case BoLanguages.ln_Finnish:
                    strName = "fi-FI";
                    break;

                case BoLanguages.ln_French:
                    strName = "fr-FR";
                    break;

                case BoLanguages.ln_German:
                    strName = "de-DE";
                    break;

                case BoLanguages.ln_Greek:
                    strName = "el-GR";
                    break;

                case BoLanguages.ln_Hungarian:
                    strName = "hu-HU";
                    break;

                case BoLanguages.ln_Italian:
                    strName = "it-IT";
                    break;

                case BoLanguages.ln_Japanese_Jp:
                    strName = "ja-JP";
                    break;

                case BoLanguages.ln_Norwegian:
                    strName = "no";
                    break;

                case BoLanguages.ln_Polish:
                    strName = "pl-PL";
                    break;

                case BoLanguages.ln_Portuguese:
                    strName = "pt-PT";
                    break;

                case BoLanguages.ln_Portuguese_Br:
                    strName = "pt-BR";
                    break;

                case BoLanguages.ln_Russian:
                    strName = "ru-RU";
                    break;

                case BoLanguages.ln_Slovak_Sk:
                    strName = "sk-SK";
                    break;

                case BoLanguages.ln_Spanish:
                    strName = "es-ES";
                    break;

                case BoLanguages.ln_Spanish_La:
                    strName = "es-CO";
                    break;

                case BoLanguages.ln_Swedish:
                    strName = "sv-SE";
                    break;

                case BoLanguages.ln_Chinese:
                    strName = "zh-CN";
                    break;

                case BoLanguages.ln_TrdtnlChinese_Hk:
                    strName = "zh-TW";
                    break;

                case BoLanguages.ln_Korean_Kr:
                    strName = "ko-KR";
                    break;

                case BoLanguages.ln_Hebrew:
                    strName = "he-IL";
                    break;
            }
            return strName;
        }
    }
#endregion

#region Resource
    public class DotNetResourceManager
    {
        /// <summary>
        /// Base name of the embedded resource strings, used by SetCulture and GetString alike.
        /// </summary>
        const string strResourceBaseName = "VALBETRO.Addon.Resource.Resources";

        /// <summary>
        /// Shared static state, created by SetCulture or lazily by GetString while still null.
        /// </summary>
        static System.Resources.ResourceManager resMngr;

        /// <summary>
        /// Culture passed to every GetString lookup; it stays null until SetCulture succeeds.
        /// </summary>
        static System.Globalization.CultureInfo culture;

        /// <summary>
        /// Maps the B1 language, stores the culture, makes it the current thread's UI culture and
        /// creates a new resource manager. Returns false, after logging, if any of these steps
        /// throws.
        /// </summary>
        public static bool SetCulture(SAPbouiCOM.BoLanguages Bol)
        {
            string strCultureName = string.Empty;
            bool bRet = false;
            try
            {
                strCultureName = B1CultureManager.MapLanguageName(Bol);
                if (strCultureName == string.Empty)
                {
                    //Log unsupported B1 language 
                    Logger.GetLogger().Error("Language {0} is not supported in add-on.", Enum.GetName(typeof(SAPbouiCOM.BoLanguages), Bol));
                    // An unmapped language is logged but still succeeds, using neutral English.
                    strCultureName = "en";
                }

                culture = new System.Globalization.CultureInfo(strCultureName);
                // Applies only to the thread running this call.
                System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
                resMngr = new System.Resources.ResourceManager(strResourceBaseName, System.Reflection.Assembly.GetExecutingAssembly());
                bRet = true;
            }
            catch (Exception e)
            {
                Logger.GetLogger().Error("Logger.SetCulture() meets error. Details: {0}", e.ToString());
                return false;
            }

            return bRet;
        }

        public static string GetString(string strId)
        {
             string strRet = string.Empty;
            try
            {
                // Lets GetString work even if SetCulture never ran.
                if (resMngr == null)
                {
                    resMngr = new System.Resources.ResourceManager(strResourceBaseName, System.Reflection.Assembly.GetExecutingAssembly());
                }
                // With culture still null, ResourceManager uses the thread's current UI culture. A
                // missing key returns null rather than the empty default; only an exception leaves
                // the empty string, after logging.
                strRet = resMngr.GetString(strId,culture);
            }
            catch (Exception e)
            {
                Logger.GetLogger().Error("Logger.GetString() meets error when reading string {1}. Details: {0}", e.ToString(), strId);
            }
            return strRet;
        }
        
    }
#endregion
}
