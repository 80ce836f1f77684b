/*
 * Trims a log file to its most recent lines once its line count exceeds a limit, by writing the
 * kept lines to a system temp file and then replacing the log with it. ClearOLD does this with
 * file-busy probes and no lock. The instance Clear works under the ReaderWriterLockSlim shared
 * with Log: it reads through ReadHistory, writes the temp file in SaveLastRecords and swaps it in
 * with MoveFile. Both keep 100 lines whatever the limit, and both count by splitting on '\n'.
 * Failures are logged to the console and returned as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;

namespace lorreVex
{
    public class History
    {
        public static bool ClearOLD(string modelName, string file, int maxRecords)
        {
            try
            {
                // Generates a temporary file name and creates a zero-byte file by that name on disk.
                string logFileTemp = Path.GetTempFileName();

                int current = 0;
                int clearFrom = 0;
                bool clearNeeded = false;
                List<string> temp = new List<string>();

                // read from log file:
                try
                {
                    // Makes up to five write-open probes 200 ms apart. If the file is still
                    // blocked or missing, the temp file is removed and the log is left unchanged.
                    if (FileStatus.IsBusy(modelName, file, 5))
                    {
                        new LogItem(modelName, Severity.WARNING, "The process cannot access the log file, it is being used by another process.").WriteLine();
                        File.Delete(logFileTemp);
                        return false;
                    }

                    string text = "";
                    using (StreamReader sr = new StreamReader(file))
                    {
                        text = sr.ReadToEnd();
                    }

                    // split lines:
                    var lines = text.Split('\n');
                    current = lines.Count();
                    clearNeeded = (current > maxRecords);

                    // remove lines:
                    if (current > maxRecords)
                    {
                        // Keeps elements current-101 through current-2, which is 100 lines. With
                        // current 1001, the loop copies indexes 900 to 999 and drops the final
                        // element at 1000, which is empty when the text ends in a newline. When
                        // current is 100 or less, the start index goes negative and the catch
                        // below returns false.
                        clearFrom = current - 100;
                        for (int i = clearFrom - 1; i < (current - 1); i++)
                        {
                            temp.Add(lines[i]);
                        }
                    }
                }
                catch (Exception exp)
                {
                    new LogItem(modelName, Severity.ERROR, "ERR_Clear_Read: " + exp.Message).WriteLine();
                    File.Delete(logFileTemp);
                    return false;
                }

                // Save to temp file:
                if (temp.Count > 0)
                {
                    using (StreamWriter sw = new StreamWriter(logFileTemp))
                    {
                        foreach (string line in temp)
                        {
                            sw.WriteLine(line.TrimEnd('\r'));
                        }
                    }
                }

                if (clearNeeded)
                {
                    if (File.Exists(logFileTemp))
                    {
                        try
                        {
                            // A second probe runs just before the swap. If write access is
                            // blocked, the original stays as it is and the temp file is removed.
                            if (FileStatus.IsBusy(modelName, file, 5))
                            {
                                new LogItem(modelName, Severity.WARNING, "The process cannot access the log file, it is being used by another process.").WriteLine();
                                File.Delete(logFileTemp);
                                return false;
                            }

                            // Replace log file with temporary file:
                            File.Delete(file);
                            // File.Move fails if the destination exists, so the delete has to come
                            // first.
                            File.Move(logFileTemp, file);
                            return true;
                        }
                        catch (Exception exp)
                        {
                            new LogItem(modelName, Severity.ERROR, "ERR_Clear_Move: " + exp.Message).WriteLine();
                            File.Delete(logFileTemp);
                            return false;
                        }
                    }

                    new LogItem(modelName, Severity.WARNING, "Temp File does NOT exist!").WriteLine();
                    return false;
                }
                else
                {
                    // GetTempFileName already made an empty file, so it is removed here when no
                    // trim was needed.
                    if (File.Exists(logFileTemp))
                    {
                        File.Delete(logFileTemp);
                    }

                    return true;
                }
            }
            catch (Exception exp)
            {
                new LogItem(modelName, Severity.ERROR, "ERR_Clear: " + exp.Message).WriteLine();
                return false;
            }
        }

        /// <summary>
        /// Instance variant used by Log before each write. It holds the shared lock from the read
        /// until the file is replaced, so no entry is appended in between. A missing or empty file
        /// counts as success.
        /// </summary>
        public bool Clear(ReaderWriterLockSlim readWriteLock, string modelName, string logFile, int maxRecords)
        {
            bool success = false;
            // Upgradeable mode lets this thread read while other readers proceed, then upgrade to
            // the write lock for the swap without releasing in between. Only one thread can hold
            // upgradeable mode at a time, so two Clear calls cannot interleave.
            readWriteLock.EnterUpgradeableReadLock();
            try
            {
                if (!File.Exists(logFile))
                {
                    return true;
                }

                // A read that still fails after three attempts also comes back empty, and is
                // treated as success.
                string buffer = ReadHistory(readWriteLock, modelName, logFile, 3);
                if (string.IsNullOrEmpty(buffer))
                {
                    return true;
                }

                string[] lines = buffer.Split('\n');
                int linesCount = lines.Count();
                if (linesCount > maxRecords)
                {
                    // With maxRecords 1000 and 1001 elements, SaveLastRecords keeps 100 lines with
                    // the first replaced by a marker entry, so the file shrinks to 99 old entries
                    // plus the marker.
                    int last = 100;
                    string tempFile = SaveLastRecords(modelName, last, lines, linesCount);
                    // An empty name means SaveLastRecords hit an error before the temp file was
                    // named.
                    if (string.IsNullOrEmpty(tempFile))
                    {
                        success = false;
                    }
                    else
                    {
                        // Waits until other threads' readers leave. The write lock is released in
                        // the finally below, before the upgradeable lock.
                        readWriteLock.EnterWriteLock();
                        try
                        {
                            success = MoveFile(modelName, tempFile, logFile, 3);
                        }
                        catch (Exception exp)
                        {
                            new LogItem(modelName, Severity.ERROR, "Clear@MoveFile: " + exp.Message).WriteLine();
                            success = false;
                        }
                        finally
                        {
                            readWriteLock.ExitWriteLock();
                        }
                    }
                }
                else
                {
                    success = true;
                }
            }
            catch (Exception exp)
            {
                new LogItem(modelName, Severity.ERROR, "Clear: " + exp.Message).WriteLine();
                success = false;
            }
            finally
            {
                readWriteLock.ExitUpgradeableReadLock();
            }

            return success;
        }

        /// <summary>
        /// Replaces logFile with tempFile, making up to retry attempts 250 ms apart. File.Delete
        /// does not throw for a missing path, so a retry after a delete that succeeded goes
        /// straight to the move.
        /// </summary>
        private bool MoveFile(string modelName, string tempFile, string logFile, int retry)
        {
            int SleepTime = 250;
            bool success = false;
            try
            {
                File.Delete(logFile);
                File.Move(tempFile, logFile);
                success = true;
            }
            catch (Exception exp)
            {
                retry = retry - 1;
                if (retry > 0)
                {
                    Thread.Sleep(SleepTime);
                    new LogItem(modelName, Severity.WARNING, "Retry MoveFile() ...").WriteLine();
                    return MoveFile(modelName, tempFile, logFile, retry);
                }
                else
                {
                    new LogItem(modelName, Severity.ERROR, "MoveFile: " + exp.Message).WriteLine();
                }
            }

            return success;
        }

        /// <summary>
        /// Copies elements linesCount-last-1 through linesCount-2 into a list and writes them to a
        /// new temp file. It returns that path, or an empty string if the copy failed before the
        /// file was named. linesCount must exceed last, or the first index is negative.
        /// </summary>
        private string SaveLastRecords(string modelName, int last, string[] lines, int linesCount)
        {
            string tempFile = "";
            try
            {
                List<string> history = new List<string>();
                int clearFrom = linesCount - last;
                for (int i = clearFrom - 1; i < (linesCount - 1); i++)
                {
                    history.Add(lines[i]);
                }

                // The oldest kept line is overwritten by a fresh INFO entry, so the file starts
                // with the marker; its appended '\n' is stripped again by TrimEnd below.
                history[0] = new LogItem(modelName, Severity.INFO, "History Cleared !!").ToString() + "\n";
                tempFile = Path.GetTempFileName();
                using (StreamWriter sw = new StreamWriter(tempFile))
                {
                    foreach (string record in history)
                    {
                        sw.WriteLine(record.TrimEnd('\r', '\n'));
                    }
                }
            }
            catch (Exception exp)
            {
                new LogItem(modelName, Severity.ERROR, "SaveLastRecords() : " + exp.Message).WriteLine();
            }

            return tempFile;
        }

        /// <summary>
        /// Reads the whole file under the read lock. On failure it sleeps 250 ms and recurses;
        /// after retry attempts it logs two errors and returns an empty string.
        /// </summary>
        private string ReadHistory(ReaderWriterLockSlim readWriteLock, string modelName, string logFile, int retry)
        {
            int SleepTime = 250;
            string buffer = "";

            try
            {
                readWriteLock.EnterReadLock();
                try
                {
                    using (StreamReader sr = new StreamReader(logFile))
                    {
                        buffer = sr.ReadToEnd();
                    }
                }
                finally
                {
                    readWriteLock.ExitReadLock();
                }
            }
            catch (Exception exp)
            {
                retry = retry - 1;
                if (retry > 0)
                {
                    Thread.Sleep(SleepTime);
                    new LogItem(modelName, Severity.WARNING, "Retry ReadFile() ...").WriteLine();
                    return ReadHistory(readWriteLock, modelName, logFile, retry);
                }
                else
                {
                    new LogItem(modelName, Severity.ERROR, exp.Message).WriteLine();
                    new LogItem(modelName, Severity.ERROR, "EnterReadLock : File is Locked !!").WriteLine();
                }
            }

            return buffer;
        }
    }
}
