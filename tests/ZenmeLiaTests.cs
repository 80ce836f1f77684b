/*
 * Tests the zenmeLia program and its DataBase class against a fresh SQLite file built from
 * zenmeLia.sql. The first test writes an ini file and runs the exe, then checks the tables it
 * creates and the log it writes. The other tests call DataBase directly and read the results back
 * with an independent SQLite connection. They check lookups, the return values on failure, rows in
 * the Log table and the per-hour StatusToday rows.
 */
using System;
using System.IO;
using Mono.Data.Sqlite;
using Xunit;
using zenmeLia;

namespace Tests
{
    public class ZenmeLiaTests
    {
        /// <summary>
        /// Each test instance gets its own database file, so rows from one test never reach
        /// another.
        /// </summary>
        private readonly string db = Programs.SqliteFile("zenmeLia/zenmeLia.sql");

        private string Connection => "Provider=SQLOLEDB;Data Source=" + db;

        /// <summary>
        /// Opens a separate connection for each query and returns the first column of the first
        /// row. SQLite integers come back as long, hence 0L in the comparisons.
        /// </summary>
        private static object Scalar(string db, string sql)
        {
            using (var c = new SqliteConnection("Data Source=" + db))
            {
                c.Open();
                return new SqliteCommand(sql, c).ExecuteScalar();
            }
        }

        [Fact]
        public void StartMakesTheTablesItsIniLists()
        {
            string dir = Programs.CopyOfBin();
            // Each [TableN] section lists NumOfFields and FieldN definitions. The program joins
            // the fields after "( " with ", ", which gives the exact stored SQL checked below.
            File.WriteAllText(dir + "zenmeLia.ini", "[Settings]\nConnectionString=" + DataBase.EncryptConnectionString(Connection)
                + "\nNumberOfTables=2\n[Table1]\nTableName=Counters\nNumOfFields=2\nField1=[Ip] TEXT\nField2=[Pages] INTEGER\n"
                + "[Table2]\nTableName=Jobs\nNumOfFields=1\nField1=[Name] TEXT\n");
            Programs.Run(dir, "zenmeLia.exe");
            Assert.Equal("CREATE TABLE Counters ( [Ip] TEXT, [Pages] INTEGER)", Scalar(db, "SELECT sql FROM sqlite_master WHERE name='Counters'"));
            Assert.Equal("CREATE TABLE Jobs ( [Name] TEXT)", Scalar(db, "SELECT sql FROM sqlite_master WHERE name='Jobs'"));

            // A plain connection string, with a table count that is not a number. No table may be
            // created, and the failure is logged.
            File.WriteAllText(dir + "zenmeLia.ini", "[Settings]\nConnectionString=" + Connection + "\nNumberOfTables=two\n[Table1]\nTableName=Other\n");
            Programs.Run(dir, "zenmeLia.exe");
            Assert.Equal(0L, Scalar(db, "SELECT COUNT(*) FROM sqlite_master WHERE name='Other'"));
            Assert.Contains("Cannot Convert NumOfTables= two", File.ReadAllText(dir + "Log/zenmeLia.log"));

            // A database that cannot be opened: each table's creation fails, and the start ends.
            File.WriteAllText(dir + "zenmeLia.ini", "[Settings]\nConnectionString=Data Source=/nonexistent/zenmeLia.db\nNumberOfTables=1\n[Table1]\nTableName=Other\nNumOfFields=1\nField1=[A] TEXT\n");
            Assert.Contains("Exception Database is not open", Programs.Run(dir, "zenmeLia.exe"));
        }

        [Fact]
        public void ValuesAreInsertedFoundAndRead()
        {
            // The second argument is the logging flag: "1" writes Log rows, "0" writes them only
            // when a call asks for it.
            var data = new DataBase(Connection, "1");
            Assert.True(data.InsertValue("INSERT INTO SearchPrinters (TaskName) VALUES ('Daily')"));
            // The doubled quote is SQL escaping, so the stored name is Week's.
            Assert.True(data.InsertValue("INSERT INTO SearchPrinters (TaskName) VALUES ('Week''s')"));
            Assert.True(data.InsertValue("INSERT INTO StatusToday (Day, Hour) VALUES (5, 3)"));

            Assert.True(data.CheckIfValueExist("Week's", "TaskName", "SearchPrinters"));
            Assert.False(data.CheckIfValueExist("Monthly", "TaskName", "SearchPrinters"));
            Assert.Equal("Daily", data.GetValue("Daily", "TaskName", "SearchPrinters", "TaskName"));
            // Looks for the row whose Hour is 3 and returns its Day as text. A missing row returns
            // "", as shown next.
            Assert.Equal("5", data.GetValue(3, "Hour", "StatusToday", "Day"));
            Assert.Equal("", data.GetValue(4, "Hour", "StatusToday", "Day"));
            // Names come back wrapped in double quotes, in the order they were inserted.
            Assert.Equal(new[] { "\"Daily\"", "\"Week's\"" }, data.GetTaskNamesFromDB());
            Assert.Equal(2, data.GetLocalPrintersCount("SearchPrinters"));
        }

