using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Firebase.Streaming;
using Mono.Data.Sqlite;
using PrinterCountersListener;
using Xunit;

namespace Tests
{
    /// <summary>
    /// PrinterCountersListener in a copy of bin/, its three addresses set to the stand-in server
    /// (stubs/counters_server.py); the helper stand-ins record their runs in Helpers.log. Handlers
    /// run in the program's folder through ListenChanges set up as SiteListening sets it up.
    /// </summary>
    public class ListenerTests : IDisposable
    {
        private readonly Process server;
        private readonly string url, dir = Programs.CopyOfBin();

        public ListenerTests()
        {
            server = Programs.StartServer("counters_server.py", "PrintServer=127.0.0.1 \"Back Office=10.1.2.3\"", out int port);
            url = "http://127.0.0.1:" + port + "/";
            Directory.CreateDirectory(dir + "Log");
            WriteConfig(url, "Data Source=" + dir + "Printers.db");
        }

        public void Dispose() => server.Kill();

        /// <summary>
        /// Rewrites the whole EpsConfig.ini, so each call replaces the addresses and the connection
        /// string for the rest of the test. K1 is the site key that every tree path and helper
        /// argument below carries.
        /// </summary>
        private void WriteConfig(string address, string connection) => File.WriteAllText(dir + "EpsConfig.ini",
            "[Settings]\nConnectionString=" + connection + "\nHostsURL=" + address + "PrinterCountersWS/hosts.asmx\nFirebaseURL=" + address +
            "\nFunctionsURL=" + address + "\n[Login]\nSiteName=Main Office\nSKEY=K1\n[LogIn]\nUID=1\n");

        private string Tree(string path) => new WebClient().DownloadString(url + path + ".json");

        private void Put(string path, string json) => new WebClient().UploadString(url + path + ".json", "PUT", json);

        private string Log => File.ReadAllText(dir + "Log/PrinterCountersListener.log");

        /// <summary>The helpers' record once it has n lines or more (10 s at most).</summary>
        private string[] Record(int n)
        {
            string file = dir + "Helpers.log";
            // Polls every 100 ms, up to 100 times. Record(0) therefore returns at once with
            // whatever is there, and a missing file gives an empty array.
            for (int i = 0; i < 100 && (!File.Exists(file) || File.ReadAllLines(file).Length < n); i++) Thread.Sleep(100);
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }

        private static void Until(Func<bool> done)
        {
            // Up to 300 checks 100 ms apart, about 30 s. The final Assert checks again, so running
            // out of time fails the test.
            for (int i = 0; i < 300 && !done(); i++) Thread.Sleep(100);
            Assert.True(done());
        }

        /// <summary>
        /// Sends "Table Key Value" events (no value: a delete) to the handlers in the program's
        /// folder, one listener per event as SiteListening makes them; gives Program.state.
        /// </summary>
        private string Send(params string[] events)
        {
            AppDomain domain = Programs.InProgramFolder(dir, () =>
            {
                Program.sExePath = AppDomain.CurrentDomain.BaseDirectory;
                foreach (string e in ((string)AppDomain.CurrentDomain.GetData("events")).Split('\n'))
                {
                    // Splits into at most three fields, so a value may contain spaces.
                    // "RefreshPrinter ALL true" gives table, key and value; an event with two
                    // fields becomes a Delete with no value.
                    string[] f = e.Split(new[] { ' ' }, 3);
                    var type = f.Length < 3 ? FirebaseEventType.Delete : FirebaseEventType.InsertOrUpdate;
                    // RefreshPrinter values are bools, true only for the text "true". Every other
                    // table gets a string listener.
                    if (f[0] == "RefreshPrinter")
                        new ListenChanges<bool> { SiteKey = "K1", TableName = f[0] }.OnNext(new FirebaseEvent<bool>(f[1], f.Length == 3 && f[2] == "true", type));
                    else
                        new ListenChanges<string> { SiteKey = "K1", TableName = f[0] }.OnNext(new FirebaseEvent<string>(f[1], f.Length == 3 ? f[2] : null, type));
                }
                // State is read once after all events, so a test sees only the final state, such
                // as Ready or RestartListener.
                AppDomain.CurrentDomain.SetData("state", Program.state.ToString());
            }, "events", string.Join("\n", events));
            return (string)domain.GetData("state");
        }

