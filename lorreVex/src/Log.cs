/*
 * Writes log entries to the console and, when a log path with a folder was given, appends them to
 * that file after trimming its history. Every public write path except WriteConsole funnels into
 * the private Write(LogItem). That method prints first, then calls WriteToFile if the severity is
 * allowed. WriteToFile runs History.Clear and then appends under the write lock. The static lock
 * is shared by every Log instance in the process, whichever file each one uses.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Diagnostics;

namespace lorreVex
{
    public class Log
    {
        /// <summary>
        /// One lock for the whole process, also passed into History.Clear, so trimming and
        /// appending are serialized across all instances.
        /// </summary>
        private static ReaderWriterLockSlim readWriteLock = new ReaderWriterLockSlim();
        public string ModelName { get; set; }
        private bool LogToFile = false;
        /// <summary>
        /// Split-element count above which each write trims the file down to its last 100 lines.
        /// </summary>
        private int MaxLogRecords = 1000;
        private List<string> LogList = new List<string>();
        private string[] headers = new string[] { "Date", "Time", "Severity", "Message" };
        private const string NullMsg = "[Null-Log-Massage]";

        public bool IsDebug { get; set; }

        private string LogFile { get; set; }
        /// <summary>
        /// Only a backslash counts as a separator: "logs\app.log" gives "logs", while "app.log" or
        /// "logs/app.log" gives an empty folder.
        /// </summary>
        private string LogFolder
        {
            get
            {
                if (string.IsNullOrEmpty(LogFile))
                {
                    return "";
                }
                else
                {
                    try
                    {
                        int indx = LogFile.LastIndexOf('\\');
                        if (indx >= 0)
                        {
                            return LogFile.Substring(0, indx);
                        }
                        else
                        {
                            return "";
                        }
                    }
                    catch (Exception exp)
                    {
                        this.Write(new LogItem(this.ModelName, Severity.ERROR, (exp.Message)));
                        return "";
                    }
                }
            }
        }


        #region [Constructor]

        public Log(string modelName)
        {
            // CheckDebugFlag always returns false. DEBUG entries reach the file, and exceptions
            // get full detail, only after IsDebug is set through its setter.
            IsDebug = CheckDebugFlag();
            this.ModelName = modelName;
            this.LogFile = "";
            this.LogToFile = false;
        }

        public Log(string modelName, string logFile)
        {
            IsDebug = CheckDebugFlag();
            this.ModelName = modelName;

            if (string.IsNullOrWhiteSpace(logFile))
            {
                this.LogFile = "";
                this.LogToFile = false;
            }
            else
            {
                this.LogFile = logFile;
                // A path with no backslash leaves file logging off rather than writing to the
                // current directory.
                string dir = this.LogFolder;
                if (string.IsNullOrEmpty(dir))
                {
                    this.LogFile = "";
                    this.LogToFile = false;
                }
                else
                {
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }

                    this.LogToFile = true;
                }
            }
        }

        #endregion [Constructor]

        private bool CheckDebugFlag()
        {
            return (false);
        }

        public void Write(string msg)
        {
            msg = ValidateMessage(msg);
            this.Write(new LogItem(this.ModelName, msg));
        }

        public void Write(Severity sev, string msg)
        {
            msg = ValidateMessage(msg);
            this.Write(new LogItem(this.ModelName, sev, msg));
        }

        public void Write(Exception exception)
        {
            if (exception != null)
            {
                // With IsDebug on, WriteException adds the inner message, stack trace and source
                // as separate ERROR entries; otherwise only the message is written.
                if (IsDebug)
                {
                    WriteException(exception);
                }
                else
                {
                    Write(new LogItem(this.ModelName, Severity.ERROR, (exception.Message)));
                }
            }
            else
            {
                Write(new LogItem(this.ModelName, Severity.ERROR, ("Exception is NULL")));
            }
        }

        public void WriteException(Exception exp)
        {
            if (exp != null)
            {
                Write(new LogItem(this.ModelName, Severity.ERROR, (exp.Message)));
            }

            if (exp != null && exp.InnerException != null)
            {
                Write(new LogItem(this.ModelName, Severity.ERROR, ("InnerException: " + exp.InnerException.Message)));
            }

            if (exp != null && !string.IsNullOrEmpty(exp.StackTrace))
            {
                Write(new LogItem(this.ModelName, Severity.ERROR, ("StackTrace: " + exp.StackTrace)));
            }

            if (exp != null && !string.IsNullOrEmpty(exp.Source))
            {
                Write(new LogItem(this.ModelName, Severity.ERROR, ("Source: " + exp.Source)));
            }
        }

        public void WriteArgs(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                this.Write(new LogItem(this.ModelName, Severity.INFO, "args[] is NULL"));
            }
            else
            {
                for (int i = 0; i < args.Length; i++)
                {
                    this.Write(new LogItem(this.ModelName, Severity.INFO, "args[" + i.ToString() + "] = " + args[i]));
                }
            }
        }

        public void AppStart()
        {
            WriteBold("App Started");
        }

        public void AppEnd()
        {
            WriteBold("App Exit");
        }

        /// <summary>
        /// Entries carry NONE severity, which still goes to the file. For model M, "App Started"
        /// becomes "&gt;&gt;&gt;&gt;&gt;&gt;  App Started (M) &lt;&lt;&lt;&lt;&lt;&lt; " with two
        /// spaces after the arrows.
        /// </summary>
        public void WriteBold(string msg)
        {
            msg = ValidateMessage(msg);
            msg = msg + " (" + this.ModelName + ")";

            string head = ">>>>>> ";
            string tail = "<<<<<< ";

            Write(new LogItem(this.ModelName, Severity.NONE, head + " " + msg + " " + tail));
        }

        /// <summary>
        /// The entry is written with the given severity under the name "Console" and never reaches
        /// the file.
        /// </summary>
        public void WriteConsole(Severity sev, string msg)
        {
            msg = ValidateMessage(msg);
            new LogItem("Console", sev, (msg)).WriteLine();
        }

        private string ValidateMessage(string msg)
        {
            try
            {
                // Null, empty or whitespace-only text becomes the NullMsg placeholder, so every
                // entry has visible text.
                if (string.IsNullOrEmpty(msg) || string.IsNullOrWhiteSpace(msg))
                {
                    return NullMsg;
                }
                else
                {
                    return msg;
                }
            }
            catch (Exception exp)
            {
                Write(new LogItem(this.ModelName, Severity.ERROR, (exp.Message)));
                return NullMsg;
            }
        }

        /// <summary>
        /// The console line comes first, so it appears even when the file write fails. Errors here
        /// go only to the console, never back through this method.
        /// </summary>
        private void Write(LogItem logItem)
        {
            try
            {
                logItem.WriteLine();

                if (IsAllowedToFile(logItem.Severity))
                {
                    WriteToFile(logItem.ToString(), 3);
                }
            }
            catch (Exception exp)
            {
                new LogItem(this.ModelName, Severity.ERROR, (exp.Message)).WriteLine();
            }
        }

        /// <summary>
        /// Only DEBUG is filtered, and only when IsDebug is off. Every other severity, NONE
        /// included, goes to the file whenever LogToFile is set.
        /// </summary>
        private bool IsAllowedToFile(Severity sev)
        {
            if (LogToFile)
            {
                if (sev == Severity.DEBUG)
                {
                    if (this.IsDebug)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Trims the file first, then appends msg under the write lock, making up to retry attempts
        /// 250 ms apart. Each retry trims again before appending.
        /// </summary>
        private void WriteToFile(string msg, int retry)
        {
            int SleepTime = 250;
            int lineNumber = 0;

            try
            {
                lineNumber = 1;
                // This has to run before EnterWriteLock. Clear enters the same lock, and the
                // default no-recursion policy throws if this thread already held it.
                LogItem clearLog = this.ClearHistory();
                try
                {
                    readWriteLock.EnterWriteLock();
                    try
                    {
                        // Append mode creates the file when it is missing, so the first write
                        // after construction makes it.
                        using (StreamWriter sw = new StreamWriter(this.LogFile, true))
                        {
                            sw.WriteLine(msg);
                        }
                    }
                    finally
                    {
                        readWriteLock.ExitWriteLock();
                    }
                }
                catch (Exception exp)
                {
                    retry = retry - 1;
                    if (retry > 0)
                    {
                        Thread.Sleep(SleepTime);
                        new LogItem(this.ModelName, Severity.WARNING, "Retry WriteToFile() ...").WriteLine();
                        WriteToFile(msg, retry);
                    }
                    else
                    {
                        new LogItem(this.ModelName, Severity.ERROR, (exp.Message)).WriteLine();
                        new LogItem(this.ModelName, Severity.ERROR, "EnterWriteLock : File is Locked !!").WriteLine();
                    }
                }
            }
            catch (Exception exp)
            {
                Console.WriteLine("Line: " + lineNumber.ToString());
                new LogItem(this.ModelName, Severity.ERROR, "WriteToFile " + (exp.Message)).WriteLine();
            }
        }

        /// <summary>
        /// Runs History.Clear with the shared lock and the MaxLogRecords limit, and wraps the
        /// outcome in an INFO or ERROR LogItem. The item is built but neither printed nor written
        /// here.
        /// </summary>
        private LogItem ClearHistory()
        {
            LogItem clrLog = new LogItem(this.ModelName, Severity.INFO, "ClearHistory()");
            try
            {
                History hist = new History();
                if (hist.Clear(readWriteLock, ModelName, this.LogFile, this.MaxLogRecords))
                {
                    clrLog = new LogItem(this.ModelName, Severity.INFO, "ClearHistory() Success.");
                }
                else
                {
                    clrLog = new LogItem(this.ModelName, Severity.ERROR, "ClearHistory() Failed !!");
                }
            }
            catch (Exception exp)
            {
                clrLog = new LogItem(this.ModelName, Severity.ERROR, (exp.Message));
            }

            return clrLog;
        }
    }
}
