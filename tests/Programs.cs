using System;
using System.Diagnostics;
using System.IO;

// The test classes share the machine's state (the registry, the service stand-in's files, processes
// found by name, Mono.Data.Sqlite's list of functions, which opening a connection reads unguarded):
// one test collection at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs the built programs the way their users do, MONO_IOMAP=all mono Name.exe, each on a copy
    /// of the program folder in a temporary folder, never in bin/.
    /// </summary>
    public static class Programs
    {
        public static readonly string Root = FindRoot();

        public static string Bin => Path.Combine(Root, "bin");

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "BackEnd.sln")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }

        /// <summary>A new temporary folder holding a copy of the programs and libraries of bin/.</summary>
        public static string CopyOfBin()
        {
            string dir = TempFolder();
            foreach (string file in Directory.GetFiles(Bin))
            {
                if (".exe.dll.config".Contains(Path.GetExtension(file)))
                {
                    File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
                }
            }
            return dir;
        }

        /// <summary>
        /// Runs code in a new application domain whose folder is dir, a copy of bin/ (the test
        /// assemblies are added to it), as a program started from there: its static state is new
        /// and BaseDirectory is dir. Values go in and out through GetData and SetData.
        /// </summary>
        public static AppDomain InProgramFolder(string dir, CrossAppDomainDelegate code, params string[] data)
        {
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                string copy = Path.Combine(dir, Path.GetFileName(file));
                if (!File.Exists(copy)) File.Copy(file, copy);
            }
            AppDomain domain = AppDomain.CreateDomain("program", null, new AppDomainSetup { ApplicationBase = dir });
            for (int i = 0; i + 1 < data.Length; i += 2)
            {
                domain.SetData(data[i], data[i + 1]);
            }
            domain.DoCallBack(code);
            return domain;
        }

        /// <summary>A new SQLite file in a temporary folder, made from a schema file of the repository.</summary>
        public static string SqliteFile(string schema)
        {
            string db = TempFolder() + "data.db";
            using (var c = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + db))
            {
                c.Open();
                new Mono.Data.Sqlite.SqliteCommand(File.ReadAllText(Path.Combine(Root, schema)), c).ExecuteNonQuery();
            }
            return db;
        }

        /// <summary>One folder for the temporary folders of a test run, removed when the run ends.</summary>
        private static readonly string RunFolder = NewRunFolder();

        private static string NewRunFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "backend-" + Guid.NewGuid().ToString("N"));
            AppDomain.CurrentDomain.DomainUnload += (sender, e) =>
            {
                try { Directory.Delete(dir, true); } catch (IOException) { }
            };
            return dir;
        }

        public static string TempFolder()
        {
            string dir = Path.Combine(RunFolder, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir + "/";
        }

        public static Process Start(string fileName, string args, string workDir)
        {
            var si = new ProcessStartInfo(fileName, args)
            {
                WorkingDirectory = workDir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            si.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(si);
        }

        /// <summary>Runs a program of the folder to its end and gives what it printed.</summary>
        public static string Run(string dir, string exe, string args = "", int timeoutMs = 60000)
        {
            using (Process p = Start("mono", exe + " " + args, dir))
            {
                var err = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                if (!p.WaitForExit(timeoutMs))
                {
                    p.Kill();
                    throw new TimeoutException(exe + " did not end");
                }
                return output + err.Result;
            }
        }

        /// <summary>
        /// Starts a native process of the given name in dir (a copy of sleep, for two minutes): the
        /// product's processes are found by name, and Mono names its managed programs mono-sgen.
        /// </summary>
        public static Process StartNamed(string dir, string name)
        {
            string file = dir + name;
            if (!File.Exists(file)) File.Copy("/bin/sleep", file);
            return Process.Start(file, "120");
        }

        /// <summary>
        /// Starts a stand-in server of stubs/ on a free port and waits for its first line.
        /// </summary>
        public static Process StartServer(string script, string args, out int port)
        {
            port = FreePort();
            Process p = Start("python3", Path.Combine(Root, "stubs", script) + " " + port + " " + args, Root);
            string first = p.StandardOutput.ReadLine();
            if (first == null || !first.StartsWith("listening"))
            {
                throw new InvalidOperationException(script + ": " + p.StandardError.ReadToEnd());
            }
            return p;
        }

        public static int FreePort()
        {
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }
}