        /// <summary>A SQLite file of the Printers table holding the given printers.</summary>
        private static string Printers(params string[] ipAndMac)
        {
            // Each call starts from a fresh file made from the Printers.sql schema. The arguments
            // alternate IP and MAC, so they must come in pairs.
            string db = Programs.SqliteFile("PrinterCountersListener/Printers.sql");
            using (var c = new SqliteConnection("Data Source=" + db))
            {
                c.Open();
                for (int i = 0; i < ipAndMac.Length; i += 2)
                {
                    var insert = new SqliteCommand("INSERT INTO Printers (IpAddress, MacAddress) VALUES (@ip, @mac)", c);
                    insert.Parameters.AddWithValue("@ip", ipAndMac[i]);
                    insert.Parameters.AddWithValue("@mac", ipAndMac[i + 1]);
                    insert.ExecuteNonQuery();
                }
            }
            return db;
        }

        [Fact]
        public void ListenerStartsOnlineAnswersTheAliveCheckAndRunsTheCommandsPutIntoTheServer()
        {
            using (Process listener = Programs.Start("mono", "PrinterCountersListener.exe", dir))
            {
                try
                {
                    // On start the listener writes "false" to ServerAlive. The test waits for that
                    // before putting a command.
                    Until(() => Tree("UpdateClient/K1/ServerAlive") == "\"false\"");
                    Put("UpdateClient/K1/RefreshSettings", "\"true\"");
                    // Putting RefreshSettings makes the running listener start PrinterCounters.exe
                    // with _UPDATE_PROP_, the key and the site key.
                    Until(() => Record(0).Contains("PrinterCounters.exe _UPDATE_PROP_ RefreshSettings K1"));
                }
                finally
                {
                    listener.Kill();
                }
            }
            Assert.Contains("PrinterCountersListener Started.....", Log);
            Assert.Contains("Listen to Path: RefreshPrinter/K1", Log);
            Assert.Contains("Listen to Path: UpdateClient/K1", Log);
            // Host2 being Back Office shows that Hosts.ini was written from the hosts service
            // while the listener started.
            Assert.Equal("Back Office", new IniFile(dir + "Hosts.ini").ReadValue("Hosts", "Host2"));
        }

        [Fact]
        public void EditHostFileWritesTheHostsAndRunsTheHelperOnlyWhenThereAreSome()
        {
            CrossAppDomainDelegate edit = () =>
            {
                Program.sExePath = AppDomain.CurrentDomain.BaseDirectory;
                Program.EditHostFile();
            };
            // The empty server offers no hosts. Hosts.ini still gets nNumOfHosts=0 but no helper
            // runs, so the record below holds only the run from the second edit.
            using (Process empty = Programs.StartServer("counters_server.py", "", out int port))
            {
                WriteConfig("http://127.0.0.1:" + port + "/", "");
                Programs.InProgramFolder(dir, edit);
                empty.Kill();
            }
            Assert.Equal("[Hosts]\nnNumOfHosts=0\n", File.ReadAllText(dir + "Hosts.ini"));

            WriteConfig(url, "");
            Programs.InProgramFolder(dir, edit);
            Assert.Equal("[Hosts]\nnNumOfHosts=2\nHost1=PrintServer\nIPAddress1=127.0.0.1\nHost2=Back Office\nIPAddress2=10.1.2.3\n",
                File.ReadAllText(dir + "Hosts.ini"));
            Assert.Equal(new[] { "PrinterCounters.exe _EDIT_HOSTS_" }, Record(1));
        }

        [Fact]
        public void RefreshOfAllPrintersEndsLeftoverPrintersInfoAndRunsTheRefresh()
        {
            // A process named PrintersInfo, started from another folder, plays a leftover run.
            // Refreshing ALL must make it exit within 5 s.
            using (Process running = Programs.StartNamed(Programs.TempFolder(), "PrintersInfo"))
            {
                Assert.Equal("Ready", Send("RefreshPrinter ALL true"));
                Assert.True(running.WaitForExit(5000));
            }
            string[] record = Record(2);
            Assert.Contains("PrinterCounters.exe _SETSITEINPROGRESS_ K1", record);
            Assert.Contains("PrinterCounters.exe MAIL", record);
        }

