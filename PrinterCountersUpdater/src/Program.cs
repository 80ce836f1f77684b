/*
 * Updates an installed program in place from a zip archive that is named on the command line and
 * stored in the Versions folder under the executable's own directory. Main stops the Windows
 * service "Printer Counters" and extracts the archive. It then backs up each file it will
 * overwrite into Backups under the archive's name and copies the new files over the installation,
 * first ending any process named after each file. When the copy step reports failure, the
 * backed-up files are copied back instead. The service is restarted on every path, and each step
 * appends a timestamped line to Log\Updater.log, with all logging errors swallowed.
 */
using System;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.ServiceProcess;
using System.IO.Compression;

namespace PrinterCountersUpdater
{
    class Program
    {
        /// <summary>
        /// Install root; the code appends subfolder names such as "Log\\" and "Versions\\"
        /// directly, relying on BaseDirectory ending in a separator.
        /// </summary>
        public static string PrinterCountersRoot = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Archive name from the single argument; Main sets it before CopyFiles or restoreVersion
        /// run, since both derive the backup folder from it.
        /// </summary>
        public static string vName="";
        static string TrcFile = PrinterCountersRoot + "Log\\Updater.log";

        static void Main(string[] args)
        {
            // Any other argument count exits at once, touching neither the log nor the service.
            if (args.Length != 1) return;
            vName = args[0];
            
            try
            {
                // Deleting and then creating resets the log so each run starts empty; if the
                // delete fails, the older log is kept and later lines are appended to it.
                File.Delete(TrcFile);//delete log file at each version
                CreateLog();
            }
            catch
            { }
            // UpdateTbl.exe is only started, not awaited, so it may still be running when the
            // service is stopped; it is also on the kill list used when stopping fails.
            run(@"UpdateTbl.exe", "");
            try
            {
                if (StopService())
                {
                    // UnzipFile returns false only when CopyFiles does; an exception from
                    // extraction itself skips the restore and lands in the catch below.
                    if (UnzipFile(vName))
                    {
                        if (StartService()) AddToLog("Update Version is successed");
                        else AddToLog("faile to start service after Version update");
                        // Started after every successful copy, whether or not the service came
                        // back up.
                        run(@"PrinterCounters.exe", "_GSI_");
                    }
                    else if (restoreVersion())
                    {
                        if (!StartService())
                            AddToLog("faile to start service after Version restore");
                    }
                    else
                    {
                        AddToLog("Update Version is Failed");
                        if (!StartService())
                            AddToLog("faile to start service after Version update");
                        }
                }
                else
                {
                    AddToLog("Failed to stop service to update version");
                }
            }
            catch (Exception ex)
            {
                AddToLog("Exception in main function : service wiil be started");
                AddToLog(ex.Message);
                // One immediate retry; the StartService after the try block runs again anyway.
                if (!StartService()) StartService();
            }
            // Reached on every path, including after a failed stop; StartService returns true at
            // once when the service is already running, so this is harmless after a successful
            // start.
            if (!StartService()) StartService();
        }

        /// <summary>
        /// Starts exe from the install root and returns true as soon as it launches; disposing the
        /// Process object does not end the started program. An all-blank arg leaves Arguments
        /// unset.
        /// </summary>
        private static bool run(string exe, string arg)
        {
            try
            {
                using Process proc = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + exe;
                if (arg.Trim().Length > 0) startInfo.Arguments = arg;
                AddToLog(startInfo.FileName);
                AddToLog(startInfo.Arguments);
                proc.StartInfo = startInfo;
                proc.Start();
                return true;
            }
            catch (Exception ex)
            {
                AddToLog(ex.Message);
                return false;
            }
        }

        private static bool StopService()
        {
            try
            {
                ServiceController service = new ServiceController("Printer Counters");

                if (service.Status == ServiceControllerStatus.Stopped) return true;

                service.Stop();
                // WaitForStatus throws when the 10 seconds pass, so a slow stop lands in the catch
                // and falls back to killing the known processes.
                TimeSpan timeout = new TimeSpan(0, 0, 10);
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                if (service.Status == ServiceControllerStatus.Stopped) return true;
                else return KillAllProcRunningonPrinterCounters();
            }
            catch (Exception ex)
            {
                AddToLog("Error at StopService::" + ex.ToString());
                return KillAllProcRunningonPrinterCounters();
            }
        }

        /// <summary>
        /// Returns false when the service does not reach Running within 10 seconds, because the
        /// timeout exception is caught here.
        /// </summary>
        private static bool StartService()
        {
            try
            {
                ServiceController service = new ServiceController("Printer Counters");
                if (service.Status == ServiceControllerStatus.Running) return true;

                service.Start();
                TimeSpan timeout = new TimeSpan(0, 0, 10);
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);

                if (service.Status == ServiceControllerStatus.Running) return true;
                else return false;
            }
            catch (Exception ex)
            {
                AddToLog("Error at StartService::"+ex.ToString());
                return false;
            }
        }

