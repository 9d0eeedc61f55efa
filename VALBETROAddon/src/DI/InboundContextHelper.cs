/*
 * Resolves, for one inbound bank file, the house bank account settings and import format it needs,
 * and checks whether the same file was already recorded. GetBankContext fills the passed context
 * in three steps that must run in order. First, a DSC1 query matched on the context's country,
 * bank code and account gives the format name, account key and statement flag. Next, the company
 * service gives the local currency. Last, that same service reads the format's content from OFRM
 * by format name. CheckFileCRC joins OBNH to the same DSC1 account to look for the file's hash.
 * Both methods build their SQL text from context values passed through EscapeSqlValue.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using VALBETRO.Addon;
using PELogic;
using SAPbobsCOM;
using VALBETRO.Addon.UI;
namespace VALBETRO.Addon.DI
{
    public class InboundContextHelper
    {
        /// <summary>
        /// Reads everything from the connection returned by SboAppWrapper and writes the results
        /// into contxt rather than returning them; bDefImport is the only value passed back
        /// directly. A failure in any of the three steps is logged with the account details and
        /// rethrown, so after an exception the context may hold only part of the data.
        /// </summary>
        public static void GetBankContext(InboundHandlerContext contxt,out bool bDefImport)
        {
            // Cleared first so that a null field in the recordset leaves an empty string rather
            // than a value from an earlier call; bDefImport starts false because an out parameter
            // must be set on every path.
            contxt.FormatName = string.Empty;
            contxt.BankAccountKey = string.Empty;
            bDefImport = false;
            try {
                #region Get House Bank Account Information
                Company company = SboAppWrapper.GetInstance().GetDICompany();
                string strSQL = null;
                
                const string queryHanaDBTemplate = "SELECT \"FilePlug\",\"AbsEntry\",\"ImpStmt\" FROM DSC1 WHERE \"Country\"='{0}' AND \"BankCode\"='{1}' AND \"Account\"='{2}'";
                const string queryMSSQLDBTemplate = "SELECT FilePlug,AbsEntry,ImpStmt FROM DSC1 WHERE Country='{0}' AND BankCode='{1}' AND Account='{2}'";

                // dst_MAXDB gets the template with quoted identifiers; dst_DB_2 and every other
                // server type get the unquoted one.
                switch (company.DbServerType)
                {
                    case BoDataServerTypes.dst_MAXDB:
                        strSQL = queryHanaDBTemplate;
                        break;

                    case BoDataServerTypes.dst_DB_2:
                        strSQL = queryMSSQLDBTemplate;
                        break;
                    default:
                        strSQL = queryMSSQLDBTemplate;
                        break;
                }

                // Query recordset
                strSQL = string.Format(strSQL, EscapeSqlValue(contxt.Country), EscapeSqlValue(contxt.BankCode), EscapeSqlValue(contxt.CompanyAccountNumber));
                SAPbobsCOM.Recordset rst;
                object objReturn;
            try
            {
                // A new Recordset business object is requested on each call and runs the formatted
                // query.
                rst = (Recordset)company.GetBusinessObject(BoObjectTypes.BoRecordset);
                rst.DoQuery(strSQL);

                //     If no records were returned.
                if (rst.EoF)
                {

                        // Items are not available.
                        Logger.GetLogger().Error("No record found for house bank account: country = {0}, bankcode = {1}, account = {2}"
                            , contxt.Country, contxt.BankCode, contxt.CompanyAccountNumber);
                }

                    //Read Data 0:FilePlug, 1:Abs entry, 2:Import statement indicator
                    objReturn = rst.Fields.Item(0).Value;
                    // Only the current first row is read, by field positions 0 to 2 that follow
                    // the column order of the SELECT, so changing that order changes which context
                    // property gets which column.
                    if (objReturn != null)
                    {
                        contxt.FormatName = objReturn.ToString();
                    }

                    objReturn = rst.Fields.Item(1).Value;
                    if (objReturn != null)
                    {
                        contxt.BankAccountKey = objReturn.ToString();
                    }

                    objReturn = rst.Fields.Item(2).Value;
                    if (objReturn != null)
                    {
                        // Only the exact text "Y" sets the flag; "N", lower-case "y" or any other
                        // text leaves it false.
                        bDefImport = (objReturn.ToString()== "Y");
                    }
                }
                catch(Exception ex)
                {
                    // Logs the lookup values with the full exception text, then passes the
                    // exception on so the later steps do not run.
                    Logger.GetLogger().Error("InboundContextHelper::GetBankContext() meets erorr when reading recordset: country = {0}, bankcode = {1}, account = {2}. Details: {3}", contxt.Country, contxt.BankCode, contxt.CompanyAccountNumber, ex.ToString());
                    throw ex;
                }
                #endregion

                #region Get Company Currency
                CompanyService oCompanySrv = null;
                try
                {
                    oCompanySrv = company.GetCompanyService();
                    // The LocalCurrency of the company admin settings becomes the context's
                    // company currency; oCompanySrv is kept for the blob read below.
                    contxt.CompanyCurrency = oCompanySrv.GetAdminInfo().LocalCurrency;
                }
                catch(Exception ex) {
                    Logger.GetLogger().Error("InboundContextHelper::GetBankContext() meets erorr when getting company currency from oCompanySrv.GetAdminInfo().LocalCurrency. Details: {0}", ex.ToString());
                    throw ex;
                }
                #endregion

                #region Get File Format Detail
                // Depends on both earlier steps: oCompanySrv comes from the currency step, and the
                // key value is the FormatName read from DSC1, which is empty if that field was
                // null.
                try
                {
                    BlobParams oBlobParams = oCompanySrv.GetDataInterface(CompanyServiceDataInterfaces.csdiBlobParams) as BlobParams;
                    // The two key segments select the OFRM row whose Name is the format name and
                    // whose FrmatType is "I"; FileContnt is the column returned.
                    oBlobParams.Table = "OFRM";
                    oBlobParams.Field = "FileContnt";

                    BlobTableKeySegment oKeySegment1 = oBlobParams.BlobTableKeySegments.Add();
                    oKeySegment1.Name = "Name";
                    oKeySegment1.Value = contxt.FormatName;

                    BlobTableKeySegment oKeySegment2 = oBlobParams.BlobTableKeySegments.Add();
                    oKeySegment2.Name = "FrmatType";
                    oKeySegment2.Value = "I";

                    Blob oBlob = oCompanySrv.GetBlob(oBlobParams);
                    // The blob content arrives as Base64 text; it is decoded to bytes and those
                    // bytes are read as UTF-8, so the context holds the format file as plain text.
                    contxt.FormatContent = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(oBlob.Content));
                }
                catch(Exception ex) {
                    Logger.GetLogger().Error("InboundContextHelper::GetBankContext() meets erorr when getting blob. Details: {0}", ex.ToString());
                    throw ex;
                }
                oCompanySrv = null;
                #endregion
            }
            catch (Exception ex)
            {
                // Catches what the inner blocks rethrow and throws it again to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Returns true when OBNH already has a row whose FileCRC equals the context's FileMD5 and
        /// whose ActKey is the AbsEntry of the DSC1 account matched by country, bank code and
        /// account. False means either no such row exists or the query failed.
        /// </summary>
        public static bool CheckFileCRC(InboundHandlerContext contxt)
        {
            bool bNotNew = false;
            try
            {
                Company company = SboAppWrapper.GetInstance().GetDICompany();

                string strSQL = null;
                const string queryHanaDBTemplate = "SELECT * FROM OBNH, DSC1 WHERE DSC1.\"Country\"='{0}' AND DSC1.\"BankCode\"='{1}' AND DSC1.\"Account\"='{2}' AND DSC1.\"AbsEntry\" = OBNH.\"ActKey\" AND OBNH.\"FileCRC\" = '{3}'";
                const string queryMSSQLDBTemplate = "SELECT * FROM OBNH, DSC1 WHERE DSC1.Country='{0}' AND DSC1.BankCode='{1}' AND DSC1.Account='{2}' AND DSC1.AbsEntry = OBNH.ActKey AND OBNH.FileCRC = '{3}'";

                switch (company.DbServerType)
                {
                    case BoDataServerTypes.dst_MAXDB:
                        strSQL = queryHanaDBTemplate;
                        break;

                    case BoDataServerTypes.dst_DB_2:
                        strSQL = queryMSSQLDBTemplate;
                        break;

                    default:
                        strSQL = queryMSSQLDBTemplate;
                        break;
                }

                // Query recordset
                strSQL = string.Format(strSQL, EscapeSqlValue(contxt.Country), EscapeSqlValue(contxt.BankCode), EscapeSqlValue(contxt.CompanyAccountNumber), EscapeSqlValue(contxt.FileMD5));
                SAPbobsCOM.Recordset rst = (Recordset)company.GetBusinessObject(BoObjectTypes.BoRecordset);
                rst.DoQuery(strSQL);

                //     If records were returned.
                if (rst.RecordCount > 0)
                {
                    bNotNew = true;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failed lookup returns false just as an
                // unseen file does.
                Logger.GetLogger().Error("InboundContextHelper::CheckFileCRC() meets error. details: {0}", ex.ToString());
            }
            return bNotNew;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside the quoted literal it is placed in;
        /// for example ab'c becomes ab''c. Any object is turned into text with ToString first; null
        /// stays null, which string.Format writes as an empty string.
        /// </summary>
        private static string EscapeSqlValue(object value)
        {
            if (value == null)
            {
                return null;
            }
            return value.ToString().Replace("'", "''");
        }

    }
}
