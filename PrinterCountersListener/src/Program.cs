/*
 * Runs as a background listener that, in online mode, prepares the machine and then waits until
 * EpsConfig.ini yields a site name and key. Preparation covers the hosts list, the log file, a
 * rate-limited version check and a settings repair. It then subscribes to two Firebase paths for
 * that site and blocks in a loop until it decides to exit. Nearly all real work is done by
 * launching PrinterCounters.exe or PrintersInfo.exe with a command word and arguments. The static
 * state field is shared between the main loop and a background thread that polls a web function,
 * and every step reports through AddToLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Data.OleDb;
using Newtonsoft.Json;
using System.Management;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices; // DLLImport
using Firebase;
using Firebase.Query;
using Firebase.Streaming;

namespace PrinterCountersListener
{
    class Program
    {
        /// <summary>
        /// Read by HttpsListening's loop on the main thread and written by ServerAliveThread on a
        /// second thread; the loop checks it every 6 s, so setting RestartListener ends the process
        /// within about 6 s.
        /// </summary>
        public static Program.State state = Program.State.Ready;
        /// <summary>
        /// Opened from the executable's directory at type initialization, so it does not depend on
        /// the working directory; holds the [Settings], [Login] and [ProxyINF] values read below.
        /// </summary>
        public static IniFile Cfginifile = new IniFile(System.AppDomain.CurrentDomain.BaseDirectory + "EpsConfig.ini");
        /// <summary>
        /// UpdatePrinters writes a single-entry [RefreshPrinters] list here before launching the
        /// refresh.
        /// </summary>
        public static IniFile printers = new IniFile(System.AppDomain.CurrentDomain.BaseDirectory + "Printers.ini");
        /// <summary>
        /// Native logger entry point; AddToLog wraps every call in a catch, so a missing or failing
        /// DLL only loses this channel while the text log still gets the line.
        /// </summary>
        const string dllName = "epslogsh.dll";
        [DllImport(dllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PutMessage(StringBuilder szMessage,
                                            eSeverity eSeverity);
        /// <summary>
        /// Main deletes and recreates this file on each online start, and AddToLog deletes and
        /// recreates it once it grows past 10,000,000 bytes.
        /// </summary>
        public static string TrcFile = System.AppDomain.CurrentDomain.BaseDirectory + "Log\\PrinterCountersListener.log";
        /// <summary>
        /// Main fills this before anything reads it; CheckRunFunction and EditHostFile build the
        /// Functions.ini and Hosts.ini paths from it, so calling them earlier would resolve those
        /// names against the working directory.
        /// </summary>
        public static string sExePath = "";
        /// <summary>
        /// Ready is the only state in which ServerAliveThread calls the server; any other value
        /// still present two minutes later is turned into RestartListener, which HttpsListening
        /// answers by exiting.
        /// </summary>
        public enum State
        {
            Ready = 0,
            WriteToServer = 1,
            ReadFromServer = 2,
            RestartListener = 3
        }
        /// <summary>
        /// Power-of-two severities handed to the native PutMessage call; AddToLog passes mySev with
        /// every message.
        /// </summary>
        public enum eSeverity
        {
            ELS_FUNC = 1,
            ELS_DEBUG = 2,
            ELS_INFO = 4,
            ELS_WARN = 8,
            ELS_ERROR = 16,
            ELS_SEVERE = 32

        }
        /// <summary>
        /// Severity attached to every AddToLog message; its default value 0 is not one of the named
        /// flags.
        /// </summary>
        public static eSeverity mySev;

        /// <summary>
        /// An ApplicationMode of 0, blank or missing selects online mode; any other value keeps the
        /// process alive doing nothing. Online mode ends in HttpsListening, which loops forever, so
        /// the process ends through Environment.Exit.
        /// </summary>
        static void Main(string[] args)
        {
            // Accepts a server certificate only when the platform reported no policy errors; this
            // applies to the HttpWebRequest calls made later in this process.
            ServicePointManager.ServerCertificateValidationCallback =
            new RemoteCertificateValidationCallback(
                delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                {
                    return sslPolicyErrors == SslPolicyErrors.None;
                });
            // Enables TLS 1.0, 1.1 and 1.2 for outgoing requests made by this process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls
                    | SecurityProtocolType.Tls11
                    | SecurityProtocolType.Tls12;

            sExePath = System.AppDomain.CurrentDomain.BaseDirectory;
            string sLogDir = sExePath + "Log";
            // A null or blank ApplicationMode counts as 0, so a config without this key starts in
            // online mode.
            string sRun = Program.Cfginifile.ReadValue("Settings", "ApplicationMode");
            if (sRun == null) sRun = "0";
            else if (sRun.Trim() == "") sRun = "0";
            if (sRun == "0")
            {
                AddToLog("PrinterCountersListener Started winth online mode");
                // Runs before the Log directory is created and before the log file is reset. Its
                // lines reach the file only if Log already exists, and the File.Delete below then
                // removes them; the native logger still receives them.
                EditHostFile();
                try
                {
                    if (!Directory.Exists(sLogDir))
                        Directory.CreateDirectory(sLogDir);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.StackTrace);
                }
                //Delete a new log if already exist
                try
                {
                    // Each online start begins with an empty log. Failures here are ignored, and
                    // AddToLog creates the file on its first append because FileMode.Append opens
                    // or creates.
                    File.Delete(TrcFile); //remove file
                    CreateLog();
                }
                catch { }
                AddToLog("PrinterCountersListener Started.....");
                // Ends any running PrinterCounters.exe before this process launches its own
                // instances of it.
                KillProc("PrinterCounters.exe", true);
                state = Program.State.Ready;

                // The version check is throttled through Functions.ini; CheckRunFunction decides
                // how often it may run.
                if (CheckRunFunction("PCCheckNewVersion"))
                {
                    PCCheckNewVersion();
                }
                FixSettings();

                // Waits until [Login] SiteName is non-empty, re-reading every 10 s and relaunching
                // the key fetch on every tenth pass. That gives about 100 s between GetSitekey
                // calls while nothing is configured, and startup stays here as long as no name
                // appears.
                int SiteCounter = 0;
                string sSiteName = getSiteName();
                if (sSiteName.Length == 0)
                {
                    GetSitekey();
                    sSiteName = getSiteName();
                }
                do
                {
                    sSiteName = getSiteName();
                    if (sSiteName.Length == 0)
                        System.Threading.Thread.Sleep(10000);
                    SiteCounter++;
                    if (SiteCounter >= 10)
                    {
                        GetSitekey();
                        SiteCounter = 0;
                    }
                }
                while (sSiteName.Length == 0);

                // If the key is still empty after one fetch, the empty key is passed on;
                // ReadSignal still launches, and SiteListening later subscribes to nothing.
                string sSiteKey = GetSKey(sSiteName);
                if (sSiteKey == "")
                {
                    GetSitekey();
                    sSiteKey = GetSKey(sSiteName);
                }
                // Launches PrinterCounters with _READ_SIGNAL_ ReadSignal <key>; a false result
                // only means the process could not be started.
                if (!ReadSignal("ReadSignal", sSiteKey))
                    AddToLog("Failed to set ReadSignal.");

                //Set in firebase
                Program.HttpsListening(sSiteName);
            }
            else
            {
                AddToLog("PrinterCountersListener Started winth offline mode");
                // Offline mode keeps the process alive without doing any work, waking once a
                // minute.
                while (true)
                {
                    System.Threading.Thread.Sleep(60000);
                }
            }
        }

        /// <summary>
        /// Rate limiter kept in Functions.ini under a section named sFunctionName, with keys
        /// DateTime, Calls, MaxCalls and Interval. A stored zero or unparsable number is replaced
        /// by the defaults MaxCalls 10 and Interval 1 minute, so a limit of 0 cannot be configured.
        /// </summary>
        public static bool CheckRunFunction(string sFunctionName)
        {
            // Functions.ini is opened on each call, so the stored timestamp and counters persist
            // across restarts of the listener.
            IniFile FunctionINF = new IniFile(sExePath + "Functions.ini");

            DateTime dtCurTime = DateTime.Now;
            DateTime dtPreviousRun = DateTime.Now;
            string sPreviousRun = FunctionINF.ReadValue(sFunctionName, "DateTime");
            int nCalls = 0;
            int.TryParse(FunctionINF.ReadValue(sFunctionName, "Calls"), out nCalls);
            int nMaxCalls = 0;
            int.TryParse(FunctionINF.ReadValue(sFunctionName, "MaxCalls"), out nMaxCalls);
            int nMinutesInterval = 0;
            int.TryParse(FunctionINF.ReadValue(sFunctionName, "Interval"), out nMinutesInterval);
            // A missing timestamp starts a new window at now; the time difference below is then 0,
            // so the first call lands in the counting branch rather than the reset branch. An
            // unparsable stored timestamp leaves dtPreviousRun at DateTime.MinValue, so the
            // interval test passes and the window is reset.
            if (sPreviousRun.Trim().Length == 0)
            {
                dtPreviousRun = dtCurTime;
                FunctionINF.WriteValue(sFunctionName, "DateTime", dtCurTime.ToString());
            }
            else
                DateTime.TryParse(sPreviousRun, out dtPreviousRun);
            // Writes 0 only when the stored count is missing, unparsable or already 0; the
            // in-memory count stays 0 either way.
            if (nCalls == 0)
                FunctionINF.WriteValue(sFunctionName, "Calls", "0");
            if (nMaxCalls == 0)
            {
                nMaxCalls = 10;
                FunctionINF.WriteValue(sFunctionName, "MaxCalls", "10");
            }
            if (nMinutesInterval == 0)
            {
                nMinutesInterval = 1;
                FunctionINF.WriteValue(sFunctionName, "Interval", "1");
            }

            //Over nMinutesInterval minutes nMaxCalls can run again
            if ((dtCurTime - dtPreviousRun).TotalMinutes > nMinutesInterval)
            {
                // The window start moves only here, so the window is fixed from its start rather
                // than sliding, and exactly Interval minutes still counts as inside it. With
                // Interval 1 and MaxCalls 10, a call 30 s after the stored time with Calls 3
                // stores Calls 4 and returns true. A call 90 s after resets Calls to 0 and returns
                // true. The reset run is not counted, so a window that begins with a reset allows
                // MaxCalls+1 runs.
                FunctionINF.WriteValue(sFunctionName, "DateTime", dtCurTime.ToString());
                FunctionINF.WriteValue(sFunctionName, "Calls", "0");
                return true;
            }
            //not over nMinutesInterval minutes and counter >= nMaxCalls can not run again
            else if (nCalls >= nMaxCalls)
                return false;
            //not over nMinutesInterval minutes but counter < nMaxCalls can run again
            else
            {
                nCalls = nCalls + 1;
                FunctionINF.WriteValue(sFunctionName, "Calls", nCalls.ToString());
                return true;
            }
        }

        /// <summary>
        /// Fetches the host list from the service at the HostsURL setting, or the built-in address,
        /// and records it in Hosts.ini. It then launches PrinterCounters _EDIT_HOSTS_ without
        /// waiting. Any failure, including the service call, is logged and swallowed.
        /// </summary>
        public static void EditHostFile()
        {
            AddToLog("EditHostFile:....");
            try
            {
                try
                {
                    HostsClient = new SRVHosts.Hosts();
                    HostsClient.Url = Address("HostsURL", "http://203.0.113.10/PrinterCountersWS/hosts.asmx");
                    SRVHosts.Host[] hostsList = HostsClient.GetHosts();
                    IniFile hostsInifile = new IniFile(sExePath + "Hosts.ini");
                    hostsInifile.WriteValue("Hosts", "nNumOfHosts", "" + hostsList.Length);
                    int i;
                    // Keys are numbered from 1: with 2 hosts the file gets Host1, IPAddress1,
                    // Host2, IPAddress2 and nNumOfHosts=2. Higher-numbered keys from an earlier,
                    // longer list stay in the file beyond that count.
                    for (i = 0; i < hostsList.Length; i++)
                    {
                        hostsInifile.WriteValue("Hosts", "Host" + (i + 1).ToString(), hostsList[i].HostName);
                        hostsInifile.WriteValue("Hosts", "IPAddress" + (i + 1).ToString(), hostsList[i].HostIPaddress);
                    }
                    // An empty list still rewrites nNumOfHosts to 0 but launches nothing.
                    if (hostsList.Length > 0)
                    {
                        Process startPr = new Process();
                        ProcessStartInfo startInfo = new ProcessStartInfo();
                        startInfo.FileName = System.AppDomain.CurrentDomain.BaseDirectory + "PrinterCounters.exe";

                        startInfo.Arguments = "_EDIT_HOSTS_";
                        startPr.StartInfo = startInfo;
                        startPr.Start();
                    }
                }
                catch { throw; }
            }
            catch (Exception ex)
            { 
                AddToLog("Failed EditHostFile!::" + ex.ToString());
            }
        }

        /// <summary>
        /// Starts PrinterCounters _SETSITEINPROGRESS_ with the key in quotes and returns at once
        /// without waiting for it.
        /// </summary>
        public static void SetSiteInProgress(string _SiteKey)
        {
            AddToLog("SetSiteInProgress:" + _SiteKey);
            try
            {
                Process startPr = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = System.AppDomain.CurrentDomain.BaseDirectory + "PrinterCounters.exe";
                startInfo.Arguments = "_SETSITEINPROGRESS_ \"" + _SiteKey + "\"";
                AddToLog(startInfo.FileName);
                AddToLog(startInfo.Arguments);
                startPr.StartInfo = startInfo;
                startPr.Start();
            }
            catch (Exception ex)
            {
                AddToLog("Failed TOSetSiteInProgress!::" + ex.ToString());
            }
        }
        /// <summary>
        /// Same launch pattern with the MAC address in quotes, but blocks up to 60 s for the child;
        /// on timeout it returns with the child still running.
        /// </summary>
        public static void SetPrinterInProgress(string _MacAddr)
        {
            AddToLog("SetPrinterInProgress:" + _MacAddr);
            try
            {
                Process startPr = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = System.AppDomain.CurrentDomain.BaseDirectory + "PrinterCounters.exe";
                startInfo.Arguments = "_SETPRINTERINPROGRESS_ \"" + _MacAddr + "\"";
                AddToLog(startInfo.FileName);
                AddToLog(startInfo.Arguments);
                startPr.StartInfo = startInfo;
                startPr.Start();
                startPr.WaitForExit(60 /*seconds*/ * 1000);
            }
            catch (Exception ex)
            {
                AddToLog("Failed ToSetPrinterInProgress!::" + ex.ToString());
            }
        }
        /// <summary>
        /// _Command goes first, unquoted, followed by the quoted MAC and site key; for example CMD,
        /// 00-11 and K give the argument string CMD "00-11" "K". Blocks up to 60 s for the child.
        /// </summary>
        public static void DeleteRestorePrinters(string _Command, string _MacAddr, string sSiteKey)
        {
            AddToLog("DeleteRestorePrinters:" + _MacAddr);
            try
            {
                Process startPr = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = System.AppDomain.CurrentDomain.BaseDirectory + "PrinterCounters.exe";
                startInfo.Arguments = _Command + " \"" + _MacAddr + "\" \"" + sSiteKey + "\"";
                AddToLog(startInfo.FileName);
                AddToLog(startInfo.Arguments);
                startPr.StartInfo = startInfo;
                startPr.Start();
                startPr.WaitForExit(60/*seconds*/ * 1000);
            }
            catch (Exception ex)
            {
                AddToLog("Failed DeleteRestorePrinters!::" + ex.ToString());
            }
        }

        /// <summary>
        /// Arguments are joined with single spaces and no quoting, so an _arg_ containing spaces
        /// reaches the child as several arguments. True means only that the process started, not
        /// that the update finished.
        /// </summary>
        public static bool UpdateSettings(string _arg_, string _siteKey_)
        {
            try
            {
                Process startPr = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = System.AppDomain.CurrentDomain.BaseDirectory + "PrinterCounters.exe";

                startInfo.Arguments = "_UPDATE_PROP_ " + _arg_ + " " + _siteKey_;
                AddToLog(startInfo.FileName);
                AddToLog(startInfo.Arguments);
                startPr.StartInfo = startInfo;
                startPr.Start();
                return true;

            }
            catch (Exception ex)
            {
                AddToLog("Failed To Run Proc To UpdateSettings!::" + ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// Same pattern as UpdateSettings with _READ_SIGNAL_; Main calls it once at startup with
        /// ReadSignal as the argument.
        /// </summary>
        public static bool ReadSignal(string _arg_, string _siteKey_)
        {
            try
            {
                Process startPr = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = System.AppDomain.CurrentDomain.BaseDirectory + "PrinterCounters.exe";

                startInfo.Arguments = "_READ_SIGNAL_ " + _arg_ + " " + _siteKey_;
                AddToLog(startInfo.FileName);
                AddToLog(startInfo.Arguments);
                startPr.StartInfo = startInfo;
                startPr.Start();
                return true;

            }
            catch (Exception ex)
            {
                AddToLog("Failed To Run Proc To ReadSignal!::" + ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// Path.Combine returns exe unchanged when it is already rooted, which is how KillProc
        /// passes the full taskkill path; a relative name resolves against the executable's
        /// directory. A blank arg leaves Arguments empty, and errors are logged by message only and
        /// return false.
        /// </summary>
        private static bool RunCommand(string exe, string arg)
        {

            try
            {
                Process startPr = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, exe);

                if (arg.Trim().Length > 0)
                {
                    startInfo.Arguments = arg;
                }
                AddToLog(startInfo.FileName);
                AddToLog(startInfo.Arguments);
                startPr.StartInfo = startInfo;
                startPr.Start();
                return true;
            }
            catch (Exception ex)
            {
                AddToLog(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Strips the extension because GetProcessesByName expects the bare name. Each match is
        /// killed and taskkill /F /IM then targets every process with that image name, and the
        /// result is whether none remain afterwards. Any exception, including a failed Kill or a
        /// null command line, is logged and returns false.
        /// </summary>
        private static bool KillProc(string pName, bool bCheckArgument)
        {
            try
            {
                AddToLog("Trying to stop Process " + pName);
                if (pName.ToLower().Contains(".exe"))
                {
                    pName = pName.Substring(0, pName.IndexOf(".exe"));
                }

                foreach (Process p in Process.GetProcessesByName(pName))
                {
                    if (bCheckArgument)
                    {
                        string commandLine = GetCommandLine(p);
                        Program.AddToLog(commandLine);
                        // Takes the text after the last space; a command line with no space yields
                        // the whole line. When non-empty, the process is killed and the method
                        // returns after this first match, leaving the outcome to the taskkill
                        // sweep.
                        string arg = commandLine.Substring(commandLine.LastIndexOf(' ') + 1);
                        if (arg.Length > 0)
                        {
                            p.Kill();
                            Program.RunCommand(Path.Combine(Environment.SystemDirectory, "taskkill.exe"), "/F /IM " + pName + ".exe");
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
                    }
                    // Reached when the argument check is off or the last token is empty, as with a
                    // command line ending in a space.
                    Program.AddToLog(pName);
                    p.Kill();

                    Program.RunCommand(Path.Combine(Environment.SystemDirectory, "taskkill.exe"), "/F /IM " + pName + ".exe");
                }
                // Also returns true when no process of that name was running at all.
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
                AddToLog("Error at KillProc::" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Asks WMI for the process's command line; returns null when the process has already
        /// exited or the property has no value. SingleOrDefault fits because a ProcessId matches at
        /// most one row.
        /// </summary>
        public static string GetCommandLine(Process process)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id))
            using (ManagementObjectCollection objects = searcher.Get())
            {
                return objects.Cast<ManagementBaseObject>().SingleOrDefault()?["CommandLine"]?.ToString();
            }
        }

        /// <summary>
        /// Ends running PrinterCounters instances first, whether or not that succeeds, then starts
        /// one with _UPDATE_VERSION_ &lt;VersionKey&gt; &lt;siteKey&gt; and returns without
        /// waiting.
        /// </summary>
        public static bool Update2NewVersion(string siteKey, string VersionKey)
        {
            try
            {
                Program.KillProc("PrinterCounters", true);
                Process startPr = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = System.AppDomain.CurrentDomain.BaseDirectory + "PrinterCounters.exe";
                startInfo.Arguments = "_UPDATE_VERSION_ " + VersionKey + " " + siteKey;
                AddToLog(startInfo.FileName);
                AddToLog(startInfo.Arguments);
                startPr.StartInfo = startInfo;
                startPr.Start();
                return true;
            }
            catch (Exception ex)
            {
                AddToLog("Failed To Run Proc To UPDATE New Version!::" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Shape of the JSON body returned by the functions service. CheckRetMessage fills it, and
        /// a body without these fields leaves Code at 0, which counts as an error there.
        /// </summary>
        public struct RetMessage
        {
            public string Message;
            public int Code;
            public RetMessage(int code, string message)
            {
                this.Code = code;
                this.Message = message;
            }
        }

        /// <summary>
        /// Sends the MAC list as a JSON array in the MacArr query value of a GET to
        /// DeleteRefreshPrinters. For example, ["A","B"] with site key K gives
        /// ...DeleteRefreshPrinters?SiteKey=K&amp;MacArr=["A","B"]. Nothing is returned to the
        /// caller; every failure is only logged.
        /// </summary>
        public static void ClearRefreshedPrinters(string SiteKey, string[] macs)
        {
            AddToLog("ClearRefreshedPrinters");
            try
            {
                string sPost = Newtonsoft.Json.JsonConvert.SerializeObject(macs);

                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Address("FunctionsURL", "https://counters-functions.example/") + "DeleteRefreshPrinters?SiteKey=" + SiteKey + "&MacArr=" + sPost);
                // When [ProxyINF] Checked is 1, the request goes through Address:Port; a
                // non-numeric Port makes int.Parse throw and the call ends in the catch.
                if (Cfginifile.ReadValue("ProxyINF", "Checked") == "1")
                {
                    String sPrAddress = Cfginifile.ReadValue("ProxyINF", "Address");
                    int port = int.Parse(Cfginifile.ReadValue("ProxyINF", "Port"));
                    WebProxy proxy = new WebProxy(sPrAddress + ":" + port);
                    request.Proxy = proxy;
                }

                request.Credentials = CredentialCache.DefaultCredentials;
                WebResponse response = request.GetResponse();
                Console.WriteLine(((HttpWebResponse)response).StatusDescription);

                string retMessage = CheckRetMessage(response);
                System.Threading.Thread.Sleep(200);
                // Only the literal ERROR result is logged again with the payload; a 999 code or a
                // success message produces no extra log line here beyond CheckRetMessage's own.
                if (retMessage == "ERROR")
                {
                    AddToLog(retMessage + ":" + sPost);
                }
            }
            catch (Exception ex)
            {
                AddToLog("Error in sending to web service" + ex.ToString());
            }
        }

        /// <summary>
        /// Replaces the refresh list with exactly one printer by writing a count of 1 and
        /// IpAddress0, then runs PrinterCounters _UPDATE_NEW_PRINTERS_ ALL REFRESH and waits up to
        /// 50 s. Keys such as IpAddress1 from an earlier list are not removed but fall outside the
        /// count of 1. Returns true after the wait even if the child is still running.
        /// </summary>
        public static bool UpdatePrinters(string sPrinterIP)
        {

            AddToLog("UpdatePrinter.....");

            try
            {
                AddToLog("printers.WriteValue(RefreshPrinters, Number Of Printers, 1);");
                AddToLog("printers.WriteValue(RefreshPrinters, IpAddress0, sPrinterIP");
                printers.WriteValue("RefreshPrinters", "Number Of Printers", "1");
                printers.WriteValue("RefreshPrinters", "IpAddress0", sPrinterIP);
                Process startPr = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = System.AppDomain.CurrentDomain.BaseDirectory + "PrinterCounters.exe";
                startInfo.Arguments = "_UPDATE_NEW_PRINTERS_ " + "ALL " + "REFRESH";
                AddToLog(startInfo.FileName);
                AddToLog(startInfo.Arguments);
                startPr.StartInfo = startInfo;
                startPr.Start();
                startPr.WaitForExit(50000);
                return true;

            }
            catch (Exception ex)
            {
                AddToLog("Failed To Update Printers!::" + ex.ToString());
                return false;
            }
        }
        public static bool GetPrinterCounterByIP(string ip)
        {
            try
            {
                // prints in console log to show that action starts 
                Console.WriteLine(System.DateTime.Now.ToString() + "start Procces to getting Printer counters");

                Process startPr = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();

                startInfo.FileName = System.AppDomain.CurrentDomain.BaseDirectory + "PrintersInfo.exe";
                startInfo.Arguments = ip + " " + ip + " " + "REFRESH";
                AddToLog(startInfo.FileName);
                AddToLog(startInfo.Arguments);
                startPr.StartInfo = startInfo;
                startPr.Start();

                AddToLog("Success getting running proc::procname:" + startInfo.FileName + " " + startInfo.Arguments);
                startPr.WaitForExit(60000);
                return true;
            }
            catch (Exception ex)  // cathehes exeption to log 
            {
                AddToLog((ex.InnerException ?? ex).ToString());
                AddToLog("failed to run proc");
                return false;
            }

        } // GetPrinterCounterByIP





        /// <summary>
        /// Returns the IpAddress of the first Printers row whose MacAddress contains mac anywhere
        /// and whose IpAddress does not start with Was. An empty or whitespace IP, no matching row,
        /// or any database error all return an empty string, so callers cannot tell these cases
        /// apart.
        /// </summary>
        public static string GetPrinterIPByMac(string mac)
        {
            string output;
            // prints in log to show that action starts 
            AddToLog(System.DateTime.Now.ToString() + "start getting ip for mac");


            string connectionString = GetConnection();

            const string sql = "SELECT [IpAddress] FROM [Printers] WHERE Printers.[IPAddress] not like 'Was%' AND Printers.[MacAddress] like ?";
            using (var connection = new OleDbConnection(connectionString))
            using (var command = new OleDbCommand(sql, connection))
            {
                try
                {
                    // OleDb binds ? parameters by position, so the @MacAddress name is not matched
                    // against the SQL text. An empty mac becomes %% and matches any row with a
                    // MacAddress.
                    command.Parameters.AddWithValue("@MacAddress", "%" + mac + "%");
                    connection.Open();
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            output = reader["IpAddress"].ToString();
                            if (!string.IsNullOrEmpty(output.Trim()))
                            {
                                AddToLog("Success getting IP");
                                // Returning inside the using blocks still disposes the reader,
                                // command and connection.
                                return output;
                            }
                        }
                    }
                    connection.Close();

                }
                catch (Exception e)  // cathehes exeption to log 
                {
                    AddToLog("error in getting IP MacAddress::" + mac + ": " + e.ToString());
                    return "";
                }

            }
            AddToLog("Failed getting IP");
            return "";
        }


        /// <summary>
        /// Base64-decodes the stored value and reads the bytes as ASCII. A value that is not valid
        /// Base64 is returned as is, so a plain connection string also works unless it happens to
        /// be valid Base64.
        /// </summary>
        public static string DecryptConnectionString(string connection)
        {
            try
            {
                byte[] x = Convert.FromBase64String(connection);
                return Encoding.ASCII.GetString(x);
            }
            catch
            { }

            return connection;
        }

        /// <summary>
        /// The address that EpsConfig.ini [Settings] holds under key, or the code's address when it is empty.
        /// </summary>
        public static string Address(string key, string address)
        {
            string sAddress = Cfginifile.ReadValue("Settings", key);
            return sAddress.Length > 0 ? sAddress : address;
        }

        public static string GetConnection()
        {
            return Program.DecryptConnectionString(Cfginifile.ReadValue("Settings", "ConnectionString"));
        }  // GetConnection

        /// <summary>
        /// Sends the line to the native logger first, then appends it to TrcFile with a dd/MM/yyyy
        /// HH:mm:ss:fff timestamp. Every failure is swallowed, so logging never throws to callers,
        /// and a missing Log directory just drops the file entry.
        /// </summary>
        public static void AddToLog(string sMsg)
        {
            try
            {
                try
                {
                    // The capacity is only an initial size; Append grows the buffer for longer
                    // messages, and Remove acts on an already empty builder.
                    StringBuilder szBuffer = new StringBuilder(10000);
                    szBuffer.Remove(0, szBuffer.Length);
                    szBuffer.Append("PrinterCountersListener.exe" + " : "
                           + sMsg);
                    PutMessage(szBuffer, mySev);
                }
                catch { }
                string sDateTime = String.Format("{0:dd/MM/yyyy HH:mm:ss:fff}", System.DateTime.Now);
                FileStream fs = null;
                StreamWriter sw = null;
                try
                {
                    fs = new FileStream(TrcFile, FileMode.Append,
                        FileAccess.Write);
                    sw = new StreamWriter(fs);
                    sw.Write(sDateTime + " ");
                    sw.WriteLine(sMsg);
                    sw.Flush();
                    // Length is read before closing; closing the writer also closes fs, so the
                    // later fs.Close calls repeat an already done close.
                    long logLength = fs.Length;
                    if (sw != null)
                        sw.Close();

                    // Rotation discards the history: past 10,000,000 bytes the file is deleted and
                    // recreated empty, so the line that pushed it over the limit is lost along
                    // with the rest.
                    if (logLength > 10000000)
                    {
                        if (fs != null)
                            fs.Close();
                        string sLogDir = sExePath + "Log";
                        if (!Directory.Exists(sLogDir))
                            Directory.CreateDirectory(sLogDir);

                        string sFileNameDays = sExePath + "Log" + "\\" +
                        String.Format("PrinterCountersListener_{0}.Log",
                        DateTime.Now.Year + DateTime.Now.Month + DateTime.Now.Day);
                        try
                        {
                            File.Delete(TrcFile);  //remove file
                            CreateLog();
                        }
                        catch
                        { }
                    }
                    else if (fs != null)
                        fs.Close();
                }
                catch
                {
                    if (sw != null)
                        sw.Close();
                    if (fs != null)
                        fs.Close();
                }
            }
            catch { }
        }//AddToLog

        /// <summary>
        /// OpenOrCreate keeps an existing file's contents and creates an empty file otherwise;
        /// callers run it right after File.Delete, so it yields an empty log. Errors close whatever
        /// was opened and are swallowed.
        /// </summary>
        public static void CreateLog()
        {
            FileStream fs = null;
            StreamWriter sw = null;
            try
            {
                fs = new FileStream(TrcFile, FileMode.OpenOrCreate,
                    FileAccess.Write);
                sw = new StreamWriter(fs);
                if (sw != null) sw.Close();
                if (fs != null) fs.Close();
            }
            catch
            {
                if (sw != null) sw.Close();
                if (fs != null) fs.Close();
            }
        }//CreateLog

        /// <summary>
        /// Runs two steps in order, each with a timeout: PrinterCounters _PCCheckNewVersion_ for up
        /// to 60 s, then PCCheckNewVersion.exe for up to 10 s. The second starts even if the first
        /// is still running after its wait. An exception skips the remaining step and is logged by
        /// message.
        /// </summary>
        private static void PCCheckNewVersion()
        {

            try
            {
                Process startPr = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = $@"{AppDomain.CurrentDomain.BaseDirectory}PrinterCounters.exe",
                    Arguments = "_PCCheckNewVersion_"
                };
                AddToLog(startInfo.FileName);
                AddToLog(startInfo.Arguments);
                startPr.StartInfo = startInfo;
                startPr.Start();
                startPr.WaitForExit(60000);

                Process startPr2 = new Process();
                ProcessStartInfo startInfo2 = new ProcessStartInfo
                {
                    FileName = $@"{AppDomain.CurrentDomain.BaseDirectory}PCCheckNewVersion.exe"
                };
                AddToLog("PCCheckNewVersion: " + startInfo2.FileName);


                startPr2.StartInfo = startInfo2;
                startPr2.Start();
                startPr2.WaitForExit(10000);
            }
            catch (Exception ex)
            {
                AddToLog("Exception PCCheckNewVersion: " + ex.Message);
            }
        }

        /// <summary>
        /// Launches PrinterCounters _FixSettings_ and waits up to 5 s; returns true once launched,
        /// however the child ends.
        /// </summary>
        public static bool FixSetting()
        {
            try
            {
                Process startPr = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();

                startInfo.FileName = System.AppDomain.CurrentDomain.BaseDirectory + "PrinterCounters.exe";
                startInfo.Arguments = "_FixSettings_";
                AddToLog("FixSttings: " + startInfo.FileName + " " + startInfo.Arguments);
                startPr.StartInfo = startInfo;
                startPr.Start();
                startPr.WaitForExit(5000); //Wait 5 seconds to finish
                return true;
            }
            catch (Exception ex)
            {
                AddToLog("Exception FixSttings: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The repair runs only when [LogIn] UID in EpsConfig.ini is empty.
        /// </summary>
        private static void FixSettings()
        {
            string sSiteKey = ReadKeyReg("UID", "LogIn", "UID");

            if (sSiteKey == "")
                FixSetting();
        }

        /// <summary>
        /// The value comes from EpsConfig.ini at sectionIni and keyIni. A failed or empty read is
        /// tried once more, and an exception from the retry after a failure propagates to the
        /// caller.
        /// </summary>
        public static string ReadKeyReg(string sRegKey, string sectionIni, string keyIni)
        {
            string sKeyValue = "";
            try
            {
                sKeyValue = Cfginifile.ReadValue(sectionIni, keyIni);
            }
            catch (Exception ex)
            {
                AddToLog("Error SaveKeyReg: " + ex.StackTrace);
                sKeyValue = Cfginifile.ReadValue(sectionIni, keyIni);
            }

            if (sKeyValue.Length == 0)
                sKeyValue = Cfginifile.ReadValue(sectionIni, keyIni);
            return sKeyValue;
        }

        /// <summary>
        /// Any exception yields an empty name, which Main treats as not configured and keeps
        /// polling.
        /// </summary>
        public static string getSiteName()
        {
            AddToLog("getSiteName");
            string sSiteName = "";
            try
            {
                sSiteName = ReadKeyReg("SiteName", "Login", "SiteName");
            }
            catch { }
            return sSiteName;
        }
        /// <summary>
        /// Returns [Login] SKEY whatever site is given; an empty result makes callers run
        /// GetSitekey and read it again.
        /// </summary>
        public static string GetSKey(string site)
        {
            return ReadKeyReg("SKEY", "Login", "SKEY");
        }
        /// <summary>
        /// Launches PrinterCounters _GetSitesKeys_ with this machine's name in quotes and waits up
        /// to 20 s; callers then re-read SiteName or SKEY from EpsConfig.ini.
        /// </summary>
        public static bool GetSitekey()
        {
            try
            {
                Process startPr = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();

                startInfo.FileName = System.AppDomain.CurrentDomain.BaseDirectory + "PrinterCounters.exe";
                startInfo.Arguments = "_GetSitesKeys_ \"" + Environment.MachineName + "\"";
                AddToLog("_GetSitesKeys_: " + startInfo.FileName + " " + startInfo.Arguments);
                startPr.StartInfo = startInfo;
                startPr.Start();
                startPr.WaitForExit(20000); //Wait a 20 second to finish
                return true;
            }
            catch (Exception ex)
            {
                AddToLog("Exception FixSttings: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Ends running PrintersInfo processes, then runs PrinterCounters MAIL and waits up to 60
        /// s; returns true once the launch succeeded.
        /// </summary>
        public static bool RefreshAllPrinters()
        {

            AddToLog("RefreshAllPrinters.....");

            try
            {
                KillProc("PrintersInfo.exe", true);
                Process startPr = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = System.AppDomain.CurrentDomain.BaseDirectory + "PrinterCounters.exe";
                startInfo.Arguments = "MAIL";
                AddToLog(startInfo.FileName);
                AddToLog(startInfo.Arguments);
                startPr.StartInfo = startInfo;
                startPr.Start();
                startPr.WaitForExit(60000);
                return true;

            }
            catch (Exception ex)
            {
                AddToLog("Failed To Update Printers!::" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Assigned by EditHostFile and null until that runs.
        /// </summary>
        public static SRVHosts.Hosts HostsClient = null;

        /// <summary>
        /// Subscribes to the site's Firebase paths, starts ServerAliveThread, then loops forever on
        /// the calling thread; the process ends only through one of the two Environment.Exit calls.
        /// The alive thread is a foreground thread, so leaving this method through the catch would
        /// not end the process either.
        /// </summary>
        private static void HttpsListening(string CurSite)
        {
            AddToLog("HttpsListening() : " + CurSite);

            try
            {
                string sSiteKey = GetSKey(CurSite);
                if (sSiteKey == "")
                {
                    GetSitekey();
                    sSiteKey = GetSKey(CurSite);
                }
                SiteListening(sSiteKey);

                var serverAlive = new ServerAliveThread(sSiteKey);
                try
                {
                    System.Threading.Thread aliveThread = new System.Threading.Thread(serverAlive.CheckServerAliveThread);
                    aliveThread.Start();
                }
                catch (Exception ee) { AddToLog(ee.StackTrace); }

                int nCounterToRestart = 0;
                while (true)
                {
                    System.Threading.Thread.Sleep(6000); //Wait a 6 second to check
                    // With 6 s sleeps the first check happens on the 12th pass, after about 72 s.
                    // After that it comes every 11 passes, about 66 s, because the counter is
                    // reset to 0 and then incremented before the next pass.
                    if (nCounterToRestart > 10) //Check about every minute if a restart is requested in the settings file
                    {
                        if (Cfginifile.ReadValue("Settings", "IsListenerRestart") == "1")
                        {
                            // Cleared before exiting so that the next start does not exit again at
                            // its first check.
                            Cfginifile.WriteValue("Settings", "IsListenerRestart", "0");
                            Environment.Exit(0);
                        }
                        nCounterToRestart = 0;
                    }

                    if (state == Program.State.RestartListener)
                    {  //if state == Program.State.RestartListener kill the listener                      
                        Environment.Exit(0);
                    }
                    nCounterToRestart++;
                }
            }

            catch (Exception ex)
            { AddToLog(ex.ToString()); }
        }

        /// <summary>
        /// Opens two clients against the FirebaseURL setting and streams RefreshPrinter/&lt;key&gt;
        /// as bool and UpdateClient/&lt;key&gt; as string into ListenChanges observers tagged with
        /// the key and table name. The subscriptions are not stored, so they last until the process
        /// exits. A blank key subscribes to nothing and only logs.
        /// </summary>
        private static void SiteListening(string siteKey)
        {
            AddToLog("SiteListening(siteKey=" + siteKey + ")");
            try
            {
                if (siteKey.Trim().Length > 0)
                {
                    var firebase = new Firebase.FirebaseClient
                    (
                      Address("FirebaseURL", "https://counters-db.example/")
                    );
                    var tableRefreshPrinter = new ListenChanges<bool>();
                    AddToLog("Listen to Path: RefreshPrinter/" + siteKey);
                    var refreshPrinterEvents = firebase
                      .Child("RefreshPrinter/" + siteKey)
                      .AsObservable<bool>();

                    tableRefreshPrinter.SiteKey = siteKey;
                    tableRefreshPrinter.TableName = "RefreshPrinter";

                    refreshPrinterEvents.Subscribe(tableRefreshPrinter);

                    var firebase2 = new Firebase.FirebaseClient
                     (
                        Address("FirebaseURL", "https://counters-db.example/")
                     );
                    var tableUpdateClient = new ListenChanges<string>();
                    AddToLog("Listen to Path: UpdateClient/" + siteKey);
                    var updateClientEvents = firebase2
                      .Child("UpdateClient/" + siteKey)
                      .AsObservable<string>();
                    tableUpdateClient.SiteKey = siteKey;
                    tableUpdateClient.TableName = "UpdateClient";

                    updateClientEvents.Subscribe(tableUpdateClient);
                }
                else AddToLog("Site is null!! Sites in Settings file!");
            }
            catch (Exception ex)
            { AddToLog(ex.ToString()); }
        }

        //Check Return Message
        public static string CheckRetMessage(WebResponse response)
        {
            // Reads the whole body as a RetMessage: Code 200 returns Message, 999 returns "999",
            // and any other code or unreadable JSON returns "ERROR". Callers compare only with
            // ERROR, so 999 counts as success for them, and a 200 body whose Message is ERROR
            // reads as a failure.
            try
            {
                using (Stream webStream = response.GetResponseStream())
                {
                    StreamReader rd = new StreamReader(webStream);
                    RetMessage msg = JsonConvert.DeserializeObject<RetMessage>(rd.ReadToEnd());
                    AddToLog(String.Format("{0}: {1}", msg.Code.ToString(), msg.Message));
                    if (msg.Code != 200)
                    {
                        string sRetCode = "ERROR";
                        if (msg.Code == 999) sRetCode = "999"; //Site in progress send log
                        else AddToLog(String.Format("ERROR-{0}: {1}", msg.Code.ToString(), msg.Message));
                        return sRetCode;
                    }
                    return msg.Message;
                }
            }
            catch (Exception ex)
            {
                AddToLog("While Parsing Ret Message::" + ex.ToString());
                return "ERROR";
            }
        }

        /// <summary>
        /// Calls &lt;FunctionsURL&gt;&lt;CheckServer&gt;?SiteKey=&lt;key&gt;; CheckServerAlive with
        /// key K gives ...CheckServerAlive?SiteKey=K. Returns false for an ERROR result or any
        /// exception, and true otherwise.
        /// </summary>
        public static bool CheckUncheckServerAlive(string SiteKey, string CheckServer)
        {
            AddToLog("CheckUncekckServerAlive");
            try
            {
                string URL = Address("FunctionsURL", "https://counters-functions.example/") + CheckServer + "?SiteKey=" + SiteKey;
                AddToLog(URL);
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(URL);

                if (Cfginifile.ReadValue("ProxyINF", "Checked") == "1")
                {
                    String sPrAddress = Cfginifile.ReadValue("ProxyINF", "Address");
                    int port = int.Parse(Cfginifile.ReadValue("ProxyINF", "Port"));
                    WebProxy proxy = new WebProxy(sPrAddress + ":" + port);
                    request.Proxy = proxy;
                }

                request.Credentials = CredentialCache.DefaultCredentials;
                WebResponse response = request.GetResponse();

                string retMessage = CheckRetMessage(response);
                System.Threading.Thread.Sleep(200);

                if (retMessage == "ERROR")
                {
                    AddToLog(retMessage + ":" + SiteKey);
                    return false;
                }
                else
                {
                    AddToLog(retMessage);
                }
            }
            catch (Exception ex)
            {
                AddToLog("Error in sending to web service" + ex.ToString());
                return false;
            }
            return true;
        }


        public class ServerAliveThread
        {
            public string sCurSiteKey;
            public ServerAliveThread(string CurSiteKey) { sCurSiteKey = CurSiteKey; }
            /// <summary>
            /// Each cycle makes one server check, only while state is Ready: success sets
            /// WriteToServer, and failure waits a minute and sets RestartListener. Two minutes
            /// later any state other than Ready becomes RestartListener, which makes HttpsListening
            /// exit within about 6 s. After a successful check the process therefore exits about
            /// two minutes later unless state is set back to Ready in between.
            /// </summary>
            public void CheckServerAliveThread()
            {
                do
                {
                    if (Program.state == Program.State.Ready)
                    {
                        if (Program.CheckUncheckServerAlive(sCurSiteKey, "CheckServerAlive"))
                            Program.state = Program.State.WriteToServer;
                        else
                        {
                            System.Threading.Thread.Sleep(60000); //Wait a minute
                            Program.state = Program.State.RestartListener;
                        }
                    }
                    System.Threading.Thread.Sleep(120000); //Wait 2 minutes to run again
                    if (Program.state != Program.State.Ready)
                        Program.state = Program.State.RestartListener;
                    // 18,000,000 ms is 5 hours; the loop only reaches its next check if the
                    // process is still running by then.
                    System.Threading.Thread.Sleep(18000000); //Wait a 5 hours to check again          
                }
                while (true);
            }
        }

        /// <summary>
        /// Stores the status string as [Settings] IsRestarted; GetSiteStatus treats only "1", after
        /// trimming, as locked.
        /// </summary>
        internal static void SetSiteStatus(string status)
        {
            Cfginifile.WriteValue("Settings", "IsRestarted", status);
        }

        /// <summary>
        /// Returns true, and logs, only when IsRestarted trims to 1; any other value, including
        /// empty, means not locked.
        /// </summary>
        internal static bool GetSiteStatus()
        {
            if (Cfginifile.ReadValue("Settings", "IsRestarted").Trim() != "1")
                return false;

            AddToLog("SITE LOCKED CANCEL THE COMMAND");
            return true;

        }

    }//class
}
