// Stand-in for the ERP client's UI API (SAPbouiCOM), not the real library: client sessions kept
// in memory in this process, their events, status bar, message box and DI company. No window.
using System;
using System.Collections.Generic;

namespace SAPbouiCOM
{
    public delegate void ItemEventHandler(string FormUID, ref ItemEvent pVal, ref bool BubbleEvent);
    public delegate void ProgressBarEventHandler(ref ProgressBarEvent pVal, ref bool BubbleEvent);
    public delegate void AppEventHandler(BoAppEventTypes EventType);

    /// <summary>
    /// Attaches an add-on to the client session opened under a connection string.
    /// </summary>
    public class SboGuiApi
    {
        private Application oApplication;

        public void Connect(string strConnectionString)
        {
            oApplication = Application.Find(strConnectionString);
        }

        public Application GetApplication(int iIndex)
        {
            return oApplication;
        }
    }

    /// <summary>
    /// One client session on a company database file.
    /// </summary>
    public class Application
    {
        private static Dictionary<string, Application> sessions = new Dictionary<string, Application>();

        private Forms forms;
        private StatusBar statusBar;
        private Company company;
        private BoLanguages language;

        public event ItemEventHandler ItemEvent;
        public event ProgressBarEventHandler ProgressBarEvent;
        public event AppEventHandler AppEvent;

        private Application(string strDatabaseFile, BoLanguages uiLanguage)
        {
            forms = new Forms(this);
            statusBar = new StatusBar(this);
            company = new Company(strDatabaseFile);
            language = uiLanguage;
        }

        #region Client side

        /// <summary>
        /// Client side: opens a session for a company database file under a connection string.
        /// </summary>
        public static Application OpenSession(string strConnectionString, string strDatabaseFile, BoLanguages uiLanguage)
        {
            Application oApplication = new Application(strDatabaseFile, uiLanguage);
            lock (sessions)
            {
                sessions[strConnectionString] = oApplication;
            }
            return oApplication;
        }

        /// <summary>
        /// Client side: true once an add-on has subscribed to the item events.
        /// </summary>
        public bool HasItemEventHandler
        {
            get { return ItemEvent != null; }
        }

        /// <summary>
        /// Client side: sends the shutdown app event.
        /// </summary>
        public void ShutDown()
        {
            if (AppEvent != null)
            {
                AppEvent(BoAppEventTypes.aet_ShutDown);
            }
        }

        #endregion

        internal static Application Find(string strConnectionString)
        {
            lock (sessions)
            {
                if (strConnectionString == null || !sessions.ContainsKey(strConnectionString))
                {
                    throw new ArgumentException("No client session for connection string " + strConnectionString);
                }
                return sessions[strConnectionString];
            }
        }

        public Forms Forms
        {
            get { return forms; }
        }

        public StatusBar StatusBar
        {
            get { return statusBar; }
        }

        public BoLanguages Language
        {
            get { return language; }
        }

        public Company Company
        {
            get { return company; }
        }

        /// <summary>
        /// Every event is sent whatever the filter.
        /// </summary>
        public void SetFilter(EventFilters oFilters)
        {
        }

        public object CreateObject(BoCreatableObjectType objectType)
        {
            return new FormCreationParams();
        }

        /// <summary>
        /// Writes the text and the buttons to standard output and reads the chosen button's number
        /// from standard input; at the end of input, or for no button's number, the default one.
        /// </summary>
        public int MessageBox(string Text, int DefaultBtn, string Btn1Caption, string Btn2Caption, string Btn3Caption)
        {
            string[] captions = new string[] { Btn1Caption, Btn2Caption, Btn3Caption };
            Console.WriteLine("[MessageBox] " + Text);
            for (int i = 0; i < captions.Length; i++)
            {
                if (!string.IsNullOrEmpty(captions[i]))
                {
                    Console.WriteLine("  " + (i + 1) + ": " + captions[i]);
                }
            }
            Console.Write("Button (default " + DefaultBtn + "): ");
            string strAnswer = Console.In.ReadLine();
            int iButton;
            if (strAnswer != null && int.TryParse(strAnswer.Trim(), out iButton)
                && iButton >= 1 && iButton <= captions.Length && !string.IsNullOrEmpty(captions[iButton - 1]))
            {
                return iButton;
            }
            return DefaultBtn;
        }

        /// <summary>
        /// Sends a user's action on a form to the item event subscribers, first as the before event
        /// and, unless a handler cancelled it, then as the after event. False when cancelled.
        /// </summary>
        internal bool SendItemEvent(Form oForm, string strItemUID, BoEventTypes eventType)
        {
            if (!RaiseItemEvent(oForm, strItemUID, eventType, true))
            {
                return false;
            }
            RaiseItemEvent(oForm, strItemUID, eventType, false);
            return true;
        }

