/*
 * Adds an import button to the BSP form and runs a file import on its own thread when the button
 * is pressed. The thread reads the country, bank and account from the form, looks up a file
 * format, asks for a file and checks its MD5 against stored hashes. It then opens ProgressForm and
 * runs InboundHandler, sending its events to the progress form, the status bar and a progress bar.
 * The item event handler and the thread share static state: bInProcess, strParentFormUID,
 * strChildFormUID and oProgressBar.
 */
namespace VALBETRO.Addon.UI

{
    using System;
    using System.Text;
    using Infra;
    using PELogic;
    using System.IO;
    using System.Windows.Forms;
    using SAPbouiCOM;
    using System.Threading;

    /// <summary>
    /// Provides methods to add a button named "Import From File" 
    /// on the BSP form .
    /// </summary>
    public class PEInboundAddButton
    {
        // UID of the BSP form
        internal const string strBSPFormType = "12000004";

        /// <summary>
        /// UID of the added button. ItemEvent uses it to match presses and, on every other BSP form
        /// event, copies the create-new button's Enabled state onto it.
        /// </summary>
        private const string strPEButtonFromFileUID = "U_1001";
        /// <summary>
        /// UID of the BSP form whose button started the import. The worker thread reads its combo
        /// boxes, and after the progress form unloads this form's refresh button is clicked.
        /// </summary>
        private static string strParentFormUID;
        /// <summary>
        /// UID of the open progress form, or empty when none is open. While it is non-empty,
        /// ItemEvent screens before-events from every other form. The worker thread sets it from
        /// ProgressForm.Draw, and the progress form's unload event clears it.
        /// </summary>
        private static string strChildFormUID = string.Empty;

        private const string strBSPMenuUID = "1579";

        /// <summary>
        /// The country, bank and account combo boxes, read in that order by GetContextFromGUI.
        /// </summary>
        private const string strBSPFormCountryComboBoxUID = "10000009";
        private const string strBSPFormBankComboBoxUID = "10000004";
        private const string strBSPFormAcctComboBoxUID = "10000003";
        private const string strBSPFormCreateNewComboBoxUID = "10000028";
        private const string strBSPFormCreateNewButtonUID = "10000029";
        /// <summary>
        /// Clicked after the progress form unloads so the BSP form reloads its data.
        /// </summary>
        private const string strBSPFormRefreshButtonUID = "360000032";

        private const int BSP_FEATUREID = 26;

        /// <summary>
        /// True while an import is being prepared or run. The press handler starts no thread while
        /// it is set. The thread sets it under lockobj, and its finally clears it, as does a click
        /// on the enabled OK button.
        /// </summary>
        private static bool bInProcess = false;

        /// <summary>
        /// This form is used when user want to select a BSP file
        /// </summary>
        private static OpenFileDialog fileDlg = new OpenFileDialog();


        /// <summary>
        /// The SBO application into which the add-on will be embeded
        /// </summary>
        private static SAPbouiCOM.Application SBO_Application;

        /// <summary>
        /// Progress bar for import file
        /// </summary>
        private static SAPbouiCOM.ProgressBar oProgressBar = null;

        /// <summary>
        /// Kept in step with progress bar events: true when a bar is created, false when it stops.
        /// </summary>
        private static bool bProgressBarAlive = false;

        /// <summary>
        /// Guards the check-and-set of bInProcess so that two threads started close together cannot
        /// both go on.
        /// </summary>
        private static object lockobj = new object();

        static PEInboundAddButton()
        {
            // The .txt filter comes first, so it is the one selected when the dialog opens.
            fileDlg.Filter = "Text Documents (*.txt)|*.txt|All Files|*.*";
        }

