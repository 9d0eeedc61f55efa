// Stand-in for the ERP's data API (SAPbobsCOM), not the real library: the company service's
// admin info, blobs and bank statements service, on the SQLite company database.
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Mono.Data.Sqlite;

namespace SAPbobsCOM
{
    /// <summary>
    /// CompanyService and BankStatementsService run their SQL on the shared connection of the
    /// Company that created them, through its CreateCommand, so the commands join whatever
    /// transaction that Company has open. GetAdminInfo reads the local currency from OADM, GetBlob
    /// returns the Base64 of one field of the row chosen by the key segments, and AddBankStatement
    /// inserts an OBNH row built from elements of the statement XML.
    /// </summary>
    public class CompanyService
    {
        private Company oCompany;

        internal CompanyService(Company company)
        {
            oCompany = company;
        }

        public AdminInfo GetAdminInfo()
        {
            using (SqliteCommand oCommand = oCompany.CreateCommand("SELECT MainCurncy FROM OADM"))
            {
                return new AdminInfo(Convert.ToString(oCommand.ExecuteScalar()));
            }
        }

        public object GetDataInterface(CompanyServiceDataInterfaces dataInterface)
        {
            return new BlobParams();
        }

        /// <summary>
        /// The field of the row that the key segments select, as the Base64 of its bytes.
        /// </summary>
        public Blob GetBlob(BlobParams oBlobParams)
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendFormat("SELECT {0} FROM {1}", QuoteName(oBlobParams.Field), QuoteName(oBlobParams.Table));
            List<object> values = new List<object>();
            foreach (BlobTableKeySegment oSegment in oBlobParams.BlobTableKeySegments)
            {
                sbSql.Append(values.Count == 0 ? " WHERE " : " AND ");
                sbSql.AppendFormat("{0} = @p{1}", QuoteName(oSegment.Name), values.Count);
                values.Add(oSegment.Value);
            }

            using (SqliteCommand oCommand = oCompany.CreateCommand(sbSql.ToString(), values.ToArray()))
            using (SqliteDataReader oReader = oCommand.ExecuteReader())
            {
                if (!oReader.Read())
                {
                    throw new InvalidOperationException("No matching records found in " + oBlobParams.Table);
                }
                object value = oReader.GetValue(0);
                byte[] content = value as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(value));
                return new Blob(Convert.ToBase64String(content));
            }
        }

        public object GetBusinessService(ServiceTypes serviceType)
        {
            return new BankStatementsService(oCompany);
        }

        private static string QuoteName(string strName)
        {
            return "\"" + strName.Replace("\"", "\"\"") + "\"";
        }
    }

    public class AdminInfo
    {
        private string strLocalCurrency;

        internal AdminInfo(string localCurrency)
        {
            strLocalCurrency = localCurrency;
        }

        public string LocalCurrency
        {
            get { return strLocalCurrency; }
        }
    }

    public class BlobParams
    {
        private BlobTableKeySegments keySegments = new BlobTableKeySegments();

        public string Table { get; set; }
        public string Field { get; set; }

        public BlobTableKeySegments BlobTableKeySegments
        {
            get { return keySegments; }
        }
    }

    public class BlobTableKeySegments : List<BlobTableKeySegment>
    {
        public BlobTableKeySegment Add()
        {
            BlobTableKeySegment oSegment = new BlobTableKeySegment();
            base.Add(oSegment);
            return oSegment;
        }
    }

    public class BlobTableKeySegment
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class Blob
    {
        private string strContent;

        internal Blob(string content)
        {
            strContent = content;
        }

        public string Content
        {
            get { return strContent; }
        }
    }

    /// <summary>
    /// Creates bank statements as OBNH rows of the company database.
    /// </summary>
    public class BankStatementsService
    {
        private Company oCompany;

        internal BankStatementsService(Company company)
        {
            oCompany = company;
        }

        public object GetDataInterfaceFromXMLString(string strXml)
        {
            return new BankStatement(strXml);
        }

        public void AddBankStatement(BankStatement oBankStatement)
        {
            using (SqliteCommand oCommand = oCompany.CreateCommand(
                "INSERT INTO OBNH (ActKey, FileCRC, StatementNumber, StatementXml) VALUES (@p0, @p1, @p2, @p3)",
                oBankStatement.BankAccountKey, oBankStatement.BankStatementFileHash, oBankStatement.StatementNumber, oBankStatement.Xml))
            {
                oCommand.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// One bank statement, read from its XML.
    /// </summary>
    public class BankStatement
    {
        private XmlDocument xmlStatement = new XmlDocument();
        private string strXml;

        internal BankStatement(string xml)
        {
            strXml = xml;
            xmlStatement.LoadXml(xml);
        }

        public string BankAccountKey
        {
            get { return GetValue("BankAccountKey"); }
        }

        public string BankStatementFileHash
        {
            get { return GetValue("BankStatementFileHash"); }
        }

        public string StatementNumber
        {
            get { return GetValue("StatementNumber"); }
        }

        internal string Xml
        {
            get { return strXml; }
        }

        private string GetValue(string strElement)
        {
            XmlNode node = xmlStatement.DocumentElement.SelectSingleNode(strElement);
            return node == null ? null : node.InnerText;
        }
    }
}