        [Fact]
        public void RefreshOfAPrinterRunsItsHelpersAndClearsItsRequestAndFalseOrDeleteRunNothing()
        {
            WriteConfig(url, "Data Source=" + Printers("10.0.0.5", "AA:BB:CC:00:11:22"));
            Put("RefreshPrinter/K1", "{\"AA:BB:CC:00:11:22\": true, \"DD:EE\": true}");
            Assert.Equal("Ready", Send("RefreshPrinter AA:BB:CC:00:11:22 true"));

            // The three runs come in this order: PrintersInfo for the IP, the in-progress mark for
            // the MAC, then the refresh of new printers.
            Assert.Equal(new[] { "PrintersInfo.exe 10.0.0.5 10.0.0.5 REFRESH", "PrinterCounters.exe _SETPRINTERINPROGRESS_ AA:BB:CC:00:11:22",
                "PrinterCounters.exe _UPDATE_NEW_PRINTERS_ ALL REFRESH" }, Record(3));
            Assert.Equal("{\"DD:EE\": true}", Tree("RefreshPrinter/K1"));
            var printers = new IniFile(dir + "Printers.ini");
            Assert.Equal("1", printers.ReadValue("RefreshPrinters", "Number Of Printers"));
            Assert.Equal("10.0.0.5", printers.ReadValue("RefreshPrinters", "IpAddress0"));

            // A false value and a delete for DD:EE start no helper, so the record stays at three
            // lines; the delete is only logged.
            Send("RefreshPrinter DD:EE false", "RefreshPrinter DD:EE");
            Assert.Equal(3, Record(3).Length);
            Assert.Contains("RefreshPrinter.[DELETE] ::: Printer was DELETED from [RefreshPrinter] table.", Log);
        }

        [Fact]
        public void UpdateClientCommandsRunTheirHelpersAndCommandOrDeleteOnlyLog()
        {
            // Each event maps to the run at the same index. Bool keys pass their own name, so
            // ReadSignal true runs _READ_SIGNAL_ ReadSignal K1. Text keys pass their value, so
            // VersionKey 3.2.0 runs _UPDATE_VERSION_ 3.2.0 K1.
            string[] events = { "ReadSignal true", "VersionKey 3.2.0", "RefreshSettings true", "DeletePrinters AA:BB,CC:DD", "RestorePrinters AA:BB", "AddPrinters EE:FF" };
            string[] runs = { "_READ_SIGNAL_ ReadSignal K1", "_UPDATE_VERSION_ 3.2.0 K1", "_UPDATE_PROP_ RefreshSettings K1",
                "_DELETEPRINTERS_ AA:BB,CC:DD K1", "_RESTOREPRINTERS_ AA:BB K1", "_ADDPRINTERS_ EE:FF K1" };
            for (int i = 0; i < events.Length; i++)
            {
                Assert.Equal("Ready", Send("UpdateClient " + events[i]));
                Assert.Equal("PrinterCounters.exe " + runs[i], Record(i + 1).Last());
            }
            // ReadSignal false, Command and a delete start nothing, so the count stays at six.
            // Command only logs its text.
            Send("UpdateClient ReadSignal false", "UpdateClient Command restart", "UpdateClient ReadSignal");
            Assert.Equal(events.Length, Record(0).Length);
            Assert.Contains("Run Command: restart", Log);
            Assert.Contains("UpdateClient.[DELETE] ::: DELETED from [UpdateClient] table.", Log);
        }

        [Fact]
        public void LockedSiteRefusesTheCommandsUntilUnlocked()
        {
            // ServerAlive starts as "true". While Locked, it is not answered, RefreshPrinter ALL
            // and every command run nothing, and IsRestarted is set to 1.
            Put("UpdateClient/K1/ServerAlive", "\"true\"");
            Assert.Equal("Ready", Send("UpdateClient Locked true", "UpdateClient ReadSignal true", "UpdateClient RefreshSettings true",
                "UpdateClient DeletePrinters AA:BB", "UpdateClient RestorePrinters AA:BB", "UpdateClient AddPrinters AA:BB",
                "UpdateClient ServerAlive true", "RefreshPrinter ALL true"));
            Assert.Equal("1", new IniFile(dir + "EpsConfig.ini").ReadValue("Settings", "IsRestarted"));
            Assert.Equal("\"true\"", Tree("UpdateClient/K1/ServerAlive"));

            // Unlocking sets IsRestarted back to 0, and then ReadSignal runs. The one-second sleep
            // gives any refused command time to appear before the record is checked for exactly
            // one line.
            Send("UpdateClient Locked false", "UpdateClient ReadSignal true");
            Assert.Equal("0", new IniFile(dir + "EpsConfig.ini").ReadValue("Settings", "IsRestarted"));
            Thread.Sleep(1000);
            Assert.Equal(new[] { "PrinterCounters.exe _READ_SIGNAL_ ReadSignal K1" }, Record(1));
        }