        public static bool KillProc(string pName)
        {
            try
            {
                AddToLog("Trying to stop Process " + pName);
                // GetProcessesByName takes names without an extension, so the name is cut at the
                // first ".exe" in any case: "PrinterCounters.EXE" becomes "PrinterCounters". A
                // name without ".exe", such as a DLL passed by CopyFiles, is searched as given.
                if (pName.ToLower().Contains(".exe")) pName = pName.Substring(0, pName.IndexOf(".exe", StringComparison.OrdinalIgnoreCase));
                foreach (System.Diagnostics.Process proc in System.Diagnostics.Process.GetProcessesByName(pName))
                {
                    AddToLog("Stop process" + pName);
                    proc.Kill();
                    proc.WaitForExit(3000);
                    // After each Kill, taskkill forces an end by image name as well. Path.Combine
                    // returns its second argument when that is rooted, so RunProcess keeps the
                    // system-folder path unchanged.
                    RunProcess(Path.Combine(Environment.SystemDirectory, "taskkill.exe"), "/F /IM " + pName + ".exe");
                    proc.Dispose();
                }
                // Also true when no process had that name, so a file with no running process
                // counts as ended.
                if (Process.GetProcessesByName(pName).Length == 0)
                {
                    AddToLog("Process " + pName + " Was ended");
                    return true;
                }
                else
                {
                    AddToLog("unable to end process: " + pName);
                    return false;
                }

            }
            catch (Exception ex)
            {
                RunProcess(Path.Combine(Environment.SystemDirectory, "taskkill.exe"), "/F /IM " + pName + ".exe");
                AddToLog("Error at KillProc::"+ex.ToString());
                return false;
            }
        }

