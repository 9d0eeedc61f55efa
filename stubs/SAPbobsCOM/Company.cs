// Stand-in for the ERP's data API (SAPbobsCOM), not the real library: a company is a SQLite
// database file (schema in stubs/company.sql), reached through Mono.Data.Sqlite.
using System;
using Mono.Data.Sqlite;

namespace SAPbobsCOM
{
    #region Enums
    public enum BoDataServerTypes { dst_MSSQL, dst_DB_2, dst_MAXDB }
    public enum BoObjectTypes { BoRecordset }
    public enum BoWfTransOpt { wf_Commit, wf_RollBack }
    public enum ServiceTypes { BankStatementsService }
    public enum CompanyServiceDataInterfaces { csdiBlobParams }
    #endregion

    /// <summary>
    /// One company database: one open connection that every command of the company runs on.
    /// </summary>
    public class Company
    {
        private SqliteConnection oConnection;
        private SqliteTransaction oTransaction = null;
        private BoDataServerTypes dbServerType = BoDataServerTypes.dst_MSSQL;

        /// <summary>
        /// Opens the company database file, which must exist.
        /// </summary>
        public Company(string strDatabaseFile)
        {
            SqliteConnectionStringBuilder oBuilder = new SqliteConnectionStringBuilder();
            oBuilder.DataSource = strDatabaseFile;
            oBuilder.FailIfMissing = true;
            oConnection = new SqliteConnection(oBuilder.ToString());
            oConnection.Open();
        }

        public BoDataServerTypes DbServerType
        {
            get { return dbServerType; }
            set { dbServerType = value; }
        }

        public object GetBusinessObject(BoObjectTypes objectType)
        {
            return new Recordset(this);
        }

        public CompanyService GetCompanyService()
        {
            return new CompanyService(this);
        }

        public void StartTransaction()
        {
            oTransaction = oConnection.BeginTransaction();
        }

        public void EndTransaction(BoWfTransOpt endType)
        {
            if (oTransaction == null)
            {
                throw new InvalidOperationException("No transaction is open");
            }
            if (endType == BoWfTransOpt.wf_Commit)
            {
                oTransaction.Commit();
            }
            else
            {
                oTransaction.Rollback();
            }
            oTransaction = null;
        }

        /// <summary>
        /// A command on the company's connection, in its open transaction, with the values as
        /// parameters @p0, @p1, ...
        /// </summary>
        internal SqliteCommand CreateCommand(string strSql, params object[] values)
        {
            SqliteCommand oCommand = oConnection.CreateCommand();
            oCommand.CommandText = strSql;
            oCommand.Transaction = oTransaction;
            for (int i = 0; i < values.Length; i++)
            {
                oCommand.Parameters.AddWithValue("@p" + i, values[i]);
            }
            return oCommand;
        }
    }
}
