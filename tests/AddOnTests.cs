using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PELogic;
using SAPbouiCOM;
using VALBETRO.Addon;
using VALBETRO.Addon.DI;
using VALBETRO.Addon.Infra;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The add-on as Main joins it, on the UI and data API stand-ins and the sample company.
    /// </summary>
    public class AddOnTests
    {
        /// <summary>
        /// Filled by Sample.Connect; Sample.Execute runs SQL on this database, so a row inserted
        /// here is seen by the add-on's own checks.
        /// </summary>
        private string strDatabase;
        private readonly SAPbouiCOM.Application oApplication;

        public AddOnTests()
        {
            oApplication = Sample.Connect(out strDatabase);
        }

        private string LogText()
        {
            // Joins the text of every file in the log folder. FileShare.ReadWrite lets it open a
            // file the logger still holds open for writing. Directory.GetFiles promises no order,
            // so the files' texts may join in any order.
            string strText = string.Empty;
            foreach (string strFile in Directory.GetFiles(Sample.LogFolder))
            {
                using (StreamReader oReader = new StreamReader(new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    strText += oReader.ReadToEnd();
                }
            }
            return strText;
        }

        /// <summary>
        /// Types the path of a copy of the file into the file dialog once it is shown. The copy's
        /// path has no capitals, as xdotool's shifted keys sometimes reach the dialog without Shift.
        /// </summary>
        private static void PickInTheFileDialog(string strFile)
        {
            string strCopy = Path.Combine(Sample.Profile, "picked.txt");
            File.Copy(strFile, strCopy, true);
            // search --sync waits until a visible window titled exactly Open exists, so this can
            // start before the add-on has shown the dialog; the path sits in single quotes inside
            // the sh -c string.
            Process oTyping = Process.Start("sh", "-c \"xdotool search --sync --onlyvisible --name '^Open$' && xdotool type --delay 20 '" + strCopy + "' && xdotool key Return\"");
            // Fails the test if the typing has not finished within 60 seconds.
            Assert.True(oTyping.WaitForExit(60000));
        }

        /// <summary>The progress form once its OK button is enabled, waiting up to a minute.</summary>
        private Form CompletedProgressForm()
        {
            Form oProgressForm = null;
            Assert.True(Sample.WaitFor(delegate()
            {
                try
                {
                    oProgressForm = oApplication.Forms.GetForm("BSPImporting", 1);
                    return oProgressForm.Items.Item("1").Enabled;
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }, 60));
            // The form found by the last successful poll.
            return oProgressForm;
        }

        [Fact]
        public void MainWithoutConnectionStringLogsAndReturns()
        {
            // No arguments, so the connection string is missing; Main must log the error and
            // return without throwing.
            PaymentEngine.Main(new string[0]);

            Assert.Contains("Error\t: Expected connection string as first cmd line argument is missing", LogText());
        }

        [Fact]
        public void LoggerMovesOnToTheNextFileAtTheSizeLimit()
        {
            // 1048576 characters, one mebibyte, fill the first file, so the next entry is expected
            // in Addon_BTHF_02.txt.
            Logger.GetLogger().Error(new string('x', 1048576));
            Logger.GetLogger().Error("after the limit");

            string strSecond = Path.Combine(Sample.LogFolder, "Addon_BTHF_02.txt");
            Assert.True(File.Exists(strSecond));
            string strLog = LogText();
            // Looks only at the text after the run of x, so the second entry must follow the first
            // in the joined log.
            Assert.Contains("after the limit", strLog.Substring(strLog.IndexOf(new string('x', 1048576)) + 1048576));
        }

        [Fact]
        public void LoadOfTheBankStatementFormAddsTheImportButton()
        {
            Form oForm = Client.Client.OpenBankStatementForm(oApplication, "PL", Sample.BankCode, Sample.Account);

            Item oButton = oForm.Items.Item("U_1001");
            Assert.Equal("Import From File", ((SAPbouiCOM.Button)oButton.Specific).Caption);
            // Left, Top, Width and Height, in that order.
            Assert.Equal(new[] { 285, 380, 110, 19 }, new[] { oButton.Left, oButton.Top, oButton.Width, oButton.Height });
            Assert.True(oButton.Enabled);

            // With item 10000029 disabled, pressing 10000028 must leave the add-on's button
            // disabled too.
            oForm.Items.Item("10000029").Enabled = false;
            oForm.Items.Item("10000028").Click(BoCellClickType.ct_Regular);
            Assert.False(oButton.Enabled);
        }

        [Fact]
        public void HouseBankLookUpAndFileCheck()
        {
            InboundHandlerContext context = new InboundHandlerContext();
            context.Country = "PL";
            context.BankCode = Sample.BankCode;
            context.CompanyAccountNumber = Sample.Account;
            bool bDefImport;
            // Country, bank code and account go in as the form would give them; GetBankContext
            // fills the format, account key, currency and format content from the house bank
            // account.
            InboundContextHelper.GetBankContext(context, out bDefImport);

            Assert.Equal(new[] { "PL_MT940", "1", "PLN" }, new[] { context.FormatName, context.BankAccountKey, context.CompanyCurrency });
            Assert.True(bDefImport);
            Assert.Contains("<ConversionRule>", context.FormatContent);

            // While no OBNH row has this hash the check gives false; after the insert for account
            // key 1 it gives true.
            context.FileMD5 = "D4C3B973C6F454FE4EEA87B0F2ABFDEF";
            Assert.False(InboundContextHelper.CheckFileCRC(context));
            Sample.Execute(strDatabase, "INSERT INTO OBNH (ActKey, FileCRC) VALUES (1, 'D4C3B973C6F454FE4EEA87B0F2ABFDEF')");
            Assert.True(InboundContextHelper.CheckFileCRC(context));

            context.CompanyAccountNumber = Sample.OtherAccount;
            // An account with no format makes the lookup throw, and FormatName is left empty
            // instead of keeping PL_MT940.
            Assert.ThrowsAny<Exception>(() => InboundContextHelper.GetBankContext(context, out bDefImport));
            Assert.Equal(string.Empty, context.FormatName);
        }

        [Fact]
        public void ImportForAnAccountWithoutFormatShowsError004()
        {
            Form oForm = Client.Client.OpenBankStatementForm(oApplication, "PL", Sample.BankCode, Sample.OtherAccount);

            oForm.Items.Item("U_1001").Click(BoCellClickType.ct_Regular);

            // The message comes after the click returns, so it is polled for up to 30 seconds.
            Assert.True(Sample.WaitFor(() => oApplication.StatusBar.Text != null, 30));
            Assert.Equal("No import file format is defined for house bank account " + Sample.OtherAccount, oApplication.StatusBar.Text);
            Assert.Equal(BoStatusBarMessageType.smt_Error, oApplication.StatusBar.MessageType);
        }

        /// <summary>
        /// Import From File as the user runs it: the file picked in the real file dialog (typed
        /// into it with xdotool), the progress form, its OK button and its closing.
        /// </summary>
        [Fact]
        public void ImportFromFileThroughTheProgressForm()
        {
            Form oForm = Client.Client.OpenBankStatementForm(oApplication, "PL", Sample.BankCode, Sample.Account);
            // Both start true, so the asserts below fail if the progress bar handler never runs.
            bool bClosedBeforeComplete = true, bOtherFormEvent = true;
            oApplication.ProgressBarEvent += delegate(ref ProgressBarEvent pVal, ref bool BubbleEvent)
            {
                // the progress form is drawn and the import about to start
                if (pVal.EventType == BoProgressBarEventTypes.pbet_ProgressBarCreated)
                {
                    // Tried while the import runs: closing the progress form and pressing 10000028
                    // on the bank statement form must both be refused, each call giving false.
                    bClosedBeforeComplete = oApplication.Forms.GetForm("BSPImporting", 1).Close();
                    bOtherFormEvent = oForm.Items.Item("10000028").Click(BoCellClickType.ct_Regular);
                }
            };
            List<string> events = new List<string>();
            oApplication.ItemEvent += delegate(string FormUID, ref ItemEvent pVal, ref bool BubbleEvent)
            {
                // Records every item event as form, item, event type and before flag, for the
                // check after closing.
                events.Add(FormUID + " " + pVal.ItemUID + " " + pVal.EventType + " " + pVal.BeforeAction);
            };

            oForm.Items.Item("U_1001").Click(BoCellClickType.ct_Regular);
            PickInTheFileDialog(Sample.Statement);

            Form oProgressForm = CompletedProgressForm();
            Assert.False(bClosedBeforeComplete);
            Assert.False(bOtherFormEvent);
            Assert.Equal("Operation completed successfully", oApplication.StatusBar.Text);
            // Two statements of the sample file are written for account key 1 with the file's
            // hash.
            Assert.Equal(2L, Sample.Execute(strDatabase, "SELECT COUNT(*) FROM OBNH WHERE ActKey = 1 AND FileCRC = 'D4C3B973C6F454FE4EEA87B0F2ABFDEF'"));

            Matrix oMatrix = (Matrix)oProgressForm.Items.Item("MTX01").Specific;
            // One row per status: the 15 codes that InboundHandlerTests expect for the same file.
            Assert.Equal(15, oMatrix.RowCount);
            Assert.EndsWith("] Loading the bank statement file", ((EditText)oMatrix.Columns.Item(1).Cells.Item(1).Specific).Value);
            Assert.EndsWith("] Parsing the bank statement file", ((EditText)oMatrix.Columns.Item(1).Cells.Item(2).Specific).Value);
            Assert.Equal("2", ((EditText)oMatrix.Columns.Item(0).Cells.Item(2).Specific).Value);

            // Once OK is pressed the close is not refused, and the bank statement form then gets
            // an after event of item 360000032 pressed.
            oProgressForm.Items.Item("1").Click(BoCellClickType.ct_Regular);
            Assert.True(oProgressForm.Close());
            Assert.Contains(oForm.UniqueID + " 360000032 et_ITEM_PRESSED False", events);
        }

        /// <summary>
        /// A file without a statement, while the status bar fails: the OK button is still enabled,
        /// and only the failure's messages are red.
        /// </summary>
        [Fact]
        public void FailedImportEnablesOkAndShowsOnlyErrorsInRed()
        {
            Form oForm = Client.Client.OpenBankStatementForm(oApplication, "PL", Sample.BankCode, Sample.Account);
            string strFile = Path.Combine(Sample.Profile, "nostatement.txt");
            // A file with no statement, which FileWithoutStatementFails002 expects to end in the
            // codes 101, 102, 103, 104, 002, 003.
            File.WriteAllText(strFile, "no statement\r\n");
            TextWriter oOut = Console.Out;
            // The status bar's error texts now throw; the finally restores the console even when
            // the click or the wait fails, so later tests write normally.
            Console.SetOut(new FailingErrorTextWriter(oOut));
            Form oProgressForm;
            try
            {
                oForm.Items.Item("U_1001").Click(BoCellClickType.ct_Regular);
                PickInTheFileDialog(strFile);
                oProgressForm = CompletedProgressForm();
            }
            finally
            {
                Console.SetOut(oOut);
            }

            Matrix oMatrix = (Matrix)oProgressForm.Items.Item("MTX01").Specific;
            List<bool> red = new List<bool>();
            for (int i = 1; i <= oMatrix.RowCount; i++)
            {
                // ForeColor is an ARGB int, so red is compared in that form.
                red.Add(((EditText)oMatrix.Columns.Item(1).Cells.Item(i).Specific).ForeColor == System.Drawing.Color.Red.ToArgb());
            }
            // Six rows, one per code; only the last two, those of the failure, are red.
            Assert.Equal(new[] { false, false, false, false, true, true }, red);
            oProgressForm.Items.Item("1").Click(BoCellClickType.ct_Regular);
            Assert.True(oProgressForm.Close());
        }

        /// <summary>Fails the status bar's error texts, which the client stand-in writes out.</summary>
        private class FailingErrorTextWriter : TextWriter
        {
            private TextWriter oInner;

            public FailingErrorTextWriter(TextWriter inner)
            {
                oInner = inner;
            }

            public override System.Text.Encoding Encoding
            {
                get { return oInner.Encoding; }
            }

            public override void Write(char value)
            {
                // TextWriter's other Write overloads end in this one unless overridden, so their
                // text reaches the inner writer one character at a time.
                oInner.Write(value);
            }

            public override void WriteLine(string value)
            {
                // Only lines with this prefix fail; all other console output passes through.
                if (value.StartsWith("[StatusBar smt_Error]"))
                {
                    throw new IOException("The status bar failed");
                }
                oInner.WriteLine(value);
            }
        }

        [Fact]
        public void CultureFallsBackToTheNeutralStrings()
        {
            // Polish is accepted, yet this key still gives the English text.
            Assert.True(DotNetResourceManager.SetCulture(BoLanguages.ln_Polish));
            Assert.Equal("Import From File", DotNetResourceManager.GetString("PE_TXT_I_IMPORTBUTTON_22"));

            // An unknown language value is accepted too, and the UI culture is set to en.
            Assert.True(DotNetResourceManager.SetCulture((BoLanguages)999));
            Assert.Equal("en", System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
            Assert.Equal("Operation failed", DotNetResourceManager.GetString("PE_TXT_I_ERROR003_110"));
        }
    }
}
