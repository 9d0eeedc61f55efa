using System;
using SAPbouiCOM;
using VALBETRO.Addon.Infra;
using VALBETRO.Addon.UI;

namespace VALBETRO.Addon
{
    /// <summary>
    /// Holds the add-on's connection to the ERP client and hands the client's
    /// events to the add-on.
    /// </summary>
    public class SboAppWrapper
    {
        #region ■ member var

        /// <summary>The one shared instance</summary>
        private static SboAppWrapper m_Instance = new SboAppWrapper();

        /// <summary>The connected SBO client</summary>
        private SAPbouiCOM.Application SBO_Application = null;

        #endregion

        #region ■ constructor
        /// =================================================
        /// <summary   title="CTOR">constructor</summary>
        private SboAppWrapper()
        {
        }
        #endregion

        #region ■ member function
        /// =================================================
        /// <summary title="GetInstance">The one shared instance</summary>
        public static SboAppWrapper GetInstance()
        {
            return m_Instance;
        }

        /// =================================================
        /// <summary title="Connect">Connects to the client session, sets the culture of its
        /// language and subscribes to its events</summary>
        /// <param name="strConnStr">Connection string given by the client</param>
        /// <returns>false when the connection fails</returns>
        public bool Connect(string strConnStr)
        {
            try
            {
                SboGuiApi oGuiApi = new SboGuiApi();
                oGuiApi.Connect(strConnStr);
                SBO_Application = oGuiApi.GetApplication(-1);

                DotNetResourceManager.SetCulture(SBO_Application.Language);

                SBO_Application.AppEvent += new AppEventHandler(SBO_Application_AppEvent);
                SBO_Application.ProgressBarEvent += new ProgressBarEventHandler(PEInboundAddButton.SBO_Application_ProgressBarEvent);
                SBO_Application.ItemEvent += new ItemEventHandler(SBO_Application_ItemEvent);
                return true;
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Error("SboAppWrapper.Connect() meets error. Details: {0}", ex.ToString());
                return false;
            }
        }

        /// =================================================
        /// <summary title="GetDICompany">The DI company of the connected client</summary>
        public SAPbobsCOM.Company GetDICompany()
        {
            return (SAPbobsCOM.Company)SBO_Application.Company.GetDICompany();
        }
        #endregion

        #region ■ private member function

        private void SBO_Application_ItemEvent(string FormUID, ref ItemEvent pVal, ref bool BubbleEvent)
        {
            PEInboundAddButton.SBO_Application_ItemEvent(SBO_Application, ref pVal, ref BubbleEvent);
        }

        /// <summary>
        /// The client shuts down: the message loop of Main ends, and so does the add-on.
        /// </summary>
        private void SBO_Application_AppEvent(BoAppEventTypes EventType)
        {
            if (EventType == BoAppEventTypes.aet_ShutDown)
            {
                System.Windows.Forms.Application.Exit();
            }
        }
        #endregion
    }
}