        [Fact]
        public void FailuresAnswerFalseEmptyOrNullAndAreLogged()
        {
            var data = new DataBase(Connection, "1");
            Assert.False(data.InsertValue("INSERT INTO Nowhere VALUES (1)"));
            Assert.False(data.CheckIfValueExist("x", "TaskName", "Nowhere"));
            Assert.Equal("", data.GetValue("x", "TaskName", "Nowhere", "TaskName"));
            Assert.Equal(0, data.GetLocalPrintersCount("Nowhere"));
            // The four failed calls leave four Log rows under these codes, each Event named after
            // its code.
            Assert.Equal(4L, Scalar(db, "SELECT COUNT(*) FROM Log WHERE Code IN (11000, 11002, 11003)"));
            Assert.Equal("IDS_11000", Scalar(db, "SELECT Event FROM Log WHERE Code = 11000"));

            Scalar(db, "DROP TABLE SearchPrinters");
            // A missing table gives null, not an empty array.
            Assert.Null(data.GetTaskNamesFromDB());
        }

        [Fact]
        public void PlainConnectionStringsStayAndMemoryIsFlushed()
        {
            // A string that is not encrypted comes back unchanged.
            Assert.Equal(Connection, DataBase.DecryptConnectionString(Connection));
            // Passes as long as the call does not throw.
            MemoryManagement.FlushMemory();
        }

        [Fact]
        public void LogMessageWritesWithTheFlagOrWhenAskedOnly()
        {
            // The flag is "0" and the call does not ask, so no row is written.
            new DataBase(Connection, "0").LogMessage(22005, "not written", false);
            Assert.Equal(0L, Scalar(db, "SELECT COUNT(*) FROM Log"));

            new DataBase(Connection, "0").LogMessage(22005, "it's asked", true);
            new DataBase(Connection, "1").LogMessage(11004, "flag", false);
            new DataBase(Connection, "1").LogMessage(99999, "unknown", false);
            // Type 1 and Event IDS_22005, with the apostrophe in Info turned into a hyphen.
            Assert.Equal("1|22005|IDS_22005|it-s asked", Scalar(db, "SELECT Type||'|'||Code||'|'||Event||'|'||Info FROM Log WHERE Code = 22005"));
            Assert.Equal("", Scalar(db, "SELECT Event FROM Log WHERE Code = 11004"));
            // An unknown code gets Type 8 and Event IDS_desc, while code 11004 gets an empty
            // Event.
            Assert.Equal("8|IDS_desc", Scalar(db, "SELECT Type||'|'||Event FROM Log WHERE Code = 99999"));
            Assert.Equal(DateTime.Today, ((DateTime)Scalar(db, "SELECT Logged FROM Log WHERE Code = 22005")).Date);
        }

        [Fact]
        public void UpdateTodayStatusStartsANewDayAndAddsJobsOfTheHour()
        {
            int today = DateTime.Now.Day, hour = DateTime.Now.Hour;
            // today % 28 + 1 never equals today. For example, 5 gives 6, 28 gives 1 and 31 gives
            // 4, so this row always belongs to another day.
            Scalar(db, "INSERT INTO StatusToday (Day, Hour, TotalPages) VALUES (" + (today % 28 + 1) + ", 1, 500)");
            var data = new DataBase(Connection, "0");

            // The stale day is replaced by 25 rows for today, and the current hour gets 4 pages, 1
            // job and Print 4.
            data.UpdateTodayStatus(4);
            Assert.Equal(25L, Scalar(db, "SELECT COUNT(*) FROM StatusToday WHERE Day = " + today));
            Assert.Equal(0L, Scalar(db, "SELECT COUNT(*) FROM StatusToday WHERE Day <> " + today));
            Assert.Equal("4|1|4", Scalar(db, "SELECT TotalPages||'|'||TotalPrintedJobs||'|'||Print FROM StatusToday WHERE Hour = " + hour));

            // Adds to the same hour: 4 + 6 gives 10 pages and 2 jobs. The other rows keep
            // TotalPages null.
            data.UpdateTodayStatus(6);
            Assert.Equal("10|2|10", Scalar(db, "SELECT TotalPages||'|'||TotalPrintedJobs||'|'||Print FROM StatusToday WHERE Hour = " + hour));
            Assert.Equal(1L, Scalar(db, "SELECT COUNT(*) FROM StatusToday WHERE TotalPages IS NOT NULL"));
        }
    }
}
