using System;
using System.Diagnostics;
using System.IO;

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

        /// <summary>A new temporary folder holding a copy of every file of bin/.</summary>
        public static string CopyOfBin()
        {
            string dir = TempFolder();
            foreach (string file in Directory.GetFiles(Bin))
            {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }
            return dir;
        }

        public static string TempFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "backend-" + Guid.NewGuid().ToString("N"));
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
