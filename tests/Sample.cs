using System;
using System.IO;
using Mono.Data.Sqlite;
using VALBETRO.Addon;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The sample company and statement of stubs/, a log folder, and client sessions.
    /// </summary>
    internal static class Sample
    {
        public const string Account = "PL12105000001234567890123456";
        public const string OtherAccount = "PL99105000009999999999999999";
        public const string BankCode = "10500000";
        public static readonly string Statement = RepoFile("stubs/Client/statement.txt");
        public static readonly string Profile = Path.Combine(Path.GetTempPath(), "valbetro-tests-" + Guid.NewGuid().ToString("N"));

        static Sample()
        {
            // The Logger takes its folder from userprofile when it is first used, as in Main.
            Directory.CreateDirectory(Profile);
            Environment.SetEnvironmentVariable("userprofile", Profile);
            Logger.Initialize("BTHF");
        }

        public static string LogFolder
        {
            get { return Directory.GetDirectories(Profile, "Addon", SearchOption.AllDirectories)[0]; }
        }

        /// <summary>A new company database from stubs/company.sql, with the extra SQL.</summary>
        public static string NewCompany(string strExtraSql = "")
        {
            string strFile = Path.Combine(Profile, Guid.NewGuid().ToString("N") + ".db");
            Execute(strFile, File.ReadAllText(RepoFile("stubs/company.sql")) + strExtraSql);
            return strFile;
        }

        public static object Execute(string strDatabase, string strSql)
        {
            using (SqliteConnection oConnection = new SqliteConnection("Data Source=" + strDatabase))
            {
                oConnection.Open();
                SqliteCommand oCommand = oConnection.CreateCommand();
                oCommand.CommandText = strSql;
                return oCommand.ExecuteScalar();
            }
        }

        /// <summary>A client session on a new sample company, connected as Main connects.</summary>
        public static SAPbouiCOM.Application Connect(out string strDatabase)
        {
            strDatabase = NewCompany();
            string strConnStr = Guid.NewGuid().ToString();
            SAPbouiCOM.Application oApplication = SAPbouiCOM.Application.OpenSession(strConnStr, strDatabase, SAPbouiCOM.BoLanguages.ln_English);
            Assert.True(SboAppWrapper.GetInstance().Connect(strConnStr));
            return oApplication;
        }

        /// <summary>Waits up to the seconds given for the condition.</summary>
        public static bool WaitFor(Func<bool> condition, int iSeconds)
        {
            DateTime dtEnd = DateTime.Now.AddSeconds(iSeconds);
            while (!condition() && DateTime.Now < dtEnd)
            {
                System.Threading.Thread.Sleep(100);
            }
            return condition();
        }

        private static string RepoFile(string strPath)
        {
            string strDir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(strDir, strPath)))
            {
                strDir = Path.GetDirectoryName(strDir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return Path.Combine(strDir, strPath);
        }
    }
}
