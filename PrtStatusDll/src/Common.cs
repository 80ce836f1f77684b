/*
 * Loads settings from prtstatus.ini in the application base folder into static fields, then writes
 * timestamped log lines to a file and the console. ReadConfigIni must run before logging, because
 * it sets bLog, the level threshold and the log path that both AddToLog overloads read. It also
 * rotates the previous log to a .bak file and copies the SNMP community string into the
 * application settings. A list type with implicit array conversions sits alongside.
 */
using System;
using System.IO;

namespace PrtStatusDll
{
    /// <summary>
    /// Common Lib
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Ordered from most verbose to least, and AddToLog compares these by value, so a message
        /// is shown when its level is at or above the threshold.
        /// </summary>
        public enum LOG_LEVEL { FUNC_DEBUG, LOWDEB_LEVEL, DEBUG_LEVEL, INFO_LEVEL, WARN_LEVEL, ERROR_LEVEL };

        /// <summary>
        /// Threshold read by AddToLog; ReadConfigIni replaces it with the configured value or with
        /// ERROR_LEVEL.
        /// </summary>
        public static LOG_LEVEL iLogLevel = LOG_LEVEL.DEBUG_LEVEL;
        public static string sLogFile = "";
        public static bool bLog = false;
        public static bool bDebug = false;
        public static string sSnmpCommunity = "public";

        public static string sMyIniFile;
        public static string sLogFolder;

        //----------------------------------------
        public static void ReadConfigIni()
        {

            string sKey, sSection;
            string sVal;
            var sBakLogFilename = "PrtStatus.log";

            sSection = "Common";
            // Clearing the path makes the check below true whenever logging is on, so each call
            // rebuilds the path and rotates the log.
            sLogFile = "";
            sMyIniFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "prtstatus.ini");

            IniFile ini = new IniFile(sMyIniFile);
            sKey = "Log";
            sVal = ini.ReadValue(sSection, sKey);
            if (sVal.Length > 0)
            {
                // Only a leading '1' turns logging on; any other value leaves bLog as it was, so a
                // true from an earlier call stays.
                if (sVal[0] == '1')
                {
                    bLog = true;
                }
            }
            sKey = "LogLevel";
            sVal = ini.ReadValue(sSection, sKey);
            // An empty value, or any other than 0 to 5, gives ERROR_LEVEL.
            if (sVal.Length > 0 && sVal[0] >= '0')
            {
                switch (sVal)
                {
                    case "5": iLogLevel = LOG_LEVEL.ERROR_LEVEL; break;
                    case "4": iLogLevel = LOG_LEVEL.WARN_LEVEL; break;
                    case "3": iLogLevel = LOG_LEVEL.INFO_LEVEL; break;
                    case "2": iLogLevel = LOG_LEVEL.DEBUG_LEVEL; break;
                    case "1": iLogLevel = LOG_LEVEL.LOWDEB_LEVEL; break;
                    case "0": iLogLevel = LOG_LEVEL.FUNC_DEBUG; break;
                    default: iLogLevel = LOG_LEVEL.ERROR_LEVEL; break;
                }
            }
            else iLogLevel = LOG_LEVEL.ERROR_LEVEL;

            sKey = "Debug";
            sVal = ini.ReadValue(sSection, sKey);
            if (sVal.Length > 0)
            {
                if (sVal[0] == '1')
                {
                    bDebug = true;
                }
            }
            if (bLog && sLogFile.Length == 0)
            {
                sKey = "LogFolder";
                sLogFolder = ini.ReadValue(sSection, sKey);
                if (sLogFolder.Length > 0)
                {
                    sLogFile = Path.Combine(sLogFolder, sBakLogFilename);
                }
                else
                {
                    sLogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sBakLogFilename);
                }
                // Move Old log file To Backup
                string sBakPath = $"{sLogFile}.bak";
                // Keeps one previous run: the old backup is removed and the current log becomes
                // the new backup. A missing file or a failed move is ignored so that startup goes
                // on.
                try { File.Delete(sBakPath); } catch { }
                try { File.Move(sLogFile, sBakPath); } catch { }

                // LogLevel was read above, so this line is written only when the threshold is
                // DEBUG_LEVEL or lower.
                AddToLog("PrtStatus started", LOG_LEVEL.DEBUG_LEVEL);
            }

            sKey = "SNMPCommunity";
            sVal = ini.ReadValue(sSection, sKey);
            if (sVal.Length > 0)
            {
                sSnmpCommunity = sVal;
            }
            // Without a non-empty SNMPCommunity entry, the current value, initially "public", is
            // stored.
            PrtStatusDll.Properties.Settings.Default.SNMPCommunity = sSnmpCommunity;

            AddToLog("Read complete", LOG_LEVEL.DEBUG_LEVEL);
        }

        public static void AddToLog(string sMsg, LOG_LEVEL iLevel)
        {
            // Example: with the threshold at INFO_LEVEL (3), a DEBUG_LEVEL (2) message is dropped
            // and a WARN_LEVEL (4) one is written. Console output happens even when bLog is false.
            if (iLevel >= iLogLevel) // This show it
            {
                AddToLog(sMsg);
                Console.WriteLine(sMsg);
            }
        }

        /// <summary>
        /// Mengirim Log ke File dan ke console
        /// </summary>
        /// <param name="sMsg"></param>
        public static void AddToLog(string sMsg)
        {
            // Exceptions from the file operations are not caught, because the finally block is
            // empty, and they reach the caller.
            try
            {
                string dString = DateTime.Now.ToString();
                if (bLog)
                {
                    var sBakPath = $"{sLogFile}.bak";
                    var fl = new FileInfo(sLogFile);
                    // Once the log exceeds 1,000,000 bytes, it replaces the backup, and the append
                    // below starts a new file.
                    if (fl.Exists && fl.Length > 1000000)
                    {
                        fl = new FileInfo(sBakPath);
                        if (fl.Exists)
                            File.Delete(sBakPath);
                        File.Move(sLogFile, sBakPath);
                    }
                    using (StreamWriter w = File.AppendText(sLogFile))
                    {
                        w.WriteLine($"{dString} {sMsg}");
                    }
                }
            }
            finally { }
        }

    }

    /// <summary>
    /// List that converts implicitly to and from an array. Each conversion copies the elements into
    /// a new array or list, and converting a null array throws from AddRange.
    /// </summary>
    public class ArrayList<T>
        : System.Collections.Generic.List<T>
    {
        public static implicit operator T[](ArrayList<T> list) { return list.ToArray(); }
        public static implicit operator ArrayList<T>(T[] array)
        {
            var list = new ArrayList<T>();
            list.AddRange(array);
            return list;
        }
    }
}
