/*
 * Sets up the database: Main makes sure the Log folder exists beside the program, then reads the
 * connection string from the Settings section of zenmeLia.ini and decrypts it. It builds a
 * DataBase from that string and the WriteToLogTable setting, then asks it to create its tables.
 * AddToLog appends a timestamped line to the log file in that folder, so Main creates the folder
 * before anything is logged.
 */
using System;
using System.IO;

namespace zenmeLia
{
    /// <summary>
    /// The database part: opens the DataBase that zenmeLia.ini names and makes the tables it lists.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Built when the class is first used, from the folder the program runs in, not the working
        /// directory.
        /// </summary>
        public static IniFile ConfigFile = new IniFile(AppDomain.CurrentDomain.BaseDirectory + "zenmeLia.ini");
        /// <summary>
        /// The path uses a backslash separator; the tests run the programs with MONO_IOMAP=all,
        /// under which Mono maps it to the platform's separator.
        /// </summary>
        public static string TrcFile = AppDomain.CurrentDomain.BaseDirectory + "Log\\zenmeLia.log";

        public enum TRC_LEVEL
        {
            TRC_ERROR,
            TRC_DEBUG
        }

        /// <summary>
        /// The Log table's event codes; each member is valued as its number, since LogMessage's
        /// int codes are compared with them.
        /// </summary>
        public enum IDS_CODE
        {
            IDS_CODE_11000 = 11000,
            IDS_CODE_11001 = 11001,
            IDS_CODE_11002 = 11002,
            IDS_CODE_11003 = 11003,
            IDS_CODE_11004 = 11004,
            IDS_CODE_11005 = 11005,
            IDS_CODE_11006 = 11006,
            IDS_CODE_11007 = 11007,
            IDS_CODE_11008 = 11008,
            IDS_CODE_11009 = 11009,
            IDS_CODE_11010 = 11010,
            IDS_CODE_11011 = 11011,
            IDS_CODE_11012 = 11012,
            IDS_CODE_11013 = 11013,
            IDS_CODE_22000 = 22000,
            IDS_CODE_22001 = 22001,
            IDS_CODE_22002 = 22002,
            IDS_CODE_22003 = 22003,
            IDS_CODE_22004 = 22004,
            IDS_CODE_22005 = 22005,
            IDS_CODE_22006 = 22006,
            IDS_CODE_22007 = 22007,
            IDS_CODE_22008 = 22008,
            IDS_CODE_22009 = 22009,
            IDS_CODE_22010 = 22010,
            IDS_CODE_22011 = 22011,
            IDS_CODE_22012 = 22012,
            IDS_CODE_22013 = 22013,
            IDS_CODE_22014 = 22014,
            IDS_CODE_22015 = 22015,
            IDS_CODE_22016 = 22016,
            IDS_CODE_22017 = 22017,
            IDS_CODE_22018 = 22018,
            IDS_CODE_22019 = 22019,
            IDS_CODE_22020 = 22020,
            IDS_CODE_33000 = 33000,
            IDS_CODE_33001 = 33001,
            IDS_CODE_33002 = 33002,
            IDS_CODE_33003 = 33003,
            IDS_CODE_33004 = 33004,
            IDS_CODE_33005 = 33005,
            IDS_CODE_33006 = 33006,
            IDS_CODE_33007 = 33007,
            IDS_CODE_33008 = 33008,
            IDS_CODE_33009 = 33009,
            IDS_CODE_44000 = 44000,
            IDS_CODE_44001 = 44001,
            IDS_CODE_44002 = 44002,
            IDS_CODE_44003 = 44003,
            IDS_CODE_44004 = 44004,
            IDS_CODE_44005 = 44005,
            IDS_CODE_44006 = 44006,
            IDS_CODE_44007 = 44007,
            IDS_CODE_55000 = 55000,
            IDS_CODE_55001 = 55001,
            IDS_CODE_55002 = 55002,
            IDS_CODE_55003 = 55003,
            IDS_CODE_55004 = 55004,
            IDS_CODE_55005 = 55005,
            IDS_CODE_55006 = 55006,
            IDS_CODE_55007 = 55007,
            IDS_CODE_55008 = 55008,
            IDS_CODE_55009 = 55009,
            IDS_CODE_55010 = 55010,
            IDS_CODE_55011 = 55011
        }

        static void Main(string[] args)
        {
            // FileMode.Append in AddToLog creates a missing file but not a missing folder, so
            // without this step every log write would fail and be ignored.
            string sLogDir = AppDomain.CurrentDomain.BaseDirectory + "Log";
            if (!Directory.Exists(sLogDir))
            {
                Directory.CreateDirectory(sLogDir);
            }

            // The ini value is stored encrypted and is decrypted before DataBase gets it.
            string sConnection = DataBase.DecryptConnectionString(ConfigFile.ReadValue("Settings", "ConnectionString"));
            // The WriteToLogTable setting is passed as the string read from the file.
            DataBase db = new DataBase(sConnection, ConfigFile.ReadValue("Settings", "WriteToLogTable"));
            db.CreateTables();
        }

        /// <summary>
        /// Writes the time as day/month/year, a 24-hour clock, then a colon and three-digit
        /// milliseconds, a space and sMsg on one line; any failure to open or write is caught and
        /// ignored, so logging never throws to its caller.
        /// </summary>
        public static void AddToLog(TRC_LEVEL level, string sMsg)
        {
            FileStream fs = null;
            StreamWriter sw = null;
            try
            {
                fs = new FileStream(TrcFile, FileMode.Append, FileAccess.Write);
                sw = new StreamWriter(fs);
                sw.Write(String.Format("{0:dd/MM/yyyy HH:mm:ss:fff}", DateTime.Now) + " ");
                sw.WriteLine(sMsg);
            }
            catch
            {
            }
            finally
            {
                // The writer is closed first so its buffered text is flushed into the still-open
                // stream; closing the stream first would make that flush fail.
                if (sw != null) sw.Close();
                if (fs != null) fs.Close();
            }
        }
    }
}
