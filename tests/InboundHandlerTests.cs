/*
 * Runs InboundHandler directly on a fresh sample company for each test, with the context already
 * filled as the house bank lookup would fill it. It records every status code, error code and
 * progress value that the handler's events raise. Each test then compares the recorded code
 * sequence and reads the OBNH rows back through SQLite. Variants of the stored PL_MT940 format and
 * of the sample statement file drive the failure paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using PELogic;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The import pipeline, joined as PEInboundAddButton joins it, on the sample company.
    /// </summary>
    public class InboundHandlerTests
    {
        private readonly string strDatabase;
        private readonly string strFormat;
        private readonly List<string> statuses = new List<string>();
        private readonly List<string> errors = new List<string>();
        private readonly List<int> progress = new List<int>();
        private bool bCompleted;

        public InboundHandlerTests()
        {
            // Each test gets a new company whose trigger aborts any OBNH insert with statement
            // number FAIL, which FailedWriteRollsBackEveryStatement uses to break the second
            // write.
            strDatabase = Sample.NewCompany(
                "CREATE TRIGGER FailSecond BEFORE INSERT ON OBNH WHEN NEW.StatementNumber = 'FAIL' BEGIN SELECT RAISE(ABORT, 'rejected'); END;");
            // The stored format as text; tests pass it unchanged or with one string replaced.
            strFormat = (string)Sample.Execute(strDatabase, "SELECT CAST(FileContnt AS TEXT) FROM OFRM WHERE Name = 'PL_MT940'");
        }

        private Status Import(string strFormatContent, string strFile, string strAccount = Sample.Account)
        {
            InboundHandlerContext context = new InboundHandlerContext();
            context.Country = "PL";
            context.BankCode = Sample.BankCode;
            context.CompanyAccountNumber = strAccount;
            context.FormatName = "PL_MT940";
            // The values GetBankContext finds for the sample account in AddOnTests.
            context.BankAccountKey = "1";
            context.CompanyCurrency = "PLN";
            context.FormatContent = strFormatContent;
            context.FilePath = strFile;
            using (MD5 md5 = MD5.Create())
            {
                // Uppercase hex without dashes: BitConverter gives D4-C3-..., and removing the
                // dashes leaves the 32-character form stored in OBNH.FileCRC.
                context.FileMD5 = BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(strFile))).Replace("-", "");
            }

            Status lastError = null;
            InboundHandler oImporter = new InboundHandler(context);
            oImporter.SBOCompany = new SAPbobsCOM.Company(strDatabase);
            oImporter.StatusUpdate += delegate(Status s) { statuses.Add(s.Code); };
            oImporter.Error += delegate(Status s) { errors.Add(s.Code); lastError = s; };
            oImporter.Progress += delegate(int i) { progress.Add(i); };
            oImporter.Complete += delegate(System.Xml.XmlDocument doc) { bCompleted = true; };
            // The lists are read as soon as Import returns, so the tests count on Start raising
            // all its events before it returns.
            oImporter.Start();
            // The last Error status, or null when none was raised.
            return lastError;
        }

        private static string WriteFile(string strText, Encoding encoding)
        {
            string strFile = Path.GetTempFileName();
            // Line ends become CRLF. CRLF is first turned to LF so it is not doubled: a\r\nb\n
            // gives a\nb\n, then a\r\nb\r\n.
            File.WriteAllText(strFile, strText.Replace("\r\n", "\n").Replace("\n", "\r\n"), encoding);
            return strFile;
        }

        private List<string> Statements()
        {
            List<string> rows = new List<string>();
            using (Mono.Data.Sqlite.SqliteConnection oConnection = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + strDatabase))
            {
                oConnection.Open();
                Mono.Data.Sqlite.SqliteCommand oCommand = oConnection.CreateCommand();
                // One row per statement, in insert order, with fields joined by |.
                oCommand.CommandText = "SELECT ActKey || '|' || FileCRC || '|' || StatementNumber || '|' || StatementXml FROM OBNH ORDER BY AbsEntry";
                using (Mono.Data.Sqlite.SqliteDataReader oReader = oCommand.ExecuteReader())
                {
                    while (oReader.Read())
                    {
                        rows.Add(oReader.GetString(0));
                    }
                }
            }
            return rows;
        }

        [Fact]
        public void ImportsTheStatementsOfTheAccount()
        {
            Assert.Null(Import(strFormat, Sample.Statement));

            // Each of the two statements repeats 105 to 107, and 112 comes once per written
            // statement, as the 111, 112, 005 run in FailedWriteRollsBackEveryStatement also
            // shows.
            Assert.Equal(new[] { "101", "102", "103", "104", "105", "106", "107", "105", "106", "107", "111", "112", "112", "115", "116" }, statuses);
            Assert.True(bCompleted);
            Assert.Equal(100, progress[progress.Count - 1]);
            List<string> rows = Statements();
            Assert.Equal(2, rows.Count);
            Assert.StartsWith("1|D4C3B973C6F454FE4EEA87B0F2ABFDEF|2026/12/001|<BankStatement>", rows[0]);
            Assert.StartsWith("1|D4C3B973C6F454FE4EEA87B0F2ABFDEF|2026/12/002|", rows[1]);
            // code page 1250 decoded, and the row of the other account left out
            Assert.Contains("<Memo>Czynsz za grudzień - Łódź</Memo>", rows[0]);
            Assert.DoesNotContain(Sample.OtherAccount, rows[0]);
        }

        [Fact]
        public void EachWrittenStatementAddsItsProgressStep()
        {
            string strText = File.ReadAllText(Sample.Statement, Encoding.GetEncoding(1250));
            // Appends a copy of the second statement numbered 2026/12/003, making three.
            strText += strText.Substring(strText.IndexOf(":20:2026/12/002")).Replace("2026/12/002", "2026/12/003");

            Assert.Null(Import(strFormat, WriteFile(strText, Encoding.GetEncoding(1250))));

            Assert.Equal(3, Statements().Count);
            // Each written statement adds 10, going 78, 88, 98, and completion gives 100.
            Assert.Equal(new[] { 78, 88, 98, 100 }, progress.GetRange(progress.Count - 4, 4));
        }

        [Fact]
        public void Utf16FileLosesItsFirstCharacter()
        {
            string strText = Encoding.GetEncoding(1250).GetString(File.ReadAllBytes(Sample.Statement));
            // UTF-16 little-endian with a byte order mark.
            string strFile = WriteFile(strText, new UnicodeEncoding(false, true));

            // The format's encoding is switched from 1250 to 70000 to match.
            Assert.Null(Import(strFormat.Replace("<Encoding>1250</Encoding>", "<Encoding>70000</Encoding>"), strFile));

            List<string> rows = Statements();
            Assert.Equal(2, rows.Count);
            // Only the second statement is checked; its text must come through intact.
            Assert.Contains("<Memo>Wpłata od klienta - Kraków, ul. Żółta 5</Memo>", rows[1]);
        }

        [Fact]
        public void InvalidFormatFails001()
        {
            // 001 raises the Error event and is followed by status 003; progress still ends at
            // 100.
            Assert.Equal("001", Import("no format", Sample.Statement).Code);
            Assert.Equal(new[] { "001", "003" }, statuses);
            Assert.Equal(new[] { "001" }, errors);
            Assert.Equal(100, progress[progress.Count - 1]);
        }

        [Fact]
        public void BadRegexFails001WithTheNode()
        {
            // An extra ( leaves the Row regex unbalanced, so parsing fails after 102 and nothing
            // is written.
            Status error = Import(strFormat.Replace("Regex=\"^:61:", "Regex=\"(^:61:"), Sample.Statement);

            Assert.Equal(new[] { "101", "102", "001", "003" }, statuses);
            Assert.Equal("001", error.Code);
            Assert.StartsWith("Invalid regular expression syntax: (^:61:", error.Message);
            Assert.Contains("in node Transaction (Node ID: Row)", error.Message);
            Assert.Empty(Statements());
        }

        [Fact]
        public void InvalidMappingFails001()
        {
            // An xsl:value-of with no select makes the mapping invalid; the failure comes after
            // 103.
            Status error = Import(strFormat.Replace("<xsl:param name=\"CompanyCurrency\"/>", "<xsl:value-of/>"), Sample.Statement);

            Assert.Equal(new[] { "101", "102", "103", "001", "003" }, statuses);
            Assert.Equal("Invalid mapping rule in file format {0}", error.Message);
        }

        [Fact]
        public void FileWithoutStatementFails002()
        {
            // No statement is found, so the import fails after 104.
            Status error = Import(strFormat, WriteFile("no statement here\n", Encoding.GetEncoding(1250)));

            Assert.Equal(new[] { "101", "102", "103", "104", "002", "003" }, statuses);
            Assert.Equal("002", error.Code);
        }

        [Fact]
        public void RowsOfAnotherAccountOnlyFail002()
        {
            // One statement whose only :61: row is for the other account; after 107 come 110, 108
            // and 115, and then 002.
            string strText = ":20:X1\n:25:A\n:60F:C261201PLN1,00\n:61:261201D1,00//" + Sample.OtherAccount + "\n:86:M\n:62F:C261201PLN0,00\n-\n";

            Status error = Import(strFormat, WriteFile(strText, Encoding.GetEncoding(1250)));

            Assert.Equal(new[] { "101", "102", "103", "104", "105", "106", "107", "110", "108", "115", "002", "003" }, statuses);
            Assert.Equal(new[] { "002" }, errors);
            Assert.Empty(Statements());
        }

        [Fact]
        public void FailedWriteRollsBackEveryStatement()
        {
            // The second statement's number becomes FAIL, which the trigger rejects.
            string strText = File.ReadAllText(Sample.Statement, Encoding.GetEncoding(1250)).Replace(":20:2026/12/002", ":20:FAIL");

            Status error = Import(strFormat, WriteFile(strText, Encoding.GetEncoding(1250)));

            // Statuses 10 to 14: the first statement is written (112) and the second fails with
            // 005; no OBNH rows remain, so the first write is rolled back as well.
            Assert.Equal(new[] { "111", "112", "005", "114", "003" }, statuses.GetRange(10, 5));
            Assert.Equal("003", error.Code);
            Assert.Empty(Statements());
        }
    }
}
