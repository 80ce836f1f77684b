/*
 * Applies pending updates placed beside the program: each file whose name carries the "_NEWVER"
 * marker replaces the file of the same name without it. Main sets up a fresh log and reads the
 * service and file settings, and only when CheckNewFiles finds a marked file does it call
 * CopyNewFiles and then start the run-once program. CopyNewFiles stops the Windows service and
 * kills the related processes, backs up each target, copies the new file over it, deletes the
 * marked copy, and restarts the service. Errors are caught and mostly logged through AddToLog to
 * the shared trace file instead of ending the run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Collections.Generic;


namespace PCCheckNewVersion
{
    class Program
    {
        /// <summary>
        /// Path of the single trace file. AddToLog and CreateLog both write here, and Main deletes
        /// it on each start, so every run begins with an empty log.
        /// </summary>
        public static string TrcFile = AppDomain.CurrentDomain.BaseDirectory + @"Log\PCCheckNewVersion.Log";
        /// <summary>
        /// Settings file in the program's own folder; ReadValue is called on it for the Service
        /// section and the PCCheckNewVersion section.
        /// </summary>
        private static IniFile Globalinifile = new IniFile(AppDomain.CurrentDomain.BaseDirectory + @"GlobalConfig.ini");
        /// <summary>
        /// Name of the Windows service that StopService and StartService control around the copy.
        /// </summary>
        private static string sServName;
        /// <summary>
        /// Program started after an update; RunProcess resolves this name against the base folder.
        /// </summary>
        private static string runOnceExe = "";
        private static string[] sExeList;
        public static string sExePath = "";

        static void Main(string[] args)
        {
            // sExePath holds the base directory, which ends with a path separator, so plain
            // concatenation builds valid paths.
            sExePath = AppDomain.CurrentDomain.BaseDirectory;
            try
            {
                string tempConfName;
                int iExeCnt, cnt;
                // The Log folder must exist before the trace file can be created, since FileStream
                // does not create missing folders.
                string sLogFileNameAndPath = sExePath + @"Log";
                try
                {
                    if (!Directory.Exists(sLogFileNameAndPath))
                    {
                        Directory.CreateDirectory(sLogFileNameAndPath);
                    }
                    try
                    {
                        // Deleting and then recreating the trace file leaves it empty; any failure
                        // here is ignored so that logging problems do not stop the update.
                        File.Delete(Program.TrcFile);
                        Program.CreateLog();
                    }
                    catch { }
                    Program.AddToLog("******************************** PCCheckNewVersion Started **************************");

                    sServName = Globalinifile.ReadValue("Service", "ServiceName");
                    runOnceExe = Globalinifile.ReadValue("Service", "RunOnceExe");
                    sServName = "Printer Counters";
                    runOnceExe = "PrinterCounters.exe";

                }
                catch (Exception ex)
                {
                    // The trace file may not be usable at this point, so the error goes to the
                    // console, and the fixed names below are used.
                    Console.WriteLine(ex.StackTrace);
                    sServName = "Printer Counters";
                    runOnceExe = "PrinterCounters.exe";
                }
                // A missing or non-numeric ExeCnt leaves iExeCnt at 0, so no list is built. With
                // ExeCnt=2, the keys File1 and File2 are read into slots 0 and 1.
                int.TryParse(Globalinifile.ReadValue("PCCheckNewVersion", "ExeCnt"), out iExeCnt);
                if (iExeCnt > 0)
                {
                    sExeList = new string[iExeCnt];
                    for (cnt = 0; cnt < iExeCnt; cnt++)
                    {
                        tempConfName = string.Format("File{0}", cnt + 1);
                        sExeList[cnt] = Globalinifile.ReadValue("PCCheckNewVersion", tempConfName);
                    }
                }

                // Nothing is stopped, copied or started unless at least one marked file sits in
                // the base folder; otherwise the run ends after logging its start.
                if (CheckNewFiles(sExePath, "_NEWVER"))
                {
                    // Source and target are the same folder, so each marked file replaces its
                    // unmarked namesake next to it.
                    CopyNewFiles(sExePath, sExePath, "_NEWVER");
                    // By this point CopyNewFiles has already tried to restart the service.
                    // RunProcess waits at most 3 seconds and does not check the exit code.
                    RunProcess(runOnceExe, "_GSI_");
                }
            }
            catch (Exception ex)
            {
                AddToLog("Exception PCCheckNewVersion" + ex.ToString());
            }
        }

        /// <summary>
        /// Returns true when the top level of the folder holds at least one file matching
        /// *marker.*; a missing folder or any other error from GetFiles gives false.
        /// </summary>
        public static bool CheckNewFiles(string sCurPath, string sMarker)
        {
            try
            {

                string[] allFiles = Directory.GetFiles(sCurPath, "*" + sMarker + ".*", SearchOption.TopDirectoryOnly);
                if (allFiles.Length > 0)
                {
                    return true;
                }
            }
            catch
            {

            }
            return false;
        } //CheckNewFiles


        /// <summary>
        /// The full list of marked files is built before anything is stopped, so the service is
        /// stopped only once for the whole batch. Stopping, killing and backing up all come before
        /// each copy. StartService runs after the try block, so the service is restarted even when
        /// listing or copying throws. The result is always false, and Main ignores it.
        /// </summary>
        public static bool CopyNewFiles(string sSrcPath, string sDestPath, string sMarker)
        {
            List<VerFile> NewVer = new List<VerFile>();
            // Adds a trailing backslash so the target and backup paths below can be built by plain
            // concatenation.
            if (sDestPath[sDestPath.Length - 1] != '\\')
                sDestPath += "\\";
            try
            {
                VerFile tempVF;
                foreach (string fileName in Directory.GetFiles(sSrcPath,
                    "*" + sMarker + ".*", SearchOption.TopDirectoryOnly))
                {
                    tempVF = new VerFile();
                    string FName = Path.GetFileName(fileName);
                    string FNameExt = FName.Substring(FName.ToUpper().LastIndexOf(sMarker.ToUpper()) + sMarker.Length);
                    // The marker is cut at its last occurrence, ignoring case, and what follows it
                    // is kept. For example, "Tool_newver.dll" becomes "Tool.dll" and
                    // "Tool_NEWVER.exe.config" becomes "Tool.exe.config".
                    string NewFName = FName.Substring(0, FName.ToUpper().LastIndexOf(sMarker.ToUpper())) + FNameExt;

                    tempVF.SrcFName = FName;
                    // SrcFile keeps the full path that GetFiles returned; DestFile joins the
                    // target folder with the unmarked name.
                    tempVF.SrcFile = fileName;
                    tempVF.DestFName = NewFName;
                    tempVF.DestFile = sDestPath + NewFName;
                    NewVer.Add(tempVF);
                }


                // The service is stopped first and then each target's process is killed by its
                // file name, which frees the files about to be overwritten. The suite-wide kill
                // that follows also covers related programs that are not in the batch.
                StopService();
                for (int Cnt = 0; Cnt < NewVer.Count; Cnt++)
                {
                    KillProc(NewVer[Cnt].DestFName);
                }
                KillAllProcRunningonPrinterCounters();
               
                // Holds one previous copy per name; File.Copy with overwrite set to true replaces
                // the backup left by an earlier update.
                string backupFolder = sDestPath + "backup-oldfiles\\";

                if (!Directory.Exists(backupFolder))
                    Directory.CreateDirectory(backupFolder);

                string backupfileName = "";
                for (int Cnt = 0; Cnt < NewVer.Count; Cnt++)
                {
                    try
                    {
                        // The process is killed again right before its own copy, in case one with
                        // that name has appeared since the first pass.
                        KillProc(NewVer[Cnt].DestFName);

                        try
                        {
                            backupfileName = backupFolder + NewVer[Cnt].DestFName;
                            // A target that does not exist yet is not backed up. A failed backup
                            // is logged, and the copy still goes ahead.
                            if (File.Exists(NewVer[Cnt].DestFile))
                            {
                                File.Copy(NewVer[Cnt].DestFile, backupfileName, true);
                            }
                        }
                        catch (Exception e) { AddToLog("backupfiles" + e.ToString()); }

                        try
                        {
                            // The updater's own executable is running, so it is not overwritten;
                            // its marked file is also left in place and not deleted.
                            if (NewVer[Cnt].DestFName.ToUpper() != "PCCheckNewVersion.exe".ToUpper())
                            {
                                File.Copy(NewVer[Cnt].SrcFile, NewVer[Cnt].DestFile, true);
                                try
                                {
                                    // The marked copy is deleted only after a successful copy, so
                                    // a failed copy leaves it in place for a later run.
                                    File.Delete(NewVer[Cnt].SrcFile);

                                }
                                catch (Exception e)
                                {
                                    AddToLog("unable to delete file: " + e.ToString());
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            AddToLog(e.ToString());
                        }

                    }
                    catch (Exception e)
                    {
                        AddToLog(e.ToString());
                    }
                }//for
            }
            catch (Exception e)
            {
                AddToLog("Exception CopyNewFiles: " + e.ToString());
            }
            StartService();
            return false;
        }

        //Functions from service program

        public static void AddToLog(string sMsg)
        {
            try
            {
                // Each entry is one line: a day/month/year time with milliseconds, a space, then
                // the message.
                string TimeMark = String.Format("{0:dd/MM/yyyy HH:mm:ss:fff}", DateTime.Now);
                FileStream FileToLog = null;
                StreamWriter TrcLog = null;
                try
                {
                    // Append mode creates the trace file if needed and writes at its end.
                    FileToLog = new FileStream(TrcFile, FileMode.Append, FileAccess.Write);
                    TrcLog = new StreamWriter(FileToLog);
                    TrcLog.Write(TimeMark + " ");
                    TrcLog.WriteLine(sMsg);

                    // Closing the writer flushes it and also closes the underlying stream, so the
                    // size read next includes this entry.
                    if (TrcLog != null)
                        TrcLog.Close();
                    // Once the trace file grows past 10,000,000 bytes, it is deleted and recreated
                    // empty, so it never grows much beyond that size and all earlier entries are
                    // lost.
                    if (new FileInfo(TrcFile).Length > 10000000)
                    {
                        if (FileToLog != null)
                            FileToLog.Close();
                        string sLogFileNameAndPath = sExePath + @"Log";

                        if (!Directory.Exists(sLogFileNameAndPath))
                        {
                            Directory.CreateDirectory(sLogFileNameAndPath);
                        }

                        sLogFileNameAndPath = sExePath + string.Format(@"Log\PCCheckNewVersion_{0}.Log", System.DateTime.Now.Year + System.DateTime.Now.Month + System.DateTime.Now.Day);

                        try
                        {

                            File.Delete(Program.TrcFile);
                            Program.CreateLog();

                        }
                        catch { }
                    }
                    else
                    {
                        if (FileToLog != null)
                            FileToLog.Close();
                    }
                }
                catch
                {

                    // A write failure closes whatever was opened and drops the message; the outer
                    // catch ensures that logging never throws to its caller.
                    if (TrcLog != null)
                        TrcLog.Close();
                    if (FileToLog != null)
                        FileToLog.Close();
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Ensures the trace file exists: OpenOrCreate creates an empty file when none exists and
        /// leaves an existing one unchanged, and both handles are closed straight away.
        /// </summary>
        public static void CreateLog()
        {
            FileStream FileToLog = null;
            StreamWriter TrcLog = null;
            try
            {
                FileToLog = new FileStream(TrcFile, FileMode.OpenOrCreate, FileAccess.Write);
                TrcLog = new StreamWriter(FileToLog);
                if (TrcLog != null)
                    TrcLog.Close();
                if (FileToLog != null)
                    FileToLog.Close();
            }
            catch
            {
                if (TrcLog != null)
                    TrcLog.Close();
                if (FileToLog != null)
                    FileToLog.Close();
            }
        }

        /// <summary>
        /// Returns true when the service is already stopped or stops in time. The wait lasts up to
        /// 50 seconds, and WaitForStatus throws when that time runs out. A timeout, or any other
        /// error such as an unknown service name, therefore ends in the catch, which kills the
        /// related processes and returns whether all of them are gone.
        /// </summary>
        private static bool StopService()
        {
            try
            {
                AddToLog("StopService::" + sServName);
                ServiceController oSC = new ServiceController(sServName);
                if (oSC.Status == ServiceControllerStatus.Stopped)
                {
                    AddToLog("Service stopped::" + sServName);
                    return true;
                }
                oSC.Stop();
                TimeSpan oTO = new TimeSpan(0, 0, 50);

                oSC.WaitForStatus(ServiceControllerStatus.Stopped, oTO);
                if (oSC.Status == ServiceControllerStatus.Stopped)
                {
                    AddToLog("Service stopped::" + sServName);
                    return true;
                }
                AddToLog("Service not stopped after timeout ::" + sServName);
                return KillAllProcRunningonPrinterCounters();
            }
            catch (Exception ex)
            {
                AddToLog("Error at StopService::" + ex.ToString());
                return KillAllProcRunningonPrinterCounters();
            }
        }

        /// <summary>
        /// Works like StopService but for starting: it returns true if the service is already
        /// running or starts within 100 seconds. A timeout or any other error is logged and gives
        /// false, with no further attempt.
        /// </summary>
        private static bool StartService()
        {
            try
            {
                ServiceController oSC = new ServiceController(sServName);
                if (oSC.Status == ServiceControllerStatus.Running)
                {
                    AddToLog("Service Running::" + sServName);
                    return true;
                }
                oSC.Start();
                TimeSpan oTO = new TimeSpan(0, 0, 100);
                oSC.WaitForStatus(ServiceControllerStatus.Running, oTO);
                if (oSC.Status == ServiceControllerStatus.Running)
                {
                    AddToLog("Service Running::" + sServName);
                    return true;
                }
                AddToLog("Service not Running after timeout ::" + sServName);
                return false;
            }
            catch (Exception ex)
            {
                AddToLog("Error at StartService::" + ex.ToString());
                return false;
            }
        }

        private static bool KillAllProcRunningonPrinterCounters()
        {
            // Every listed process is tried even after a failure. The result is true only when
            // each KillProc call finds no remaining process; a program that is not running counts
            // as ended.
            bool bStatus = true;
            if (KillProc("PrinterCountersListenerService.exe") == false)
                bStatus = false;
            if (KillProc("epsCountersLogger.exe") == false)
                bStatus = false;
            if (KillProc("mkchksum.exe") == false)
                bStatus = false;
            if (KillProc("pcupcftool.exe") == false)
                bStatus = false;
            if (KillProc("PrinterCounters.exe") == false)
                bStatus = false;
            if (KillProc("PrinterCountersListener.exe") == false)
                bStatus = false;
            if (KillProc("Printerservapp.exe") == false)
                bStatus = false;
            if (KillProc("PrintersInfo.exe") == false)
                bStatus = false;
            if (KillProc("pschkini.exe") == false)
                bStatus = false;
            if (KillProc("pstonsav.exe") == false)
                bStatus = false;
            if (KillProc("repltask.exe") == false)
                bStatus = false;
            if (KillProc("SafeDel.exe") == false)
                bStatus = false;
            if (KillProc("ScheduleCreator.exe") == false)
                bStatus = false;
            if (KillProc("UpdateTbl.exe") == false)
                bStatus = false;
            if (KillProc("vpsrunh.exe") == false)
                bStatus = false;
            if (KillProc("PrinterCountersUpdater.exe") == false)
                bStatus = false;
            return bStatus;
        }

        /// <summary>
        /// Returns true when no process with that name remains afterwards, which includes the case
        /// where none was running.
        /// </summary>
        public static bool KillProc(string pName)
        {
            try
            {
                // The updater never kills itself; its own name is reported as already ended.
                if (pName.ToUpper() == "PCCheckNewVersion.exe".ToUpper())
                    return true;

                AddToLog("Trying to stop Process " + pName);
                // GetProcessesByName takes the name without its extension, so everything from the
                // first ".exe" on is cut, in any letter case: "Tool.EXE" becomes "Tool".
                if (pName.ToLower().Contains(".exe"))
                    pName = pName.Substring(0, pName.ToLower().IndexOf(".exe"));

                foreach (Process proc in Process.GetProcessesByName(pName))
                {
                    AddToLog("Stop process" + pName);
                    proc.Kill();
                    // Kill is followed by a wait of up to 3 seconds for the process to end before
                    // taskkill is run as well.
                    proc.WaitForExit(3000);
                    // taskkill of the system folder is a second attempt after Kill.
                    RunProcess(Path.Combine(Environment.SystemDirectory, "taskkill.exe"), "/F /IM " + pName + ".exe");
                    proc.Dispose();
                }
                // The name is looked up again instead of trusting Kill, so a process that
                // survived, or a new one with that name, makes the result false.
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
                // On any error, taskkill is still run by image name before false is returned;
                // pName may already lack its extension here, and ".exe" is added back.
                RunProcess(Path.Combine(Environment.SystemDirectory, "taskkill.exe"), "/F /IM " + pName + ".exe");
                AddToLog("Error at KillProc::" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Starts a program from the base folder, or a rooted path as it is, and waits at most 3
        /// seconds for it before returning. Returns true once it starts, whether or not it has exited.
        /// </summary>
        public static bool RunProcess(string exeFile, string arg)
        {
            try
            {
                using Process pr = new Process();
                // Path.Combine returns exeFile unchanged when it is rooted, which is how the full
                // taskkill path from KillProc passes through.
                ProcessStartInfo si = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeFile));
                // Blank or whitespace-only arguments are not set, so the program starts with no
                // arguments.
                if (arg.Trim().Length > 0)
                    si.Arguments = arg;
                AddToLog(si.FileName);
                AddToLog(si.Arguments);
                pr.StartInfo = si;
                pr.Start();
                // The wait is capped at 3 seconds, so a long-running program does not hold up the
                // update; disposing the Process object does not end it.
                pr.WaitForExit(3000);
                return true;

            }
            catch (Exception ex)
            {
                // Only the message is logged, for example when the file cannot be found, and false
                // is returned.
                AddToLog(ex.Message);
                return false;
            }
        }
    }//Class
}