        public static bool RunProcess(string exe, string arg)
        {
            try
            {
                using Process proc = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe);
                if (arg.Trim().Length > 0) startInfo.Arguments = arg;
                AddToLog(startInfo.FileName);
                AddToLog(startInfo.Arguments);
                proc.StartInfo = startInfo;
                proc.Start();
                // Waits at most 3 seconds and returns true even if the process is still running
                // then.
                proc.WaitForExit(3000);
                return true;
            }
            catch (Exception ex)
            {
                AddToLog(ex.Message);
                return false;
            }

        }
        private static bool UnzipFile(string fName)
        {
            string loc = PrinterCountersRoot + "Versions\\";
            // "V2.zip" gives Versions\v2. An existing folder of that name is removed first because
            // ExtractToDirectory throws when a target file already exists.
            string destVerLoc = PrinterCountersRoot + "Versions\\" + fName.ToLower().Replace(".zip", "");
            if (Directory.Exists(destVerLoc))
            {
                Directory.Delete(destVerLoc, true);
            }

            ZipFile.ExtractToDirectory(loc + fName, destVerLoc);

            if (CopyFiles(destVerLoc)) return true;
            else return false;

        }
        private static bool restoreVersion()
        {
            try
            {
                // Same backup folder CopyFiles uses: "V2.zip" gives Backups\v2\. It is created
                // when missing, so a run with no backup copies nothing and still returns true.
                string origVerLoc = PrinterCountersRoot + "Backups\\" + vName.ToLower().Replace(".zip", "\\");
                if (!Directory.Exists(origVerLoc)) Directory.CreateDirectory(origVerLoc);

                foreach (string file in Directory.GetFiles(origVerLoc, "*.*", System.IO.SearchOption.AllDirectories))
                {
                    KillProc(Path.GetFileName(file));
                    // Replacing the backup prefix with the root returns each file to the relative
                    // path it was backed up from.
                    File.Copy(file, file.Replace(origVerLoc, PrinterCountersRoot), true);
                }
                return true;
            }
            catch (Exception ex)
            {
                AddToLog("Error at restoreVersion::" + ex.ToString());
                return false;
            }

        }

        private static bool CopyFiles(string path)
        {
            try
            {
                string origVerLoc = PrinterCountersRoot + "Backups\\" + vName.ToLower().Replace(".zip", "\\");
                if (!Directory.Exists(origVerLoc)) Directory.CreateDirectory(origVerLoc);

                foreach (string file in Directory.GetFiles(path, "*.*", System.IO.SearchOption.AllDirectories))
                {
                    // Any path containing the updater's own executable name is skipped, so the
                    // running updater is not overwritten.
                    if (!file.Contains("PrinterCountersUpdater.exe"))
                    {
                        //backup
                        if (File.Exists(file.Replace(path, PrinterCountersRoot)))
                        {
                            // Only files already present in the installation are backed up, under
                            // the same relative path; a failed backup is logged and the new file
                            // is still copied.
                            string origVerLoc1 = file.Replace(path, origVerLoc);
                            if (!Directory.Exists(Path.GetDirectoryName(origVerLoc1)))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(origVerLoc1));
                            }
                            try
                            {
                                File.Copy(file.Replace(path, PrinterCountersRoot), file.Replace(path, origVerLoc), true);
                            }
                            catch (Exception ex)
                            {
                                AddToLog("Error at CopyFiles::" + ex.ToString());
                            }
                        }
                        //killProc
                        KillProc(Path.GetFileName(file));

                        //copy the new version
                        string fileLocNew = file.Replace(path, PrinterCountersRoot);
                        if (!Directory.Exists(Path.GetDirectoryName(fileLocNew)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(fileLocNew));
                        }
                        try
                        {
                            // A failed copy is only logged. CopyFiles still returns true, so
                            // restoreVersion runs only when an exception escapes the per-file
                            // handlers, for example while enumerating the extracted folder or
                            // creating a directory.
                            File.Copy(file, file.Replace(path, PrinterCountersRoot), true);
                        }
                        catch (Exception ex)
                        {
                            AddToLog("Error at CopyFiles::" + ex.ToString());
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                AddToLog("Error at CopyFiles::" + ex.ToString());
                return false;
            }
        }

        public static void AddToLog(string sMsg)
        {
            try
            {
                // Day-first timestamp with milliseconds, prefixed to every line.
                string s = string.Format("{0:dd/MM/yyyy HH:mm:ss:fff}", DateTime.Now);
                FileStream fs = null;
                StreamWriter sw = null;
                try
                {
                    // Append mode creates a missing file but throws when the Log folder is
                    // missing; the message is then dropped by the catch.
                    fs = new FileStream(TrcFile, FileMode.Append, FileAccess.Write);
                    sw = new StreamWriter(fs);
                    sw.Write(s+ " ");
                    sw.WriteLine(sMsg);
                    sw.Flush();
                    long logLength = fs.Length;
                    if (sw != null) sw.Close();
                    // After the write, a log longer than 10,000,000 bytes is deleted and recreated
                    // empty, so its earlier lines are not kept.
                    if (logLength > 10000000)
                    {
                        if (fs != null) fs.Close();
                        string logLoc = PrinterCountersRoot + @"Log";
                        if (!Directory.Exists(logLoc)) Directory.CreateDirectory(logLoc);
                        logLoc = PrinterCountersRoot + String.Format(@"Log\Updater_{0}.Log", DateTime.Now.Year + DateTime.Now.Month + DateTime.Now.Day);
                        try
                        {
                            File.Delete(TrcFile);
                            CreateLog();
                        }
                        catch
                        { }
                    }

                    else
                    {
                        if (fs != null) fs.Close();
                    }
                }
                catch
                {
                    if (sw != null) sw.Close();
                    if (fs != null) fs.Close();
                }
            }

            catch
            {

            }
        }

        public static void CreateLog()
        {
            FileStream fs = null;
            StreamWriter sw = null;
            try
            {
                // OpenOrCreate leaves an existing log's content intact and creates a missing one
                // empty.
                fs = new FileStream(TrcFile, FileMode.OpenOrCreate, FileAccess.Write);
                sw = new StreamWriter(fs);
                if (sw != null) sw.Close();
                if (fs != null) fs.Close();
            }
            catch
            {
                if (sw != null) sw.Close();
                if (fs != null) fs.Close();
            }
        }

        /// <summary>
        /// Every name is tried even after one fails; the result is false if any of these processes
        /// was still running after its kill.
        /// </summary>
        private static bool KillAllProcRunningonPrinterCounters()
        {
            bool success = true;
            if (!KillProc("PrinterCountersListenerService.exe")) success = false;
            if (!KillProc("PrinterCounterStartService.exe")) success = false;
            if (!KillProc("epsCountersLogger.exe")) success = false;
            if (!KillProc("mkchksum.exe")) success = false;
            if (!KillProc("pcupcftool.exe")) success = false;
            if (!KillProc("PrinterCounters.exe")) success = false;
            if (!KillProc("PrinterCountersListener.exe")) success = false;
            if (!KillProc("Printerservapp.exe")) success = false;
            if (!KillProc("PrintersInfo.exe")) success = false;
            if (!KillProc("pschkini.exe")) success = false;
            if (!KillProc("pstonsav.exe")) success = false;
            if (!KillProc("repltask.exe")) success = false;
            if (!KillProc("SafeDel.exe")) success = false;
            if (!KillProc("ScheduleCreator.exe")) success = false;
            if (!KillProc("UpdateTbl.exe")) success = false;
            if (!KillProc("vpsrunh.exe")) success = false;

            return success;

        }
    }
}