        /// <summary>
        /// Event watcher to detect data send from SAP Business One client
        /// </summary>
        /// <param name="app">SAP Business One Application</param>
        /// <param name="pVal">SAP Business One event description</param>
        /// <param name="BubbleEvent">Determine whether to pass the event through to SAP Business One. Default is True</param>
        public static void SBO_Application_ItemEvent(SAPbouiCOM.Application app, ref ItemEvent pVal, ref bool BubbleEvent)
        {
            // Cached here because the worker thread and the InboundHandler callbacks have no
            // application parameter of their own.
            SBO_Application = app;

            SAPbouiCOM.Form oChildForm = null;
            Item oOkButtonItem = null;

            #region deal with the thread-based request

            // While a progress form is open, before-events are screened first. This makes the
            // progress form behave as modal.
            try
            {
                // deal with the before event if this is the before event
                if (strChildFormUID != string.Empty && pVal.BeforeAction)
                {
                    // A before-event from any other form is cancelled and focus returns to the
                    // progress form. GetForm with type and count 1 selects the first progress form
                    // instance.
                    if (pVal.FormTypeEx != ProgressForm.strProgressFormType)
                    {
                        oChildForm = SBO_Application.Forms.GetForm(ProgressForm.strProgressFormType, 1);
                        oChildForm.Select();
                        BubbleEvent = false;
                    }
                    else if (pVal.EventType == BoEventTypes.et_FORM_CLOSE)
                    {
                        // The close is cancelled until ProgressForm.Complete has enabled the OK
                        // button, so the window cannot be closed while an import is still running.
                        oChildForm = SBO_Application.Forms.Item(pVal.FormUID);
                        oOkButtonItem = oChildForm.Items.Item(ProgressForm.strOkButtonUID);
                        BubbleEvent = oOkButtonItem.Enabled;
                    }
                    else if (pVal.EventType == BoEventTypes.et_FORM_UNLOAD)
                    {
                        // Clearing the UID lifts the screen, so other forms take events again.
                        strChildFormUID = string.Empty;
                    }
                    else if (pVal.EventType == BoEventTypes.et_CLICK && pVal.ItemUID == ProgressForm.strOkButtonUID)
                    {
                        oChildForm = SBO_Application.Forms.Item(pVal.FormUID);
                        oOkButtonItem = oChildForm.Items.Item(ProgressForm.strOkButtonUID);
                        // An enabled OK button means the import has ended, so a click on it frees
                        // bInProcess for the next import.
                        if (oOkButtonItem.Enabled)
                        {
                            bInProcess = false;
                        }
                    }
                }

                if (pVal.FormTypeEx == strBSPFormType)
                {
                    oChildForm = SBO_Application.Forms.Item(pVal.FormUID);
                    #region Add Polish button
                    // The button is created after each BSP form load. The event filter is widened
                    // to all event types before the button is added.
                    if (!pVal.BeforeAction && pVal.EventType == BoEventTypes.et_FORM_LOAD)
                    {
                        EventFilters eFilters = new EventFiltersClass();
                        eFilters.Add(BoEventTypes.et_ALL_EVENTS);
                        SBO_Application.SetFilter(eFilters);

                        oOkButtonItem = oChildForm.Items.Item(strBSPFormCreateNewButtonUID); // Get Create New From File button
                        Item oButtonItem = oChildForm.Items.Add(strPEButtonFromFileUID, BoFormItemTypes.it_BUTTON);
                        oButtonItem.Top = oOkButtonItem.Top;
                        oButtonItem.Width = 110;
                        oButtonItem.Height = oOkButtonItem.Height;
                        // Places the button 5 px left of the create-new button, with the same top
                        // and height. For example, a left edge of 300 gives 300 - 110 - 5 = 185.
                        oButtonItem.Left = oOkButtonItem.Left - oButtonItem.Width - 5;
                        oButtonItem.Enabled = oOkButtonItem.Enabled;
                        SAPbouiCOM.Button oPEButton = oButtonItem.Specific as SAPbouiCOM.Button;
                        oPEButton.Caption = DotNetResourceManager.GetString("PE_TXT_I_IMPORTBUTTON_22");

                        Logger.GetLogger().Info("Add-on button \"Import From File\" has been added to BSP form");
                    }
                    else
                    {
                        // On every other BSP form event the added button mirrors the create-new
                        // button's enabled state. An event that comes before the button exists
                        // throws, and the catch below logs it.
                        oOkButtonItem = oChildForm.Items.Item(strBSPFormCreateNewButtonUID); // Get Create New From File button
                        Item oItem = oChildForm.Items.Item(strPEButtonFromFileUID); // Get Import From File button
                        oItem.Enabled = oOkButtonItem.Enabled;
                    }
                    if (!bInProcess)
                    {
                        // Only the after-action press starts an import. The thread is STA because
                        // it shows a Windows Forms OpenFileDialog, which needs a single-threaded
                        // apartment.
                        if (pVal.EventType == BoEventTypes.et_ITEM_PRESSED && pVal.ItemUID == strPEButtonFromFileUID && !pVal.BeforeAction)
                        {
                            oChildForm = SBO_Application.Forms.Item(pVal.FormUID);
                            // Recorded so the thread reads the combo boxes of the form that was
                            // actually pressed.
                            strParentFormUID = pVal.FormUID;
                            Thread oThread = new Thread(new ThreadStart(ImportBankStatement));
                            oThread.SetApartmentState(ApartmentState.STA);
                            oThread.Start();
                        }
                    }
                    #endregion
                }

                if (!pVal.BeforeAction && pVal.FormTypeEx == ProgressForm.strProgressFormType)
                {
                    if (pVal.ItemUID == ProgressForm.strOkButtonUID && pVal.EventType == BoEventTypes.et_CLICK)
                    {
                        bInProcess = false;
                    }
                    else if (pVal.EventType == BoEventTypes.et_FORM_UNLOAD)
                    {
                        // After the progress form unloads, the parent BSP form's refresh button is
                        // clicked.
                        oChildForm = SBO_Application.Forms.Item(strParentFormUID);
                        Item oItem = oChildForm.Items.Item(strBSPFormRefreshButtonUID);
                        oItem.Click(BoCellClickType.ct_Regular);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown. BubbleEvent keeps whatever value it had been
                // given before the failure.
                Logger.GetLogger().Error("PEInboundAddButton.SBO_Application_ItemEvent() meets error. Details: {0}", ex.ToString());
            }
            #endregion

        }

        public static void SBO_Application_ProgressBarEvent(ref ProgressBarEvent pVal, ref bool BubbleEvent)
        {
            // Progress bar events always pass through; the only effect here is the
            // bProgressBarAlive update.
            BubbleEvent = true;
            Logger.GetLogger().Info(Enum.GetName(typeof(BoProgressBarEventTypes), pVal.EventType));

            switch (pVal.EventType)
            {
                case BoProgressBarEventTypes.pbet_ProgressBarStopped:
                    bProgressBarAlive = false;
                    break;
                case BoProgressBarEventTypes.pbet_ProgressBarCreated:
                    bProgressBarAlive = true;
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Import from a BSP file
        /// </summary>
        private static void ImportBankStatement()
        {
            // Force single thread
            lock (lockobj)
            {
                // A second thread that gets here while an import is active returns without
                // changing any state.
                if (bInProcess)
                {
                    return;
                }
                bInProcess = true;
            }

            // child UI (ProgressForm) will replace parent UI
            strChildFormUID = string.Empty;
            // so get parent UI uid. parent UI is used for performing refreshing after Polish statement is imported
            string strUID = strParentFormUID;

            try
            {
                InboundHandlerContext context = new InboundHandlerContext();

                bool bDefImport = false;
                // Fills the country, bank, account and format fields of the context. Failures are
                // logged inside CheckFormatExist and not thrown, so the format checks below decide
                // whether to go on.
                CheckFormatExist(ref context, strUID, ref bDefImport); // get country, bank and account code

                // When no format is defined for the account, an error is reported and the thread
                // stops. The finally still clears bInProcess.
                if (context.FormatName == string.Empty)
                {
                    SBO_Application.StatusBar.SetText(string.Format(DotNetResourceManager.GetString("PE_TXT_I_ERROR004_110"),
                        context.CompanyAccountNumber), BoMessageTime.bmt_Medium, BoStatusBarMessageType.smt_Error);
                    return;
                }

                // A format was found but has no content, so the import cannot go on.
                if (context.FormatContent == string.Empty)
                {
                    SBO_Application.StatusBar.SetText(string.Format(DotNetResourceManager.GetString("PE_TXT_I_ERROR008_110"),
                        context.CompanyAccountNumber), BoMessageTime.bmt_Medium, BoStatusBarMessageType.smt_Error);
                    return;
                }

                // An empty path means the dialog was cancelled or failed, and nothing is imported.
                string strFilePath = OpenFileDialog();

                if (strFilePath == string.Empty)
                {
                    return;
                }

                context.FilePath = strFilePath;

                // A true result means this file's hash is already stored. The user is then asked,
                // and only the first button (Yes, returned as 1) lets the import go on.
                if (CheckFileCRC(context))
                {
                    int retVal = SBO_Application.MessageBox(DotNetResourceManager.GetString("PE_TXT_I_FILECHECKSUM_120"),
                        1, DotNetResourceManager.GetString("PE_TXT_I_MSGBOXYES_6"), DotNetResourceManager.GetString("PE_TXT_I_MSGBOXNO_6"), string.Empty);

                    if (retVal != 1)
                    {
                        return;
                    }
                }

                // From here on ItemEvent treats the returned form as the open child and cancels
                // events on other forms.
                strChildFormUID = ProgressForm.Draw(SBO_Application); // show ProgressForm, 

                // Set again after the checks; the lock block at the start has already set it.
                bInProcess = true;

                try
                {
                    // show process of importing statement
                    oProgressBar = SBO_Application.StatusBar.CreateProgressBar(DotNetResourceManager.GetString("PE_TXT_I_PROGRESSFORM_35"), 100, false);

                }
                catch (Exception exp)
                {
                    Logger.GetLogger().Error("Can't get a progress bar. details: {0}" + exp.ToString());
                }

                // The import still runs without a progress bar; SetProgress skips updates while
                // the field is null.
                if (oProgressBar == null)
                {
                    Logger.GetLogger().Error("Can't get a progress bar.");
                }

                InboundHandler oImporter = new InboundHandler(context); // equal to : handler = new InboundHandler() , load fileFormat   
                // The handler works through the DI company object from SboAppWrapper rather than
                // the UI application.
                oImporter.SBOCompany = SboAppWrapper.GetInstance().GetDICompany();

                oImporter.StatusUpdate += new PELogic.InboundHandler.StatusUpdateHandler(handler_StatusUpdate); // show update info in ProgressForm
                oImporter.Complete += new PELogic.InboundHandler.ProcessCompleteHandler(handler_Complete);

                // Error enables the OK button and shows a status bar error. Progress passes
                // percentages to SetProgress.
                oImporter.Error += new PELogic.InboundHandler.StatusUpdateHandler(handler_Error);
                oImporter.Progress += new PELogic.ProgressChangeHandler(handler_Progress);

                // Start runs the whole import and calls its handlers on this thread, so the
                // finally below clears bInProcess once the import has ended.
                oImporter.Start();
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Error("PEInboundAddButton.ImportBankStatement() meets error. Details: {0}", ex.ToString());
            }
            finally
            {
                // Runs on every exit path, including the early returns, so a failed check never
                // blocks later presses.
                bInProcess = false;
            }
        }

        #region Method for ImportBankStatement()

        /// <summary>
        /// Get country, bank and account info from UI (BSP)
        /// </summary>
        /// <param name="strFormUID"></param>
        /// <param name="context"></param>
        private static void GetContextFromGUI(string strFormUID, ref InboundHandlerContext context)
        {
            // Reads Selected.Value from each combo box. Any error is logged and then rethrown, so
            // CheckFormatExist sees it.
            try
            {
                SAPbouiCOM.Form oForm = SBO_Application.Forms.Item(strFormUID);

                SAPbouiCOM.Item oItem = null;
                SAPbouiCOM.ComboBox oComboBox = null;

                string strCountry = string.Empty,
                    strBank = string.Empty,
                    strAcct = string.Empty;

                oItem = oForm.Items.Item(strBSPFormCountryComboBoxUID);
                oComboBox = oItem.Specific as SAPbouiCOM.ComboBox;
                strCountry = oComboBox.Selected.Value;

                oItem = oForm.Items.Item(strBSPFormBankComboBoxUID);
                oComboBox = oItem.Specific as SAPbouiCOM.ComboBox;
                strBank = oComboBox.Selected.Value;

                oItem = oForm.Items.Item(strBSPFormAcctComboBoxUID);
                oComboBox = oItem.Specific as SAPbouiCOM.ComboBox;
                strAcct = oComboBox.Selected.Value;

                context.Country = strCountry;
                context.BankCode = strBank;
                context.CompanyAccountNumber = strAcct;
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Error("PEInboundAddButton.GetContextFromGUI() meets error. Details: {0}", ex.ToString());
                throw ex;
            }

        }

        /// <summary>
        /// Check if PE Inbound file format is defined using defined bank and account
        /// </summary>
        /// <param name="context"></param>
        private static void CheckFormatExist(ref InboundHandlerContext context, string strFormUID, ref bool bDefImport)
        {
            // Errors from either step are logged and swallowed here. The caller then judges the
            // outcome by the context's format fields.
            try
            {
                // retrieve the bank and account info from GUI
                GetContextFromGUI(strFormUID, ref context);
                // Fills the format fields of the context from the bank and account; bDefImport
                // comes back unused here.
                VALBETRO.Addon.DI.InboundContextHelper.GetBankContext(context, out bDefImport);
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Error("PEInboundAddButton.CheckFormatExist() meets error. Details: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Ask user to select a BSP file
        /// </summary>
        /// <returns>Full path of the file
        /// Empty string if nothing hpappens
        /// </returns>
        private static string OpenFileDialog()
        {
            // Stays empty when the dialog is cancelled or throws.
            string strFilePath = string.Empty;

            try
            {
                // Shown with ForegroundWindow.Instance as its owner window.
                DialogResult dr = fileDlg.ShowDialog(ForegroundWindow.Instance);

                if (dr == DialogResult.OK)
                {
                    strFilePath = fileDlg.FileName;
                }
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Error("PEInboundAddButton.OpenFileDialog() meets error. Details: {0}", ex.ToString());
            }
            return strFilePath;
        }

        /// <summary>
        /// Calculate MD5 Hash of file and check if it's existed in table
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private static bool CheckFileCRC(InboundHandlerContext context)
        {
            bool bFileExist = false;
            FileStream oFileStream = null;

            try
            {
                // Opened read-only, and other readers may still open the file.
                oFileStream = new FileStream(context.FilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                System.Security.Cryptography.MD5 MD5Checksum = new System.Security.Cryptography.MD5CryptoServiceProvider();
                byte[] data = MD5Checksum.ComputeHash(oFileStream);

                for (int i = 0; i < data.Length; i++)
                {
                    // Each hash byte becomes two uppercase hex digits appended to context.FileMD5.
                    // For example, 10 formats as "A" and is padded to "0A", and 255 gives "FF".
                    // The 16-byte MD5 thus gives 32 characters.
                    context.FileMD5 += string.Format("{0:X}", data[i]).PadLeft(2, '0');
                }

                // check if it's existed in table
                bFileExist = VALBETRO.Addon.DI.InboundContextHelper.CheckFileCRC(context);
            }
            catch (Exception ex)
            {
                // On any failure the result stays false, so the import goes on without the
                // duplicate prompt.
                Logger.GetLogger().Error("PEInboundAddButton.CalculateAndCheckFileCRC() meets error. Details: {0}", ex.ToString());
            }
            finally
            {
                // The stream is closed on every path, whether the hash succeeded or not.
                if (oFileStream != null)
                {
                    oFileStream.Close();
                }
            }

            return bFileExist;
        }

        #region InboundHandler's Complete/Error/StatusUpdate/Progress event handler
        private static void handler_StatusUpdate(Status args)
        {
            try
            {
                // Every progress form line begins with the local time, such as "[14:05:09] ".
                string strTimestamp = string.Format("[{0:HH:mm:ss}] ", DateTime.Now);
                string strMessage = string.Empty;

                if (args is ErrorStatus)
                {
                    // The resource key is built from the status code. For example, an error with
                    // code 12 looks up "PE_TXT_I_ERROR12_110", and other statuses use the STATUS
                    // prefix.
                    strMessage = DotNetResourceManager.GetString(string.Format("PE_TXT_I_ERROR{0}_110", args.Code));
                }
                else
                {
                    strMessage = DotNetResourceManager.GetString(string.Format("PE_TXT_I_STATUS{0}_110", args.Code));
                }

                // Fills the resource text's placeholders with the status arguments, in order.
                strMessage = string.Format(strMessage, args.Arguments.ToArray());

                if (args is ErrorStatus)
                {
                    // has exception, include it in the message
                    Exception excep = (args as ErrorStatus).InnerException;
                    // The inner exception's text is appended only when its message is not blank.
                    if (excep != null && excep.Message.Trim().Length > 0)
                    {
                        strMessage += (". " + string.Format(DotNetResourceManager.GetString("PE_TXT_I_ERROR000_110"), excep.Message));
                    }
                }

                // Error lines are shown in red in the progress form.
                ProgressForm.AddMessage(strTimestamp + strMessage, args is ErrorStatus);

                Logger.GetLogger().Info("{0}", args.ToString());
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Error("PEInboundAddButton.handler_StatusUpdate() meets error. Details: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Two separate try blocks, so that a status bar failure does not stop the OK button from
        /// being enabled.
        /// </summary>
        private static void handler_Complete(System.Xml.XmlDocument doc)
        {
            try
            {
                string strText = DotNetResourceManager.GetString("PE_TXT_I_STATUS116_110");
                SBO_Application.StatusBar.SetText(strText, BoMessageTime.bmt_Medium, BoStatusBarMessageType.smt_Success);
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Error("PEInboundAddButton.handler_Complete() meets error. Details: {0}", ex.ToString());
            }

            try
            {
                // Enabling OK lets the progress form close, and a click on it releases bInProcess.
                ProgressForm.Complete();
            }
            catch (Exception)
            {
                Logger.GetLogger().Error("Can't make progress form not modal");
            }
        }

        private static void handler_Error(Status args)
        {
            // error in Polish statement importing
            try
            {
                // First, so a status bar error does not leave the OK button disabled.
                ProgressForm.Complete();

                // The error text is fixed; the status details go only to the log.
                string strText = DotNetResourceManager.GetString("PE_TXT_I_ERROR003_110");
                SBO_Application.StatusBar.SetText(strText, BoMessageTime.bmt_Medium, BoStatusBarMessageType.smt_Error);

                Logger.GetLogger().Error("{0}", args.ToString());
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Error("PEInboundAddButton.handler_Error() meets error. Details: {0}", ex.ToString());
            }
        }

        private static void handler_Progress(int i)
        {
            try
            {
                SetProgress(i);
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Error("PEInboundAddButton.handler_Progress() meets error. Details: {0}", ex.ToString());
            }

        }
        #endregion

        /// <summary>
        /// Ignores values above 100 and any call while no bar exists.
        /// </summary>
        private static void SetProgress(int i)
        {
            Logger.GetLogger().Info("Progress bar value: {0}", i);
            try
            {
                if (oProgressBar != null && i <= 100)
                {
                    try
                    {
                        oProgressBar.Value = i;

                        // At 100 the bar is stopped and dropped, so later values are ignored until
                        // a new import creates another bar.
                        if (i == 100)
                        {
                            oProgressBar.Stop();
                            oProgressBar = null;
                            System.GC.Collect();
                            Logger.GetLogger().Info("Progress bar stops in SetProgress()");
                        }
                    }
                    catch (Exception)
                    {
                        // If setting a value below 100 fails, the bar is treated as lost: a new
                        // one is created and the value is applied again. A failure at 100 only
                        // leaves the bar as it is.
                        if (i < 100)
                        {
                            oProgressBar = null;
                            System.GC.Collect();
                            oProgressBar = SBO_Application.StatusBar.CreateProgressBar(DotNetResourceManager.GetString("PE_TXT_I_PROGRESSFORM_35"), 100, false);
                            Logger.GetLogger().Error("Recreate a progress bar successfully. Progress bar current value: {0}, maximum : {1}", i, oProgressBar.Maximum);
                            oProgressBar.Value = i;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If recreating the bar also fails, the field is cleared so later calls skip it.
                oProgressBar = null;
                System.GC.Collect();
                Logger.GetLogger().Error("PEInboundAddButton.SetProgress() meets error, can't get a progress bar. Details: {0}", ex.ToString());
            }
        }
        #endregion //Method for ImportStatement()
    }
}
