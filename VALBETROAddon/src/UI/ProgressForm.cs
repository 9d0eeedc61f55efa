/*
 * Draws and fills the import progress window. Draw creates a fixed-border form with a two-column
 * matrix, bound to two user data sources, and a disabled OK button, and returns the form's UID.
 * AddMessage appends one numbered row per message, and Complete enables OK. All state is static,
 * so the latest Draw call is the one they act on. AddMessage and Complete do nothing until Draw
 * has run.
 */
using System.Text;
using VALBETRO.Addon.Infra;
using PELogic;
using SAPbouiCOM;

namespace VALBETRO.Addon.UI
{
    /// <summary>
    /// Form to show progress of Polish statement import 
    /// </summary>
    public class ProgressForm
    {
        /// <summary>
        /// Form type that the item event handler in PEInboundAddButton matches to recognise this
        /// window.
        /// </summary>
        internal const string strProgressFormType = "BSPImporting";
        /// <summary>
        /// UID of the OK button, which the item event handler checks for clicks and close
        /// permission.
        /// </summary>
        internal const string strOkButtonUID = "1";

        /// <summary>
        /// The whole SBO client
        /// </summary>
        private static SAPbouiCOM.Application SBO_Application;

        static SAPbouiCOM.Form oForm;
        static SAPbouiCOM.Matrix oMatrix;

        /// <summary>
        /// A row is written by setting these two sources and then copying them with SetLineData.
        /// </summary>
        static SAPbouiCOM.UserDataSource oUsrDSCol1, oUsrDSCol2;
        static SAPbouiCOM.Item oButtonItem;

        public static string Draw(SAPbouiCOM.Application app)
        {
            SBO_Application = app;

            SAPbouiCOM.Item oItem;
            SAPbouiCOM.Column oColumn;
            SAPbouiCOM.Button oButton;
            FormCreationParams oCreationPackage;

            oCreationPackage = (FormCreationParams)SBO_Application.CreateObject(BoCreatableObjectType.cot_FormCreationParams);
            oCreationPackage.BorderStyle = BoFormBorderStyle.fbs_Fixed;
            oCreationPackage.FormType = strProgressFormType;

            oForm = SBO_Application.Forms.AddEx(oCreationPackage);
            oForm.Title = DotNetResourceManager.GetString("PE_TXT_I_PROGRESSFORM_35");
            oForm.Left = 400;
            oForm.Top = 100;
            oForm.ClientHeight = 300;
            oForm.ClientWidth = 500;

            oItem = oForm.Items.Add("MTX01", BoFormItemTypes.it_MATRIX);
            oItem.Left = 6;
            oItem.Width = 488;
            oItem.Top = 6;
            oItem.Height = 264;

            //Generic objects for matrix fields
            oMatrix = oItem.Specific as SAPbouiCOM.Matrix;

            // Row numbers are stored as short text of up to 10 characters.
            oUsrDSCol1 = oForm.DataSources.UserDataSources.Add("UDS01", BoDataType.dt_SHORT_TEXT, 10);

            oColumn = oMatrix.Columns.Add("COL01", BoFormItemTypes.it_EDIT); // order number
            oColumn.TitleObject.Caption = "#"; // order number
            oColumn.DataBind.SetBound(true, null, "UDS01");
            oColumn.Width = 20;

            // Message text of up to 254 characters.
            oUsrDSCol2 = oForm.DataSources.UserDataSources.Add("UDS02", BoDataType.dt_LONG_TEXT, 254);

            oColumn = oMatrix.Columns.Add("COL02", BoFormItemTypes.it_EDIT); // message text
            oColumn.TitleObject.Caption = DotNetResourceManager.GetString("PE_TXT_I_HEADERMESSAGE_10");
            oColumn.DataBind.SetBound(true, null, "UDS02");
            oColumn.Width = 460;
            oColumn.Editable = false;

            oItem = oForm.Items.Add(strOkButtonUID, BoFormItemTypes.it_BUTTON);
            oItem.Left = 6;
            oItem.Width = 65;
            oItem.Top = 275;
            oItem.Height = 19;
            // Stays disabled until Complete runs. While it is disabled the item handler cancels
            // the form's close.
            oItem.Enabled = false;
            oItem.AffectsFormMode = false;

            oButtonItem = oItem;

            oButton = (SAPbouiCOM.Button)oItem.Specific;
            oButton.Caption = DotNetResourceManager.GetString("PE_TXT_I_OKBUTTON_6");

            oForm.Visible = true;

            // The caller keeps this UID as the open child form until the unload event clears it.
            return oForm.UniqueID;
        }

        public static void AddMessage(string strMsg, bool bErr)
        {
            if (oMatrix != null && oUsrDSCol2 != null)
            {

                EditText oEditColm2;

                // Adds one row, which the code below fills as the matrix's last row.
                oMatrix.AddRow(1, oMatrix.RowCount - 1);

                // The cell in column index 1 of the new last row. Only error messages get red
                // text.
                oEditColm2 = oMatrix.Columns.Item(1).Cells.Item(oMatrix.RowCount).Specific as EditText;

                if (bErr)
                {
                    oEditColm2.ForeColor = System.Drawing.Color.Red.ToArgb();
                }

                // set the content of UI via data source
                oUsrDSCol1.Value = oMatrix.RowCount.ToString();
                oUsrDSCol2.Value = strMsg;

                // Copies both data source values into the row, so they must be set first. For
                // example, the third message gets "3" in the number column.
                oMatrix.SetLineData(oMatrix.RowCount);

            }
        }

        public static void Complete()
        {
            if (oButtonItem != null)
            {
                oButtonItem.Enabled = true;
            }
        }
    }
}
