// Stand-in for the ERP client program, not the real client: it opens a client session of the UI
// API stand-in on a company database file, starts the add-on as the client does, opens the bank
// statement form for a house bank account and presses Import From File, as a user would.
using System;
using System.Threading;
using SAPbouiCOM;

namespace Client
{
    public class Client
    {
        private const string strBSPFormType = "12000004";
        private const string strProgressFormType = "BSPImporting";

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("Usage: Client.exe <company database file> <country> <bank code> <account>");
                return 2;
            }

            // 1. a client session, and the add-on started with its connection string
            string strConnStr = "Client-" + Guid.NewGuid().ToString("N");
            Application oApplication = Application.OpenSession(strConnStr, args[0], BoLanguages.ln_English);
            Thread oAddOn = new Thread(delegate() { VALBETRO.Addon.PaymentEngine.Main(new string[] { strConnStr }); });
            oAddOn.SetApartmentState(ApartmentState.STA);
            oAddOn.Start();
            while (!oApplication.HasItemEventHandler)
            {
                if (!oAddOn.IsAlive)
                {
                    Console.Error.WriteLine("The add-on ended without connecting");
                    return 1;
                }
                Thread.Sleep(100);
            }

            // 2. the bank statement form with the house bank account selected
            Form oForm = OpenBankStatementForm(oApplication, args[1], args[2], args[3]);

            // 3. Import From File
            oForm.Items.Item("U_1001").Click(BoCellClickType.ct_Regular);

            // 4. wait for the progress form's OK button or an error on the status bar
            Form oProgressForm = null;
            DateTime dtEnd = DateTime.Now.AddMinutes(2);
            while (DateTime.Now < dtEnd
                && (oApplication.StatusBar.Text == null || oApplication.StatusBar.MessageType != BoStatusBarMessageType.smt_Error))
            {
                try
                {
                    oProgressForm = oApplication.Forms.GetForm(strProgressFormType, 1);
                    if (oProgressForm.Items.Item("1").Enabled)
                    {
                        break;
                    }
                }
                catch (ArgumentException)
                {
                    oProgressForm = null;
                }
                Thread.Sleep(200);
            }

            if (oProgressForm != null)
            {
                Matrix oMatrix = (Matrix)oProgressForm.Items.Item("MTX01").Specific;
                for (int i = 1; i <= oMatrix.RowCount; i++)
                {
                    Console.WriteLine("[ProgressForm] " + ((EditText)oMatrix.Columns.Item(1).Cells.Item(i).Specific).Value);
                }
                oProgressForm.Items.Item("1").Click(BoCellClickType.ct_Regular);
                oProgressForm.Close();
            }

            oApplication.ShutDown();
            oAddOn.Join();
            return 0;
        }

        /// <summary>
        /// Opens the bank statement form with the items that the add-on reads and the house bank
        /// account selected in its combo boxes.
        /// </summary>
        public static Form OpenBankStatementForm(Application oApplication, string strCountry, string strBankCode, string strAccount)
        {
            FormCreationParams oParams = (FormCreationParams)oApplication.CreateObject(BoCreatableObjectType.cot_FormCreationParams);
            oParams.FormType = strBSPFormType;
            Form oForm = oApplication.Forms.AddEx(oParams);
            AddComboBox(oForm, "10000009", 20, strCountry);
            AddComboBox(oForm, "10000004", 40, strBankCode);
            AddComboBox(oForm, "10000003", 60, strAccount);
            AddComboBox(oForm, "10000028", 80, null);
            AddButton(oForm, "10000029", 400, 160);
            AddButton(oForm, "360000032", 6, 65);
            oForm.Open();
            return oForm;
        }

        private static void AddComboBox(Form oForm, string strUID, int iTop, string strValue)
        {
            Item oItem = oForm.Items.Add(strUID, BoFormItemTypes.it_COMBO_BOX);
            oItem.Left = 120;
            oItem.Top = iTop;
            oItem.Width = 160;
            oItem.Height = 14;
            if (strValue != null)
            {
                ((ComboBox)oItem.Specific).Select(strValue);
            }
        }

        private static void AddButton(Form oForm, string strUID, int iLeft, int iWidth)
        {
            Item oItem = oForm.Items.Add(strUID, BoFormItemTypes.it_BUTTON);
            oItem.Left = iLeft;
            oItem.Top = 380;
            oItem.Width = iWidth;
            oItem.Height = 19;
        }
    }
}
