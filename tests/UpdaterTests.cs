/*
 * Runs the updater and the new-version checker as separate processes on a private copy of the
 * program folder and checks the files they leave behind. Each test sets the shared service state
 * file first and then reads it back, to see whether the programs restart the service. The
 * updater's zip is staged in a temp folder and packed into Versions. The helper programs that get
 * started record their command lines in Helpers.log, and the tests read that file after a short
 * polling wait.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// PrinterCountersUpdater and PCCheckNewVersion, each on a copy of bin/, against the "Printer
    /// Counters" service of the service manager stand-in (one state file for the machine; the
    /// file goes afterwards).
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// The path is fixed, so every test uses the same file. xUnit does not run the tests of one
        /// class in parallel, so they do not overwrite each other's state.
        /// </summary>
        private const string Service = "/tmp/services/Printer Counters";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own copy. Paths are
        /// built by plain concatenation, so the copy's path must end with a separator.
        /// </summary>
        private readonly string dir = Programs.CopyOfBin();

        public UpdaterTests()
        {
            // Creates the parent folder so that the tests can write the state file with
            // File.WriteAllText.
            Directory.CreateDirectory(Path.GetDirectoryName(Service));
            Directory.CreateDirectory(dir + "Log");
            // The record must hold only lines from this test's run, because the last test checks
            // that no such file exists.
            File.Delete(dir + "Helpers.log");
        }

        public void Dispose()
        {
            // File.Delete does not throw when the file is missing, so a test that never wrote the
            // state file still cleans up.
            File.Delete(Service);
        }

        /// <summary>
        /// Trim drops a trailing newline the service side may add, so the state compares equal to
        /// the bare word.
        /// </summary>
        private static string Status => File.ReadAllText(Service).Trim();

        private static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        /// <summary>Versions\v2.zip holding the given files, each with "new " and its name.</summary>
        private void MakeZip(params string[] files)
        {
            // Relative names such as "sub/S.dll" become folders in the stage, and the same
            // relative paths become the zip entry names.
            string stage = Programs.TempFolder();
            foreach (string f in files) Write(stage + f, "new " + f);
            Directory.CreateDirectory(dir + "Versions");
            // CreateFromDirectory throws if the zip already exists, so call this at most once per
            // test.
            ZipFile.CreateFromDirectory(stage, dir + "Versions/v2.zip");
        }

        /// <summary>The helpers' record, once it holds the line (the updater does not wait for them).</summary>
        private string Record(string line)
        {
            string record = "";
            // Polls up to 100 times at 100 ms, about ten seconds. The line only counts when it
            // ends with "\n", so a half-written line does not match. On timeout the last read text
            // is returned, so the assertion shows what was recorded.
            for (int i = 0; i < 100 && !record.Contains(line + "\n"); i++)
            {
                Thread.Sleep(100);
                if (File.Exists(dir + "Helpers.log")) record = File.ReadAllText(dir + "Helpers.log");
            }
            return record;
        }

        [Fact]
        public void UpdaterBacksUpAndReplacesTheFilesOfTheZipAndStartsTheService()
        {
            File.WriteAllText(Service, "Running");
            Write(dir + "A.dll", "old");
            Write(dir + "sub/S.dll", "old");
            MakeZip("A.dll", "sub/S.dll");

            // The argument names a zip inside Versions. Backups go to a folder named after the zip
            // without ".zip".
            Programs.Run(dir, "PrinterCountersUpdater.exe", "v2.zip");

            Assert.Equal("new A.dll", File.ReadAllText(dir + "A.dll"));
            Assert.Equal("new sub/S.dll", File.ReadAllText(dir + "sub/S.dll"));
            Assert.Equal("old", File.ReadAllText(dir + "Backups/v2/A.dll"));
            Assert.Equal("old", File.ReadAllText(dir + "Backups/v2/sub/S.dll"));
            Assert.Equal("Running", Status);
            // Waits only for the _GSI_ line, so UpdateTbl.exe is expected to be recorded by then.
            string record = Record("PrinterCounters.exe _GSI_");
            Assert.Contains("UpdateTbl.exe\n", record);
            Assert.Contains("PrinterCounters.exe _GSI_\n", record);
        }

        [Fact]
        public void UpdaterWithAMissingZipLogsItAndStartsTheServiceAllTheSame()
        {
            File.WriteAllText(Service, "Running");

            // No v9.zip exists, so the update fails, yet the service is still started.
            Programs.Run(dir, "PrinterCountersUpdater.exe", "v9.zip");

            string log = File.ReadAllText(dir + "Log/Updater.log");
            Assert.Contains("Exception in main function", log);
            Assert.Contains("v9.zip", log);
            Assert.Equal("Running", Status);
        }

        [Fact]
        public void UpdaterEndsTheProductsProcessesWhenTheServiceDoesNotStopInTime()
        {
            // StopPending never becomes Stopped, so the stop times out. The updater then has to
            // end the process named PrinterCounters itself.
            File.WriteAllText(Service, "StopPending");
            MakeZip("A.dll");
            using (Process product = Programs.StartNamed(dir, "PrinterCounters"))
            {
                try
                {
                    Programs.Run(dir, "PrinterCountersUpdater.exe", "v2.zip");

                    // Returns true only if something ended the process within five seconds.
                    Assert.True(product.WaitForExit(5000));
                }
                finally
                {
                    // Kills the process in finally, so a failed run leaves no stray product
                    // process.
                    if (!product.HasExited) product.Kill();
                }
            }
            Assert.Contains("System.ServiceProcess.TimeoutException", File.ReadAllText(dir + "Log/Updater.log"));
            Assert.Equal("new A.dll", File.ReadAllText(dir + "A.dll"));
            Assert.Equal("Running", Status);
        }

        [Fact]
        public void CheckNewVersionPutsTheMarkedFilesInPlaceButItsOwn()
        {
            File.WriteAllText(Service, "Running");
            Write(dir + "Tool.dll", "old");
            Write(dir + "App.exe", "old");
            Write(dir + "Tool_NEWVER.dll", "new");
            Write(dir + "App_NEWVER.exe", "new");
            Write(dir + "PCCheckNewVersion_NEWVER.exe", "new");
            // Reads the checker's own bytes before it runs, to prove later that it did not replace
            // itself.
            byte[] own = File.ReadAllBytes(dir + "PCCheckNewVersion.exe");

            Programs.Run(dir, "PCCheckNewVersion.exe");

            Assert.Equal("new", File.ReadAllText(dir + "Tool.dll"));
            Assert.Equal("new", File.ReadAllText(dir + "App.exe"));
            Assert.Equal("old", File.ReadAllText(dir + "backup-oldfiles/Tool.dll"));
            Assert.Equal("old", File.ReadAllText(dir + "backup-oldfiles/App.exe"));
            Assert.False(File.Exists(dir + "Tool_NEWVER.dll"));
            Assert.False(File.Exists(dir + "App_NEWVER.exe"));
            Assert.True(File.Exists(dir + "PCCheckNewVersion_NEWVER.exe"));
            Assert.Equal(own, File.ReadAllBytes(dir + "PCCheckNewVersion.exe"));
            Assert.Equal("Running", Status);
            Assert.Contains("PrinterCounters.exe _GSI_\n", Record("PrinterCounters.exe _GSI_"));
        }

        [Fact]
        public void CheckNewVersionWithNoMarkedFileLeavesTheServiceAlone()
        {
            // With no _NEWVER file there is nothing to install, so the Stopped state must stay.
            File.WriteAllText(Service, "Stopped");

            Programs.Run(dir, "PCCheckNewVersion.exe");

            Assert.Equal("Stopped", Status);
            // No helper was started, since the constructor deleted any earlier record.
            Assert.False(File.Exists(dir + "Helpers.log"));
        }
    }
}
