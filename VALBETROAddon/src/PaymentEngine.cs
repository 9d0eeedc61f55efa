/*
 * Starts the add-on process: it initializes logging, connects to SAP Business One with the
 * connection string given as the first argument, then keeps the process alive on a Windows Forms
 * message loop. A missing argument or a failed connection ends Main early, and any exception is
 * logged rather than rethrown.
 */
using System;
using System.Windows.Forms;
using PELogic;
using VALBETRO.Addon.UI;
using VALBETRO.Addon.DI;
using VALBETRO.Addon.Infra;
using SAPbobsCOM;
using SAPbouiCOM;

namespace VALBETRO.Addon
{
    public class PaymentEngine
    {
        /// <summary>
        /// Connects to SAP Business One and runs the message loop.
        /// </summary>
        /// <param name="args">Array of arguments.  The first argument is the connection string.</param>
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                Logger.Initialize("BTHF");

                // Without an argument only a log entry is written; no message box is shown.
                if (args.Length < 1)
                {
                    Logger.GetLogger().Error("Expected connection string as first cmd line argument is missing");
                    return;
                }

                string sConnStr = args[0];
                if (!SboAppWrapper.GetInstance().Connect(sConnStr))
                {
                    System.Windows.Forms.MessageBox.Show(ForegroundWindow.Instance, "Failed to connect to SAP Business One", "SAP Business One BTHF", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Run with no form keeps processing messages on this STA thread until
                // Application.Exit or ExitThread is called.
                System.Windows.Forms.Application.Run();
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Error("Error happens in Main(). details: {0}", ex.ToString());
            }
        }
    }
}
