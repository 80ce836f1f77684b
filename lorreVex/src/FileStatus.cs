/*
 * Static helpers around one file path: an existence check that can create the file, acquire and
 * release steps on a caller-supplied ReaderWriterLock, and a probe of whether write access is
 * blocked. Retries recurse with a decreasing counter, so a count of n allows n attempts and any
 * count of 1 or less allows one. LockFile and ReleaseFile must be paired with the same isForWrite
 * value.
 */
using System;
using System.Threading;
using System.IO;

namespace lorreVex
{
    public class FileStatus
    {
        /// <summary>
        /// Answers whether the file exists; with create, a missing file is made empty, its folder
        /// too, and the answer is true.
        /// </summary>
        public static bool IsExist(string file, bool create)
        {
            bool exists = File.Exists(file);
            if (exists || !create)
            {
                return exists;
            }

            // A bare name such as "app.log" gives an empty folder, so no directory is made and the
            // file lands in the current directory.
            string dir = Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // File.Create returns an open stream; closing it at once leaves an empty file with no
            // handle held.
            File.Create(file).Close();
            return true;
        }
        
        public static bool LockFile(ReaderWriterLock Lock, string modelName, string file, int retry, bool isForWrite)
        {
            bool Success = false;
            // 250 ms is both the acquire timeout and the pause before the next attempt, so retry 3
            // can wait about 1.25 s in total: three timeouts plus two sleeps.
            int SleepTime = 250;
            try
            {
                if (isForWrite)
                {
                    // ReaderWriterLock throws ApplicationException when the timeout passes, and
                    // the catch below turns that into a retry.
                    Lock.AcquireWriterLock(SleepTime);
                }
                else
                {
                    Lock.AcquireReaderLock(SleepTime);
                }

                LogItem log = new LogItem(modelName, Severity.INFO, "LockFile Success");
                log.WriteLine();
                Success = true;
            }
            catch (Exception exp)
            {
                LogItem log = new LogItem(modelName, Severity.ERROR, "LockFile " + exp.Message);
                log.WriteLine();
                retry = retry - 1;
                if (retry > 0)
                {
                    Thread.Sleep(SleepTime);
                    new LogItem(modelName, Severity.WARNING, "Try to open log file ...").WriteLine();
                    return LockFile(Lock, modelName, file, retry, isForWrite);
                }
            }

            return Success;
        }

        public static bool ReleaseFile(ReaderWriterLock Lock, string modelName, string file, bool isForWrite)
        {
            bool Success = false;
            try
            {
                if (isForWrite)
                {
                    // Releasing a lock this thread does not hold throws, which is logged and
                    // yields false.
                    Lock.ReleaseWriterLock();
                }
                else
                {
                    Lock.ReleaseReaderLock();
                }
                
                Success = true;
            }
            catch (Exception exp)
            {
                LogItem log = new LogItem(modelName, Severity.ERROR, "LockFile " + exp.Message);
                log.WriteLine();
            }

            return Success;
        }

        public static bool IsBusy(string modelName, string file, int retry)
        {
            FileStream fs;
            try
            {
                // Write access fails with IOException while another handle blocks writing. A
                // missing file raises FileNotFoundException, which is also an IOException, so it
                // too ends as busy once the retries run out.
                using (fs = new FileStream(file, FileMode.Open, FileAccess.Write))
                {
                    fs.Close();
                }
            }
            catch (IOException exp)
            {
                retry = retry - 1;
                if (retry > 0)
                {
                    System.Threading.Thread.Sleep(200);
                    new LogItem(modelName, Severity.WARNING, "Try to open log file ...").WriteLine();
                    return IsBusy(modelName, file, retry);
                }
                else
                {
                    new LogItem(modelName, Severity.ERROR, "ERR - IsFileBusy " + exp.Message).WriteLine();
                    return true;
                }
            }

            return false;
        }
    }
}
