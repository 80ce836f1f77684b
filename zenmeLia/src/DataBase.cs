/*
 * Wraps one OleDbConnection, built from the connection string given to the constructor, and runs
 * the program's queries, inserts, schema setup and event logging over it. Each query method first
 * calls ConnectIfClosed, so a connection left closed or broken is reopened before use. Failures
 * are caught inside each method and traced through Program.AddToLog and the console. Most failures
 * also go to LogMessage, which writes a row to the Log table when the caller forces it or the
 * write-log flag is "1". IsSQL checks the connection string for ".mdb" to choose GETDATE() or
 * NOW() and TRUNCATE or DELETE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.OleDb;

namespace zenmeLia
{
    class DataBase
    {
        /// <summary>
        /// Kept as given. ConnectToDataBase reopens from it and IsSQL looks in it for ".mdb".
        /// </summary>
        string StrConnectionString;
        /// <summary>
        /// Compared with "1" in LogMessage; any other value, null included, leaves unforced log
        /// messages unwritten.
        /// </summary>
        string sWriteToLogTable;
        /// <summary>
        /// The one connection every command here uses. ConnectIfClosed replaces it with a new
        /// object whenever it is closed or broken.
        /// </summary>
        OleDbConnection DbConnection ;

        /// <summary>
        /// Opens the connection at once. If opening fails, the error is traced and the object is
        /// still built, holding a closed connection that the next data call retries.
        /// </summary>
        public DataBase(string StrConnection, string sWriteLog)
        {
            sWriteToLogTable = sWriteLog;
            StrConnectionString = StrConnection;
            DbConnection = ConnectToDataBase();
        }

        public string ConnectionString()
        {
            return StrConnectionString;
        }

        /// <summary>
        /// Only the Closed and Broken states trigger a reopen. The success message is logged with
        /// bWriteAllTime true, so it reaches the Log table whatever the flag says. LogMessage calls
        /// back into this method, but the connection is Open by then, so that inner call does
        /// nothing.
        /// </summary>
        private void ConnectIfClosed()
        {
            if (DbConnection.State == System.Data.ConnectionState.Closed ||
                    DbConnection.State == System.Data.ConnectionState.Broken)
            {
                // ConnectToDataBase also assigns the field itself, so this assignment stores the
                // same object.
                DbConnection = ConnectToDataBase();
                if (DbConnection.State == System.Data.ConnectionState.Open)
                    LogMessage((int)Program.IDS_CODE.IDS_CODE_33000, "", true);
            }
        }

        /// <summary>
        /// Runs any non-query statement text as given, not only INSERTs. Returns true once it
        /// executes, whatever the affected-row count, zero included. Returns false when opening or
        /// executing throws, after passing IDS_CODE_11000 to LogMessage and tracing the error.
        /// </summary>
        public bool InsertValue(string CommandText)
        {
            try
            {
                ConnectIfClosed();
                System.Data.OleDb.OleDbCommand oleDbCommand1 = new OleDbCommand();
                oleDbCommand1.Connection = DbConnection;
                oleDbCommand1.CommandText = CommandText;
                int iret = oleDbCommand1.ExecuteNonQuery();
                Console.WriteLine(iret.ToString() + "Row affected.......");
                return true;
            }
            catch (Exception e)
            {
                string sErr = string.Format("Failed :InsertValue : {0} = {1} at {2}", CommandText, e.Message, e.StackTrace);
                LogMessage((int)Program.IDS_CODE.IDS_CODE_11000, sErr, false);
                Program.AddToLog(Program.TRC_LEVEL.TRC_ERROR, sErr);
                Console.WriteLine(sErr);
                return false;
            }
        }

        /// <summary>
        /// Builds tables from the configuration file. Settings/NumberOfTables gives the count N,
        /// and sections Table1 to TableN each give TableName, NumOfFields and Field1 to FieldM.
        /// Each Field value is column-definition text placed after ADD. For example, NumberOfTables
        /// 2 with Table1 NumOfFields 3 reads Table1's Field1 to Field3, then moves on to Table2.
        /// Always returns true, because errors are only traced or printed.
        /// </summary>
        public bool CreateTables()
        {
            try
            {
                ConnectIfClosed();

                string sNumOfTbl = Program.ConfigFile.ReadValue("Settings", "NumberOfTables");
                int iNumOfTbl = 0;
                try
                {
                    // A missing or non-numeric count falls to 0 in the catch, so no table is
                    // processed.
                    iNumOfTbl = Convert.ToInt32(sNumOfTbl);
                }
                catch (Exception e)
                {
                    string sErr = string.Format("Cannot Convert NumOfTables= {0}, exception {1} at {2}", sNumOfTbl, e.Message, e.StackTrace);
                    Program.AddToLog(Program.TRC_LEVEL.TRC_DEBUG, sErr);
                    iNumOfTbl = 0;
                    Console.WriteLine(sErr);
                }

                if (iNumOfTbl > 0)
                {
                    for (int i = 1; i <= iNumOfTbl; i++)
                    {
                        int iNumOfFldNum = 0;
                        string sNumOfFldNum = "0";
                        string sTableName = "";
                        try
                        {
                            // If this read throws, the name stays empty and the statements below
                            // are built without a table name.
                            sTableName = Program.ConfigFile.ReadValue("Table" + i.ToString(), "TableName");
                        }
                        catch
                        {
                        }

                        sNumOfFldNum = Program.ConfigFile.ReadValue("Table" + i.ToString(), "NumOfFields");

                        try
                        {
                            // A bad field count becomes 0, so the table is still created but gets
                            // no configured columns.
                            iNumOfFldNum = Convert.ToInt32(sNumOfFldNum);
                        }
                        catch (Exception e)
                        {
                            string sErr = string.Format("Cannot Convert NumOfFields= {0}, {1} at {2}", sNumOfFldNum, e.Message, e.StackTrace);
                            Program.AddToLog(Program.TRC_LEVEL.TRC_DEBUG, sErr);
                            iNumOfFldNum = 0;
                            Console.WriteLine(sErr);
                        }
                        // create the table;

                        string sCommand = "CREATE TABLE " + sTableName + " ( [Indx] INTEGER )" ;
                        // The table starts with a single [Indx] INTEGER column so that it exists
                        // before any configured field is added. If CREATE throws, the error is
                        // only printed and the ALTER statements below still run against that name.
                        System.Data.OleDb.OleDbCommand cmd = new OleDbCommand();
                        try
                        {
                            cmd.Connection = DbConnection;
                            cmd.CommandText = sCommand;
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(string.Format("Exception {0} in {1}", e.Message, e.StackTrace));
                        }


                        // Each pass adds one field and then tries to drop [Indx]. Only the first
                        // drop after a successful add finds that column. Later drops throw into
                        // the catch after their ADD has already run, so fields keep being added.
                        // With NumOfFields 0 the loop does nothing and the table keeps [Indx].
                        for (int j = 1; j <= iNumOfFldNum; j++)
                        {
                            string sCurrentField = Program.ConfigFile.ReadValue("Table" + i.ToString(), "Field" + j.ToString());
                            try
                            {
                                cmd.CommandText = "ALTER TABLE " + sTableName + " ADD " + sCurrentField;
                                cmd.Connection = DbConnection;
                                cmd.ExecuteNonQuery();
                                cmd.CommandText = "ALTER TABLE " + sTableName + " DROP COLUMN [Indx]" ;
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(string.Format("Exception {0} in {1}", e.Message, e.StackTrace));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Reached by exceptions that have no inner handler, such as those from the
                // NumOfFields or FieldN configuration reads. The method still returns true.
                string sErr = string.Format("Exception :CreateTables : {0} at {1}", e.Message, e.StackTrace);
                Program.AddToLog(Program.TRC_LEVEL.TRC_ERROR, sErr);
                Console.WriteLine(sErr);
            }
            return true;
        }

        /// <summary>
        /// Any connection string containing ".mdb" returns false; the check is case-sensitive.
        /// Every other string returns true. LogMessage and UpdateTodayStatus use the result to
        /// choose NOW() or GETDATE() and DELETE or TRUNCATE TABLE.
        /// </summary>
        public bool IsSQL()
        {
            if (StrConnectionString.Contains(".mdb"))
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Creates a fresh connection object and stores it in the field before opening, so the
        /// field changes even when Open throws. On failure the error is traced and printed, and the
        /// unopened connection is returned.
        /// </summary>
        public OleDbConnection ConnectToDataBase()
        {
            DbConnection = new System.Data.OleDb.OleDbConnection(StrConnectionString);
            try
            {
                DbConnection.Open();
            }
            catch (Exception e)
            {
                string sErr = string.Format("Failed while Opening the dataBase : {0} at {1}", e.Message, e.StackTrace);
                Program.AddToLog(Program.TRC_LEVEL.TRC_ERROR, sErr);
                Console.WriteLine(sErr);
            }
            return DbConnection;
        }

        /// <summary>
        /// Converts the text to ASCII bytes and then to Base64; characters outside ASCII become '?'
        /// before encoding. For example, "ab" gives "YWI=". Null input throws inside the try, and
        /// the method returns an empty string.
        /// </summary>
        public static string EncryptConnectionString(string connection)
        {
            try
            {
                return Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(connection));
            }
            catch (Exception e)
            {
                string sErr = string.Format("Error in EncryptConnectionString : {0} at {1}", e.Message, e.StackTrace);
                Program.AddToLog(Program.TRC_LEVEL.TRC_ERROR, sErr);
                Console.WriteLine(sErr);
            }
            return "";
        }

        /// <summary>
        /// Reverses EncryptConnectionString, turning Base64 text back into ASCII. Input that is not
        /// valid Base64, such as a plain connection string, is returned unchanged, so both encoded
        /// and unencoded values are accepted.
        /// </summary>
        public static string DecryptConnectionString(string connection)
        {
            try
            {
                byte[] decode = Convert.FromBase64String(connection);
                return System.Text.Encoding.ASCII.GetString(decode);
            }
            catch (Exception)
            {
            }
            return connection;
        }

        public bool CheckIfValueExist(string sValue, string sfield, string sTableName)
        {
            try
            {
                ConnectIfClosed();
                string sSQLString = "SELECT * FROM [" + sTableName + "] WHERE [" + sfield + "]=?;";
                System.Data.OleDb.OleDbCommand oleCmd1 = new System.Data.OleDb.OleDbCommand();
                oleCmd1.Connection = DbConnection;
                oleCmd1.CommandText = sSQLString;
                oleCmd1.Parameters.AddWithValue("@value", sValue ?? "");
                System.Data.OleDb.OleDbDataReader oleDbdr1 = oleCmd1.ExecuteReader();
                if (oleDbdr1.Read())
                {
                    oleDbdr1.Close();
                    return true;
                }
                oleDbdr1.Close();
                return false;
            }
            catch (Exception e)
            {
                string sErr = string.Format("Exception : CheckIfValueExist : {0} at {1}", e.Message, e.StackTrace);
                LogMessage((int)Program.IDS_CODE.IDS_CODE_11002, sErr, false);
                Program.AddToLog(Program.TRC_LEVEL.TRC_ERROR, sErr);
                Console.WriteLine(sErr);
                return false;
            }
        }

        /// <summary>
        /// Reads TaskName from every row of SearchPrinters and wraps each value in double quotes,
        /// so abc is stored as "abc" with the quotes included. Returns an empty list when the table
        /// has no rows and null on any error.
        /// </summary>
        public List<string> GetTaskNamesFromDB()
        {
            List<string> taskNames = new List<string>();
            try
            {
                ConnectIfClosed();
                string sSQLString = "SELECT * FROM [SearchPrinters]";
                System.Data.OleDb.OleDbCommand oleCmd1 = new System.Data.OleDb.OleDbCommand();
                oleCmd1.Connection = DbConnection;
                oleCmd1.CommandText = sSQLString;
                using System.Data.OleDb.OleDbDataReader oleDbdr1 = oleCmd1.ExecuteReader();
                while (oleDbdr1.Read())
                {
                    taskNames.Add(string.Format("\"{0}\"", oleDbdr1["TaskName"].ToString()));
                }
                oleDbdr1.Close();
            }
            catch (Exception e)
            {
                string sErr = string.Format("Exception : GetTaskNamesFromDB : {0} at {1}", e.Message, e.StackTrace);
                LogMessage((int)Program.IDS_CODE.IDS_CODE_11003, sErr, false);
                Program.AddToLog(Program.TRC_LEVEL.TRC_ERROR, sErr);
                Console.WriteLine(sErr);
                return null;
            }
            return taskNames;
        }

        /// <summary>
        /// Returns the retFieldValue column, via ToString, of the first row whose sfield equals
        /// sValue; later matches are ignored. An empty string comes back both when nothing matches
        /// and when anything throws, including when retFieldValue is not a column. The query text
        /// is traced at TRC_ERROR level on every call.
        /// </summary>
        public string GetValue(string sValue, string sfield, string sTableName, string retFieldValue)
        {
            string sRetValue = "";
            try
            {
                ConnectIfClosed();
                string sSQLString = "SELECT * FROM [" + sTableName + "] WHERE [" + sfield + "]=?;";
                Program.AddToLog(Program.TRC_LEVEL.TRC_ERROR, sSQLString);
                System.Data.OleDb.OleDbCommand oleCmd1 = new System.Data.OleDb.OleDbCommand();
                oleCmd1.Connection = DbConnection;
                oleCmd1.CommandText = sSQLString;
                oleCmd1.Parameters.AddWithValue("@value", sValue ?? "");
                using System.Data.OleDb.OleDbDataReader oleDbdr1 = oleCmd1.ExecuteReader();
                if (oleDbdr1.Read())
                {
                    sRetValue = oleDbdr1[retFieldValue].ToString();
                }
                oleDbdr1.Close();
            }
            catch (Exception e)
            {
                string sErr = string.Format("Exception : GetValue : {0} at {1}", e.Message, e.StackTrace);
                LogMessage((int)Program.IDS_CODE.IDS_CODE_11003, sErr, false);
                Program.AddToLog(Program.TRC_LEVEL.TRC_ERROR, sErr);
                Console.WriteLine(sErr);
                return sRetValue;
            }
            return sRetValue;
        }

        /// <summary>
        /// Same lookup as the string overload, but the integer is written into the SQL text instead
        /// of being bound. A value of 7 gives WHERE [field]=7; with no quotes.
        /// </summary>
        public string GetValue(int iValue, string sfield, string sTableName, string retFieldValue)
        {
            string sRetValue = "";
            try
            {
                ConnectIfClosed();
                string sSQLString = "SELECT * FROM [" + sTableName + "] WHERE [" + sfield + "]=" + iValue.ToString() + ";";
                Program.AddToLog(Program.TRC_LEVEL.TRC_ERROR, sSQLString);
                System.Data.OleDb.OleDbCommand oleCmd1 = new System.Data.OleDb.OleDbCommand();
                oleCmd1.Connection = DbConnection;
                oleCmd1.CommandText = sSQLString;
                using System.Data.OleDb.OleDbDataReader oleDbdr1 = oleCmd1.ExecuteReader();
                if (oleDbdr1.Read())
                {
                    sRetValue = oleDbdr1[retFieldValue].ToString();
                }
                oleDbdr1.Close();
            }
            catch (Exception e)
            {
                string sErr = string.Format("Exception : GetValue : {0} at {1}", e.Message, e.StackTrace);
                LogMessage((int)Program.IDS_CODE.IDS_CODE_11003, sErr, false);
                Program.AddToLog(Program.TRC_LEVEL.TRC_ERROR, sErr);
                Console.WriteLine(sErr);
                return sRetValue;
            }
            return sRetValue;
        }

        /// <summary>
        /// Writes one row to the Log table when bWriteAllTime is true or sWriteToLogTable is "1",
        /// and does nothing otherwise. Callers pass false for routine errors, so table logging
        /// follows the flag, and true for messages that must always be stored.
        /// </summary>
        public void LogMessage(int Code, string Info, bool bWriteAllTime)
        {
            if (!bWriteAllTime)
            {
                if (sWriteToLogTable == "1")
                {
                    bWriteAllTime = true;
                }
            }

            if (bWriteAllTime)
            {
                System.Data.OleDb.OleDbCommand cmd = null;
                try
                {
                    // Info goes inside a single-quoted SQL literal, so each apostrophe becomes '-'
                    // first. A null Info throws here and ends in the catch with no row written.
                    Info = Info.Replace('\'', '-');
                    // The type is the ten-thousands digit minus one: a code of 22005 gives 2 - 1 =
                    // 1, and 55003 gives 4.
                    int iType = (Code / 10000) - 1;
                    string sEventLog = GetEventDescriptionFromCode(Code);
                    string DateCommand = "GETDATE()";
                    // The timestamp comes from the database engine's date function, not from this
                    // process's clock.
                    if (!IsSQL())
                    {
                        DateCommand = "NOW()";
                    }
                    ConnectIfClosed();
                    cmd = new OleDbCommand();
                    cmd.Connection = DbConnection;
                    cmd.CommandText = "INSERT INTO [Log] " +
                        "([Type], [Code], [Event], [Logged], [Info]) VALUES (" +
                        iType.ToString() + "," +
                        Code.ToString() + "," +
                        "'" + sEventLog + "'," +
                        DateCommand + "," +
                        "'" + Info + "'" +
                        ");";
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    // A failure here is only traced and printed and never sent back through
                    // LogMessage, so a failing insert does not trigger further Log writes.
                    string sErr = string.Format("Exception in LogMessage : {0} at {1}", e.Message, e.StackTrace);
                    Program.AddToLog(Program.TRC_LEVEL.TRC_ERROR, sErr);
                    Console.WriteLine(sErr);
                }
            }
        }

        /// <summary>
        /// Maps an event code to its description text from Strings, which LogMessage stores in the
        /// Event column. Several listed codes map to an empty string, and any unlisted code falls
        /// back to Strings.IDS_desc.
        /// </summary>
        string GetEventDescriptionFromCode(int code)
        {
            string sRet = "";

            switch (code)
            {
                case (int)Program.IDS_CODE.IDS_CODE_11000:
                    sRet = Strings.IDS_11000;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_11001:
                    sRet = Strings.IDS_11001;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_11002:
                    sRet = Strings.IDS_11002;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_11003:
                    sRet = Strings.IDS_11003;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_11004:
                    sRet = "";
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_11005:
                    sRet = "";
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_11006:
                    sRet = "";
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_11007:
                    sRet = "";
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_11008:
                    sRet = "";
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_11009:
                    sRet = "";
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_11010:
                    sRet = "";
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_11011:
                    sRet = "";
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_11012:
                    sRet = "";
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_11013:
                    sRet = "";
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_22000:
                    sRet = Strings.IDS_22000;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_22001:
                    sRet = Strings.IDS_22001;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_22002:
                    sRet = Strings.IDS_22002;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_22003:
                    sRet = Strings.IDS_22003;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_22004:
                    sRet = Strings.IDS_22004;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_22005:
                    sRet = Strings.IDS_22005;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_22006:
                    sRet = Strings.IDS_22006;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_22007:
                    sRet = Strings.IDS_22007;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_22008:
                    sRet = Strings.IDS_22008;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_22009:
                    sRet = Strings.IDS_22009;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_22010:
                    sRet = Strings.IDS_22010;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_22011:
                    sRet = Strings.IDS_22011;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_22012:
                    sRet = Strings.IDS_22012;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_22013:
                    sRet = Strings.IDS_22013;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_22014:
                    sRet = Strings.IDS_22014;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_22015:
                    sRet = Strings.IDS_22015;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_22016:
                    sRet = Strings.IDS_22016;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_22017:
                    sRet = Strings.IDS_22017;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_22018:
                    sRet = Strings.IDS_22018;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_22019:
                    sRet = Strings.IDS_22019;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_22020:
                    sRet = "";
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_33000:
                    sRet = Strings.IDS_33000;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_33001:
                    sRet = Strings.IDS_33001;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_33002:
                    sRet = Strings.IDS_33002;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_33003:
                    sRet = "";
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_33004:
                    sRet = "";
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_33005:
                    sRet = "";
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_33006:
                    sRet = "";
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_33007:
                    sRet = "";
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_33008:
                    sRet = "";
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_33009:
                    sRet = "";
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_44000:
                    sRet = Strings.IDS_44000;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_44001:
                    sRet = "";
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_44002:
                    sRet = "";
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_44003:
                    sRet = "";
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_44004:
                    sRet = "";
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_44005:
                    sRet = "";
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_44006:
                    sRet = "";
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_44007:
                    sRet = "";
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_55000:
                    sRet = Strings.IDS_55000;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_55001:
                    sRet = Strings.IDS_55001;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_55002:
                    sRet = Strings.IDS_55002;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_55003:
                    sRet = Strings.IDS_55003;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_55004:
                    sRet = Strings.IDS_55004;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_55005:
                    sRet = Strings.IDS_55005;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_55006:
                    sRet = Strings.IDS_55006;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_55007:
                    sRet = Strings.IDS_55007;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_55008:
                    sRet = Strings.IDS_55008;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_55009:
                    sRet = Strings.IDS_55009;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_55010:
                    sRet = Strings.IDS_55010;
                    break;
                case (int)Program.IDS_CODE.IDS_CODE_55011:
                    sRet = Strings.IDS_55011;
                    break;
                default:
                    sRet = Strings.IDS_desc;
                    break;
            }
            return sRet;
        }

        /// <summary>
        /// Returns the row count of the named table. The cast unboxes the scalar, so it succeeds
        /// only when the provider returns a 32-bit integer. Any other type, or any other error,
        /// makes the method return 0 after logging IDS_CODE_11003.
        /// </summary>
        public int GetLocalPrintersCount(string sTableName)
        {
            int iRet = 0;
            try
            {
                ConnectIfClosed();
                string sSQLString = "SELECT Count(*) FROM [" + sTableName + "];";
                System.Data.OleDb.OleDbCommand oleDbCommand1 = new System.Data.OleDb.OleDbCommand();
                oleDbCommand1.Connection = DbConnection;
                oleDbCommand1.CommandText = sSQLString;
                iRet = (int)oleDbCommand1.ExecuteScalar();
            }
            catch (Exception e)
            {
                string sErr = string.Format("Exception : GetValue : {0} at {1}", e.Message, e.StackTrace);
                LogMessage((int)Program.IDS_CODE.IDS_CODE_11003, sErr, false);
                Program.AddToLog(Program.TRC_LEVEL.TRC_ERROR, sErr);
                Console.WriteLine(sErr);
                return iRet;
            }
            return iRet;
        }

        /// <summary>
        /// Counts one print job of nPages pages in StatusToday, which holds one row per hour for a
        /// single day of the month. If any row exists for today's Day, the current Hour row is read
        /// and rewritten. Otherwise the table is cleared and rebuilt for today first. For example,
        /// TotalPages 10, TotalPrintedJobs 2 and Print 10 this hour, with nPages 5, become 15, 3
        /// and 15.
        /// </summary>
        public void UpdateTodayStatus(int nPages)
        {
            try
            {
                // Stored in TotalPrintedJobs when the day's rows are first created, so the current
                // job counts as the first.
                const int iCreatedIndx = 1;
                const string sTotalPages = "TotalPages";
                const string sTotalPrintedJobs = "TotalPrintedJobs";
                const string sTotalPrintedPagesInHour = "Print";

                // Day is the day of the month, 1 to 31, and Hour is 0 to 23, both from the local
                // clock.
                int iDay = DateTime.Now.Day;
                int iHour = DateTime.Now.Hour;

                ConnectIfClosed();
                string sSQLString = string.Format("SELECT [ID] FROM [StatusToday] WHERE [Day]={0}", iDay);
                System.Data.OleDb.OleDbCommand oleCmd1 = new System.Data.OleDb.OleDbCommand();
                oleCmd1.Connection = DbConnection;
                oleCmd1.CommandText = sSQLString;
                System.Data.OleDb.OleDbDataReader dr = oleCmd1.ExecuteReader();

                if (dr.Read())
                {
                    sSQLString = string.Format("SELECT [{0}],[{1}],[{2}] FROM [StatusToday] " +
                        "WHERE [Day]={3} AND [Hour]={4}",
                        sTotalPages, sTotalPrintedJobs, sTotalPrintedPagesInHour, iDay, iHour);
                    // The first reader must be closed before another command executes on the same
                    // connection, because an OleDb connection allows one open data reader at a
                    // time.
                    if (dr.IsClosed == false)
                    {
                        dr.Close();
                    }
                    System.Data.OleDb.OleDbCommand oleCmd2 = new System.Data.OleDb.OleDbCommand();
                    oleCmd2.Connection = DbConnection;
                    oleCmd2.CommandText = sSQLString;
                    System.Data.OleDb.OleDbDataReader dr2 = oleCmd2.ExecuteReader();
                    int iTotalPages = 0, iTotalJobs=0, iPrinted=0;
                    if (dr2.Read())
                    {
                        // TryParse leaves a counter at 0 when the stored value is null or not a
                        // number, so an empty hour row starts counting from this job.
                        int.TryParse(dr2[sTotalPages].ToString(), out iTotalPages);
                        iTotalPages += nPages;
                        int.TryParse(dr2[sTotalPrintedJobs].ToString(), out iTotalJobs);
                        iTotalJobs += 1;
                        int.TryParse(dr2[sTotalPrintedPagesInHour].ToString(), out iPrinted);
                        iPrinted += nPages;
                    }
                    if (dr2.IsClosed == false)
                    {
                        dr2.Close();
                    }
                    // Rows are matched by Hour alone. This relies on the table holding a single
                    // day, which the rebuild branch keeps by clearing the table first.
                    sSQLString = string.Format("UPDATE [StatusToday] SET [{0}]={1},[{2}]={3},[{4}]={5} WHERE [Hour]={6}",
                        sTotalPages, iTotalPages, sTotalPrintedJobs, iTotalJobs, sTotalPrintedPagesInHour, iPrinted, iHour);
                    oleCmd2.CommandText = sSQLString;
                    oleCmd2.ExecuteNonQuery();
                }
                else
                {
                    if (dr.IsClosed == false)
                    {
                        dr.Close();
                    }
                    sSQLString = string.Format("DELETE FROM [StatusToday]");
                    // TRUNCATE TABLE is used when IsSQL is true and DELETE FROM otherwise; either
                    // way every earlier row is removed.
                    if (IsSQL())
                    {
                        sSQLString = string.Format("TRUNCATE TABLE [StatusToday]");
                    }

                    oleCmd1.CommandText = sSQLString;
                    oleCmd1.ExecuteNonQuery();

                    // Inserts 25 rows, hours 0 through 24, setting only Day and Hour.
                    for (int i = 0; i <= 24; i++)
                    {
                        sSQLString = string.Format("INSERT INTO [StatusToday] ([Day],[Hour]) VALUES ({0},{1})", iDay, i);
                        oleCmd1.CommandText = sSQLString;
                        oleCmd1.ExecuteNonQuery();
                    }
                    // Only the current hour's row gets values: TotalPages and Print become nPages,
                    // and TotalPrintedJobs becomes 1.
                    sSQLString = string.Format("UPDATE [StatusToday] SET [{0}]={1}, [{2}]={3}, " +
                        "[{4}]={5} WHERE [Hour]={6}",
                        sTotalPages, nPages, sTotalPrintedJobs, iCreatedIndx, sTotalPrintedPagesInHour, nPages, iHour);
                    oleCmd1.CommandText = sSQLString;
                    oleCmd1.ExecuteNonQuery();
                }
                if (dr.IsClosed == false)
                {
                    dr.Close();
                }
            }
            catch (Exception e)
            {
                // Any failure leaves the method with no retry, so this job is not counted. Only
                // the message is traced, without going through LogMessage.
                Program.AddToLog(Program.TRC_LEVEL.TRC_ERROR, "Exception [UpdateTodayStatus] : " + e.Message);
                Console.WriteLine("Exception [UpdateTodayStatus] : " + e.Message);
                return;
            }
        }
    }

}
