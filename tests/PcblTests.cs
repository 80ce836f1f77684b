/*
 * Tests of PCBL's GlobalFunctions and IniFile. RunProcess is called inside a new application
 * domain on a copy of bin/, so the program it starts and its PCBL.Log both lie in that copy. The
 * other tests that log first point the static TrcFile at a temporary file.
 */
using System;
using System.Diagnostics;
using System.IO;
using PCBL;
using Xunit;

namespace Tests
{
    public class PcblTests
    {
        private static string UseTempLog()
        {
            // TrcFile is static, so a test must set it before calling into GlobalFunctions, or its
            // log lands wherever the last test left it.
            GlobalFunctions.TrcFile = Programs.TempFolder() + "PCBL.Log";
            return GlobalFunctions.TrcFile;
        }

        [Fact]
        public void RunProcessStartsAProgramOfItsFolderAndLogsIt()
        {
            string dir = Programs.CopyOfBin();
            AppDomain domain = Programs.InProgramFolder(dir, () =>
            {
                // Results cross the domain boundary through SetData, and the test reads them back
                // through GetData.
                AppDomain.CurrentDomain.SetData("ran", GlobalFunctions.RunProcess("CollectCounters.exe", " "));
                AppDomain.CurrentDomain.SetData("missing", GlobalFunctions.RunProcess("NoSuchProgram.exe", "x"));
            });
            Assert.True((bool)domain.GetData("ran"));
            Assert.False((bool)domain.GetData("missing"));
            // Five log lines are expected: the first names the started program, the third the
            // missing one, and the fourth holds the argument x after a time stamp with a colon
            // before the milliseconds.
            string[] lines = File.ReadAllLines(dir + "PCBL.Log");
            Assert.EndsWith("CollectCounters.exe", lines[0]);
            Assert.EndsWith("NoSuchProgram.exe", lines[2]);
            Assert.Matches(@"^\d\d/\d\d/\d{4} \d\d:\d\d:\d\d:\d{3} x$", lines[3]);
            Assert.Equal(5, lines.Length);
        }

        [Fact]
        public void KillProcEndsEveryProcessOfTheName()
        {
            string log = UseTempLog();
            string folder = Programs.TempFolder();
            // Two processes share the name, so KillProc must end both. The name is passed with an
            // upper-case .EXE, while the logged taskkill line uses lower-case .exe.
            Process first = Programs.StartNamed(folder, "pcblsleeper"), second = Programs.StartNamed(folder, "pcblsleeper");

            Assert.True(GlobalFunctions.KillProc("pcblsleeper.EXE"));
            Assert.True(first.WaitForExit(5000) && second.WaitForExit(5000));
            Assert.Contains("Process pcblsleeper Was ended", File.ReadAllText(log));
            // taskkill of the system folder follows each kill, with the image name as its argument.
            Assert.Matches(@"(?m)^\S+ \S+ /F /IM pcblsleeper\.exe$", File.ReadAllText(log));
        }

        [Fact]
        public void IniFileReadsAndWritesIgnoringCase()
        {
            string path = Programs.TempFolder() + "EpsConfig.ini";
            var ini = new IniFile(path);
            // A file that doesn't exist yet reads as an empty string.
            Assert.Equal("", ini.ReadValue("Login", "SKEY"));
            // Section and key names match ignoring case, and values come back trimmed. UID sits in
            // [LogIn] yet is read through "Login".
            File.WriteAllText(path, "; site\n[Login]\nSiteName = Main Office \n\n[Settings]\nMode=1\n[LogIn]\nUID=7\n");

            Assert.Equal("Main Office", ini.ReadValue("LOGIN", "sitename"));
            Assert.Equal("7", ini.ReadValue("Login", "UID"));
            Assert.Equal("", ini.ReadValue("Settings", "UID"));

            // An existing key's line is replaced with key=value in the caller's case. A new key
            // goes at the end of the first matching section, before its blank line, and a new
            // section is appended at the end of the file. The Replace drops trailing spaces before
            // the comparison.
            ini.WriteValue("login", "SKEY", "K1");
            ini.WriteValue("Settings", "mode", "2");
            ini.WriteValue("Hosts", "nNumOfHosts", "0");
            Assert.Equal("; site\n[Login]\nSiteName = Main Office\nSKEY=K1\n\n[Settings]\nmode=2\n[LogIn]\nUID=7\n[Hosts]\nnNumOfHosts=0\n",
                File.ReadAllText(path).Replace(" \n", "\n"));
        }
    }
}
