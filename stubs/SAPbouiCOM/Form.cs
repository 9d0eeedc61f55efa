// Stand-in for the ERP client's UI API (SAPbouiCOM), not the real library: forms and their items
// kept in memory; a user's action on them goes to the item events.
using System;
using System.Collections.Generic;

namespace SAPbouiCOM
{
    public class Forms
    {
        private Application oApplication;
        private List<Form> forms = new List<Form>();
        private int iLastID = 0;

        internal Forms(Application application)
        {
            oApplication = application;
        }

        /// <summary>
        /// An unknown UniqueID throws ArgumentException here, as GetForm does below; the library
        /// throws a COMException instead, so code that catches one of these types will not catch
        /// the other.
        /// </summary>
        public Form Item(string UniqueID)
        {
            lock (forms)
            {
                Form oForm = forms.Find(delegate(Form f) { return f.UniqueID == UniqueID; });
                if (oForm == null)
                {
                    throw new ArgumentException("Form - Invalid Form: " + UniqueID);
                }
                return oForm;
            }
        }

        /// <summary>
        /// The count-th (from 1) open form of that type.
        /// </summary>
        public Form GetForm(string Type, int TypeCount)
        {
            lock (forms)
            {
                List<Form> ofType = forms.FindAll(delegate(Form f) { return f.TypeEx == Type; });
                if (TypeCount < 1 || TypeCount > ofType.Count)
                {
                    throw new ArgumentException("Form - Not found: " + Type + ", " + TypeCount);
                }
                return ofType[TypeCount - 1];
            }
        }

        /// <summary>
        /// The new form's UniqueID is always F_ followed by a running count, and only FormType is
        /// read from the parameters; the library takes UniqueID, BorderStyle and its other settings
        /// from them.
        /// </summary>
        public Form AddEx(FormCreationParams oCreationParams)
        {
            lock (forms)
            {
                Form oForm = new Form(oApplication, "F_" + (++iLastID), oCreationParams.FormType);
                forms.Add(oForm);
                return oForm;
            }
        }

        internal void Remove(Form oForm)
        {
            lock (forms)
            {
                forms.Remove(oForm);
            }
        }
    }

    public class Form
    {
        private Application oApplication;
        private string strUniqueID, strTypeEx;
        private Items items;
        private DataSources dataSources = new DataSources();

        internal Form(Application application, string uniqueID, string typeEx)
        {
            oApplication = application;
            strUniqueID = uniqueID;
            strTypeEx = typeEx;
            items = new Items(this);
        }

        internal Application Application
        {
            get { return oApplication; }
        }

        public string UniqueID { get { return strUniqueID; } }
        public string TypeEx { get { return strTypeEx; } }
        public string Title { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int ClientHeight { get; set; }
        public int ClientWidth { get; set; }
        public bool Visible { get; set; }
        public Items Items { get { return items; } }
        public DataSources DataSources { get { return dataSources; } }

        /// <summary>
        /// Brings the form to the front; there is no window, so nothing changes.
        /// </summary>
        public void Select()
        {
        }

        #region Client side

        /// <summary>
        /// Client side: the user opens the form, which sends its load event (an after event only).
        /// </summary>
        public void Open()
        {
            Visible = true;
            oApplication.RaiseItemEvent(this, string.Empty, BoEventTypes.et_FORM_LOAD, false);
        }

        /// <summary>
        /// Client side: the user closes the form; false when an event handler cancelled it.
        /// </summary>
        public bool Close()
        {
            if (!oApplication.SendItemEvent(this, string.Empty, BoEventTypes.et_FORM_CLOSE)
                || !oApplication.SendItemEvent(this, string.Empty, BoEventTypes.et_FORM_UNLOAD))
            {
                return false;
            }
            oApplication.Forms.Remove(this);
            return true;
        }

        #endregion
    }

    public class Items
    {
        private Form oForm;
        private List<Item> items = new List<Item>();

        internal Items(Form form)
        {
            oForm = form;
        }

        public Item Item(string UniqueID)
        {
            lock (items)
            {
                Item oItem = items.Find(delegate(Item i) { return i.UniqueID == UniqueID; });
                if (oItem == null)
                {
                    throw new ArgumentException("Item - Invalid item: " + UniqueID);
                }
                return oItem;
            }
        }

        public Item Add(string UniqueID, BoFormItemTypes Type)
        {
            lock (items)
            {
                Item oItem = new Item(oForm, UniqueID, Type);
                items.Add(oItem);
                return oItem;
            }
        }
    }

    public class Item
    {
        private Form oForm;
        private string strUniqueID;
        private object oSpecific;

        internal Item(Form form, string uniqueID, BoFormItemTypes type)
        {
            oForm = form;
            strUniqueID = uniqueID;
            Enabled = true;
            switch (type)
            {
                case BoFormItemTypes.it_BUTTON:
                    oSpecific = new Button();
                    break;
                case BoFormItemTypes.it_COMBO_BOX:
                    oSpecific = new ComboBox();
                    break;
                case BoFormItemTypes.it_MATRIX:
                    oSpecific = new Matrix(form);
                    break;
                default:
                    oSpecific = new EditText();
                    break;
            }
        }

        public string UniqueID { get { return strUniqueID; } }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool Enabled { get; set; }
        public bool AffectsFormMode { get; set; }
        public object Specific { get { return oSpecific; } }

        /// <summary>
        /// Sends the click, then the item pressed event; false when a handler cancelled one.
        /// </summary>
        public bool Click(BoCellClickType ClickType)
        {
            return oForm.Application.SendItemEvent(oForm, strUniqueID, BoEventTypes.et_CLICK)
                && oForm.Application.SendItemEvent(oForm, strUniqueID, BoEventTypes.et_ITEM_PRESSED);
        }
    }

    public class DataSources
    {
        private UserDataSources userDataSources = new UserDataSources();

        public UserDataSources UserDataSources { get { return userDataSources; } }
    }

    public class UserDataSources
    {
        private Dictionary<string, UserDataSource> sources = new Dictionary<string, UserDataSource>();

        /// <summary>
        /// DataType and Length are ignored here, so a value of any length is kept; the library
        /// defines the source's type and size from them.
        /// </summary>
        public UserDataSource Add(string UID, BoDataType DataType, int Length)
        {
            UserDataSource oSource = new UserDataSource();
            sources[UID] = oSource;
            return oSource;
        }

        internal UserDataSource Item(string UID)
        {
            return sources[UID];
        }
    }

    public class UserDataSource
    {
        public string Value { get; set; }
    }
}