        [Fact]
        public void ServerAliveIsAnsweredOrAsksForARestartWhenTheFunctionsFail()
        {
            Put("UpdateClient/K1/ServerAlive", "\"true\"");
            // Answering writes "false" back to ServerAlive. Once every address points where
            // nothing listens, the same event sets the state RestartListener.
            Assert.Equal("Ready", Send("UpdateClient ServerAlive true"));
            Assert.Equal("\"false\"", Tree("UpdateClient/K1/ServerAlive"));

            WriteConfig("http://127.0.0.1:" + Programs.FreePort() + "/", "");
            Assert.Equal("RestartListener", Send("UpdateClient ServerAlive true"));
        }

        [Fact]
        public void CheckRunFunctionAllowsMaxCallsInItsIntervalThenANewInterval()
        {
            // MaxCalls 2 in Interval 5: calls one and two pass and calls three and four are
            // refused. Moving DateTime 6 minutes back opens a new interval, so call five passes.
            // The unknown section "Other" passes too and gets MaxCalls 10 and Interval 1 written,
            // giving TTFFTT.
            File.WriteAllText(dir + "Functions.ini", "[Refresh]\nMaxCalls=2\nInterval=5\n");
            AppDomain domain = Programs.InProgramFolder(dir, () =>
            {
                Program.sExePath = AppDomain.CurrentDomain.BaseDirectory;
                string runs = "";
                for (int i = 0; i < 4; i++) runs += Program.CheckRunFunction("Refresh") ? "T" : "F";
                new IniFile(Program.sExePath + "Functions.ini").WriteValue("Refresh", "DateTime", DateTime.Now.AddMinutes(-6).ToString());
                runs += Program.CheckRunFunction("Refresh") ? "T" : "F";
                runs += Program.CheckRunFunction("Other") ? "T" : "F";
                AppDomain.CurrentDomain.SetData("runs", runs);
            });
            Assert.Equal("TTFFTT", domain.GetData("runs"));
            var functions = new IniFile(dir + "Functions.ini");
            Assert.Equal("0", functions.ReadValue("Refresh", "Calls"));
            Assert.Equal("10", functions.ReadValue("Other", "MaxCalls"));
            Assert.Equal("1", functions.ReadValue("Other", "Interval"));
        }

        /// <summary>
        /// A WebResponse that holds only the given body, which is what CheckRetMessage reads.
        /// </summary>
        private class Answer : WebResponse
        {
            private readonly string body;
            public Answer(string body) { this.body = body; }
            public override Stream GetResponseStream() => new MemoryStream(Encoding.UTF8.GetBytes(body));
        }

        [Fact]
        public void CheckRetMessageGivesTheMessageOf200And999ForASiteInProgressElseError()
        {
            // Code 200 gives the Message and 999 gives "999". Any other code, a body without Code,
            // or a body that is not JSON gives ERROR.
            Assert.Equal("done", Program.CheckRetMessage(new Answer("{\"Code\":200,\"Message\":\"done\"}")));
            Assert.Equal("999", Program.CheckRetMessage(new Answer("{\"Code\":999,\"Message\":\"in progress\"}")));
            Assert.Equal("ERROR", Program.CheckRetMessage(new Answer("{\"Code\":400,\"Message\":\"SiteKey is missing\"}")));
            Assert.Equal("ERROR", Program.CheckRetMessage(new Answer("{\"Message\":\"done\"}")));
            Assert.Equal("ERROR", Program.CheckRetMessage(new Answer("<html>")));
        }

        [Fact]
        public void GetPrinterIPByMacFindsAMacHoldingTheTextSkippingWasAddresses()
        {
            string db = Printers("Was 10.0.0.6", "AA:BB:CC:00:11:22", "10.0.0.5", "AA:BB:CC:00:11:22", "10.0.0.7", "DD:EE:FF:00:11:22");
            // The connection string is given Base64-encoded here and is still used.
            WriteConfig(url, Convert.ToBase64String(Encoding.ASCII.GetBytes("Data Source=" + db)));
            CrossAppDomainDelegate find = () => AppDomain.CurrentDomain.SetData("ips",
                string.Join(",", new[] { "CC:00:11", "DD:EE", "99:99" }.Select(Program.GetPrinterIPByMac)));
            Assert.Equal("10.0.0.5,10.0.0.7,", Programs.InProgramFolder(dir, find).GetData("ips"));

            // A database file that does not exist, or an empty connection string, gives empty
            // results for every MAC.
            WriteConfig(url, "Data Source=" + dir + "missing.db");
            Assert.Equal(",,", Programs.InProgramFolder(dir, find).GetData("ips"));

            WriteConfig(url, "");
            Assert.Equal(",,", Programs.InProgramFolder(dir, find).GetData("ips"));
        }
    }
}
