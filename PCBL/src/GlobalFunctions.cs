/*
 * Stops and starts Windows processes and a service, writing each step to a timestamped text log.
 * KillProc strips an .exe suffix, kills every process with that name, runs taskkill through
 * RunProcess as well, and then checks whether any remain. RunProcess launches a program and waits
 * briefly. StopService and StartService drive the "Printer Counters" service with a time limit.
 * The methods log through AddToLog, which appends to the file named by TrcFile and never lets a
 * logging error reach the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
namespace PCBL
{
    public class GlobalFunctions
    {
        /// <summary>
        /// The log sits in the application's base directory; since this is a public static field,
        /// reassigning it redirects every later AddToLog call.
        /// </summary>
        public static string TrcFile = AppDomain.CurrentDomain.BaseDirectory + "PCBL.Log";

        /// <summary>
        /// Returns true only if a fresh lookup after the loop finds no process with the name; any
        /// exception is logged and returns false after one more taskkill attempt.
        /// </summary>
        public static bool KillProc(string pName)
        {
            try
            {
                AddToLog("Trying to stop Process " + pName);
                // Lookup by name takes the name without its extension, so ".exe" is found
                // case-insensitively and cut off with everything after it: "App.EXE" lowercases to
                // "app.exe", IndexOf gives 3, and Substring(0, 3) yields "App".
                if (pName.ToLower().Contains(".exe"))
                {
                    pName = pName.Substring(0, pName.ToLower().IndexOf(".exe"));
                }

                Process[] prlist = Process.GetProcessesByName(pName);
                foreach (Process p in prlist)
                {
                    AddToLog("Stop process" + pName);
                    // Each match is killed and given up to 3 seconds to exit, then taskkill /F /IM
                    // runs against the whole image name, which targets every instance with that
                    // name and not just this one.
                    p.Kill();
                    p.WaitForExit(3000);
                    RunProcess(Path.Combine(Environment.SystemDirectory, "taskkill.exe"), "/F /IM " + pName + ".exe");
                    p.Dispose();
                }
                // The result comes from a new lookup, not from the loop, so a process that
                // survived or started again meanwhile gives false.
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
            catch (Exception e)
            {
                RunProcess(Path.Combine(Environment.SystemDirectory, "taskkill.exe"), "/F /IM " + pName + ".exe");
                AddToLog("Error at KillProc::" + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// A relative program path is taken relative to this assembly's folder, a rooted one as it
        /// is. Waits at most 3 seconds and returns true even if the process is still running.
        /// Returns false only if the start fails.
        /// </summary>
        public static bool RunProcess(string exe, string arg)
        {
            try
            {
                //--------------------------------------------------------------
                // Run process
                //--------------------------------------------------------------
                using Process proc = new Process();
                ProcessStartInfo si = new ProcessStartInfo();
                si.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe);

                // A blank arg leaves Arguments unset; a null arg throws here, and the catch then
                // returns false.
                if (arg.Trim().Length > 0)
                {
                    si.Arguments = arg;
                }

                AddToLog(si.FileName);
                AddToLog(si.Arguments);
                proc.StartInfo = si;

                proc.Start();
                proc.WaitForExit(3000);


                return true;
            }
            catch (Exception e)
            {
                AddToLog(e.Message);
                return false;
            }
        }

        public static void AddToLog(string sMsg)
        {
            try
            {
                // The timestamp is day/month/year followed by hours, minutes, seconds and
                // milliseconds, each separated by a colon.
                string sDate = String.Format("{0:dd/MM/yyyy HH:mm:ss:fff}", DateTime.Now);

                FileStream fs = null;
                StreamWriter sw = null;
                // The inner catch closes whatever was opened, and the outer catch swallows
                // anything else, so a missing folder or a locked file only drops the message.
                try
                {
                    // FileMode.Append creates the file if it is missing and writes at its end;
                    // each message opens and closes the file again.
                    fs = new FileStream(TrcFile, FileMode.Append, FileAccess.Write);
                    sw = new StreamWriter(fs);

                    sw.Write(sDate + " ");
                    sw.WriteLine(sMsg);
                    if (sw != null) sw.Close();
                    if (fs != null) fs.Close();
                }
                catch
                {
                    if (sw != null) sw.Close();
                    if (fs != null) fs.Close();
                }
            }
            catch { }

        }

        /// <summary>
        /// Calls KillProc for a fixed list of image names in order; each result is logged but
        /// discarded, so one failure does not stop the rest.
        /// </summary>
        private static void KillAllProcRunningonPrinterCounters()
        {
            KillProc("epsCountersLogger.exe");
            KillProc("mkchksum.exe");
            KillProc("pcupcftool.exe");
            KillProc("PrinterCounters.exe");
            KillProc("PrinterCountersListener.exe");
            KillProc("PrinterCountersUpdater.exe");
            KillProc("Printerservapp.exe");
            KillProc("PrintersInfo.exe");
            KillProc("pschkini.exe");
            KillProc("pstonsav.exe");
            KillProc("repltask.exe");
            KillProc("SafeDel.exe");
            KillProc("ScheduleCreator.exe");
            KillProc("UpdateTbl.exe");
            KillProc("vpsrunh.exe");
        }

        private static bool StopService()
        {
            try
            {
                AddToLog("StopService::PrinterCounters");
                ServiceController pcService = new ServiceController("Printer Counters");

                // A service that is already stopped counts as success, and Stop is not called.
                if (pcService.Status == ServiceControllerStatus.Stopped)
                {
                    AddToLog("Service stopped::PrinterCounters");
                    return true;
                }
                pcService.Stop();
                TimeSpan ts = new TimeSpan(0, 0, 50);
                // WaitForStatus polls for up to 50 seconds and throws
                // System.ServiceProcess.TimeoutException if the status is not reached; the catch
                // logs that and returns false.
                pcService.WaitForStatus(ServiceControllerStatus.Stopped, ts);
                if (pcService.Status == ServiceControllerStatus.Stopped)
                {
                    AddToLog("Service stopped::PrinterCounters");
                    return true;
                }
                else
                {
                    AddToLog("Service not stooped after timeout ::PrinterCounters");
                    return false;
                }
            }
            catch (Exception ec)
            {
                AddToLog("Error at StopService::" + ec.ToString());
                return false;
            }
        }

        private static bool StartService()
        {
            try
            {
                ServiceController pcService = new ServiceController("Printer Counters");
                if (pcService.Status == ServiceControllerStatus.Running)
                {
                    AddToLog("Service Running::PrinterCounters");
                    return true;
                }
                pcService.Start();
                TimeSpan ts = new TimeSpan(0, 0, 100);
                // Same pattern as StopService with a 100-second limit; a timeout throws and ends
                // in the catch, which returns false.
                pcService.WaitForStatus(ServiceControllerStatus.Running, ts);

                if (pcService.Status == ServiceControllerStatus.Running)
                {
                    AddToLog("Service Running::PrinterCounters");
                    return true;
                }
                else
                {
                    AddToLog("Service not Running after timeout ::PrinterCounters");
                    return false;
                }
            }
            catch (Exception ec)
            {
                AddToLog("Error at StartService::" + ec.ToString());
                return false;
            }
        }

    }
}