        /// <summary>
        /// Sends one item event to the subscribers; false when a handler cancelled it.
        /// </summary>
        internal bool RaiseItemEvent(Form oForm, string strItemUID, BoEventTypes eventType, bool bBeforeAction)
        {
            bool bBubbleEvent = true;
            ItemEvent oEvent = new ItemEvent(oForm, strItemUID, eventType, bBeforeAction);
            if (ItemEvent != null)
            {
                ItemEvent(oForm.UniqueID, ref oEvent, ref bBubbleEvent);
            }
            return bBubbleEvent;
        }

        internal void SendProgressBarEvent(BoProgressBarEventTypes eventType)
        {
            bool bBubbleEvent = true;
            ProgressBarEvent oEvent = new ProgressBarEvent(eventType);
            if (ProgressBarEvent != null)
            {
                ProgressBarEvent(ref oEvent, ref bBubbleEvent);
            }
        }
    }

    /// <summary>
    /// The session's company: one DI company on its database file.
    /// </summary>
    public class Company
    {
        private string strDatabaseFile;
        private SAPbobsCOM.Company oDICompany;

        internal Company(string databaseFile)
        {
            strDatabaseFile = databaseFile;
        }

        public SAPbobsCOM.Company GetDICompany()
        {
            lock (this)
            {
                if (oDICompany == null)
                {
                    oDICompany = new SAPbobsCOM.Company(strDatabaseFile);
                }
                return oDICompany;
            }
        }
    }

    public class ItemEvent
    {
        private string strFormUID, strFormTypeEx, strItemUID;
        private BoEventTypes eventType;
        private bool bBeforeAction;

        internal ItemEvent(Form oForm, string itemUID, BoEventTypes type, bool beforeAction)
        {
            strFormUID = oForm.UniqueID;
            strFormTypeEx = oForm.TypeEx;
            strItemUID = itemUID;
            eventType = type;
            bBeforeAction = beforeAction;
        }

        public string FormUID { get { return strFormUID; } }
        public string FormTypeEx { get { return strFormTypeEx; } }
        public string ItemUID { get { return strItemUID; } }
        public BoEventTypes EventType { get { return eventType; } }
        public bool BeforeAction { get { return bBeforeAction; } }
    }

    public class ProgressBarEvent
    {
        private BoProgressBarEventTypes eventType;

        internal ProgressBarEvent(BoProgressBarEventTypes type)
        {
            eventType = type;
        }

        public BoProgressBarEventTypes EventType { get { return eventType; } }
    }

    public class EventFilters
    {
        public void Add(BoEventTypes eventType)
        {
        }
    }

    public class EventFiltersClass : EventFilters
    {
    }

    public class FormCreationParams
    {
        public BoFormBorderStyle BorderStyle { get; set; }
        public string FormType { get; set; }
    }

    /// <summary>
    /// Writes each text with its type to standard output and keeps the last one.
    /// </summary>
    public class StatusBar
    {
        private Application oApplication;
        private string strText;
        private BoStatusBarMessageType messageType;

        internal StatusBar(Application application)
        {
            oApplication = application;
        }

        public void SetText(string Text, BoMessageTime Seconds, BoStatusBarMessageType Type)
        {
            lock (this)
            {
                strText = Text;
                messageType = Type;
            }
            Console.WriteLine("[StatusBar " + Type + "] " + Text);
        }

        /// <summary>Client side: the last text, null before the first.</summary>
        public string Text
        {
            get { lock (this) { return strText; } }
        }

        /// <summary>Client side: the type of the last text.</summary>
        public BoStatusBarMessageType MessageType
        {
            get { lock (this) { return messageType; } }
        }

        public ProgressBar CreateProgressBar(string Text, int Maximum, bool Stoppable)
        {
            ProgressBar oProgressBar = new ProgressBar(oApplication, Maximum);
            oApplication.SendProgressBarEvent(BoProgressBarEventTypes.pbet_ProgressBarCreated);
            return oProgressBar;
        }
    }

    public class ProgressBar
    {
        private Application oApplication;

        internal ProgressBar(Application application, int iMaximum)
        {
            oApplication = application;
            Maximum = iMaximum;
        }

        public int Value { get; set; }
        public int Maximum { get; set; }

        public void Stop()
        {
            oApplication.SendProgressBarEvent(BoProgressBarEventTypes.pbet_ProgressBarStopped);
        }
    }
}
