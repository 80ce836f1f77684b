/*
 * Tests for the lorreVex helpers: Log writing timestamped records to a file and trimming that
 * file, FileStatus checks and locks, and History.ClearOLD. Each test works in its own folder from
 * Programs.TempFolder, so every file starts absent and no test sees another's output. The trimming
 * tests seed a file with numbered lines from Lines and then check which of them survive.
 */
using System.IO;
using System.Linq;
using System.Threading;
using lorreVex;
using Xunit;

namespace Tests
{
    public class LorreVexTests
    {
        private static string[] Lines(int count) => Enumerable.Range(1, count).Select(i => "line " + i).ToArray();

        [Fact]
        public void LogWritesToItsFileOnlyWhenThePathHasAFolder()
        {
            // This path has a folder part, unlike the bare name further down; the test expects a
            // file to appear only in this case.
            string file = Programs.TempFolder() + "Log\\unit.log";
            var log = new Log("Unit", file);
            log.Write(Severity.WARNING, "disk low");
            // DEBUG records are expected to stay out of the file, while WARNING ones reach it.
            log.Write(Severity.DEBUG, "not in the file");
            // A blank message is expected to be written as the fixed [Null-Log-Massage] text, with
            // a blank severity column.
            log.Write("  ");
            string[] lines = File.ReadAllLines(file);
            Assert.Equal(2, lines.Length);
            // Record layout: the date, the time with milliseconds, the severity padded to a fixed
            // width, then :: and the message.
            Assert.Matches(@"^\d\d/\d\d/\d{4} \d\d:\d\d:\d\d\.\d{3} WARNING   :: disk low$", lines[0]);
            Assert.EndsWith("           :: [Null-Log-Massage]", lines[1]);

            // The GUID keeps the name unique in the working folder, so the absence check can't be
            // fooled by an older file.
            string bare = "unit-" + System.Guid.NewGuid().ToString("N") + ".log";
            new Log("Unit", bare).Write("console only");
            Assert.False(File.Exists(bare));
        }

        [Fact]
        public void LogTrimsItsFileToTheLast100RecordsPastMaxLogRecords()
        {
            string file = Programs.TempFolder() + "Log\\trim.log";
            var log = new Log("Unit", file);
            File.WriteAllLines(file, Lines(999));
            // 999 seeded lines plus one record make exactly 1000, and no trim happens yet.
            log.Write("one more");
            Assert.Equal(1000, File.ReadAllLines(file).Length);

            // The 1001 lines become a History Cleared !! header plus the last 100 lines: seeds 902
            // to 999, then both records, 101 lines in all.
            log.Write("and another");
            string[] lines = File.ReadAllLines(file);
            Assert.Equal(101, lines.Length);
            Assert.EndsWith("History Cleared !!", lines[0]);
            Assert.Equal("line 902", lines[1]);
            Assert.EndsWith("one more", lines[99]);
            Assert.EndsWith("and another", lines[100]);
        }

        [Fact]
        public void FileStatusIsExistCreatesOnlyWhenAsked()
        {
            // Neither folder exists yet. With false nothing is made; with true an empty file is
            // expected, and a second true call must keep the content.
            string file = Programs.TempFolder() + "new/sub/file.txt";
            Assert.False(FileStatus.IsExist(file, false));
            Assert.False(File.Exists(file));
            Assert.True(FileStatus.IsExist(file, true));
            Assert.Equal(0, new FileInfo(file).Length);
            File.WriteAllText(file, "kept");
            Assert.True(FileStatus.IsExist(file, true));
            Assert.Equal("kept", File.ReadAllText(file));
        }

        [Fact]
        public void FileStatusIsBusyAndLocks()
        {
            string file = Programs.TempFolder() + "busy.txt";
            // A missing file reports busy, and a file that exists and is free reports not busy.
            Assert.True(FileStatus.IsBusy("Unit", file, 1));
            File.WriteAllText(file, "");
            Assert.False(FileStatus.IsBusy("Unit", file, 1));

            var rw = new ReaderWriterLock();
            // A lock taken once releases once; a second release on the same ReaderWriterLock
            // reports false.
            Assert.True(FileStatus.LockFile(rw, "Unit", file, 1, true));
            Assert.True(FileStatus.ReleaseFile(rw, "Unit", file, true));
            Assert.False(FileStatus.ReleaseFile(rw, "Unit", file, true));
        }

        [Fact]
        public void HistoryClearOldKeepsTheLast100LinesPastTheLimit()
        {
            string file = Programs.TempFolder() + "old.log";
            File.WriteAllLines(file, Lines(150));
            Assert.True(History.ClearOLD("Unit", file, 200));
            Assert.Equal(150, File.ReadAllLines(file).Length);

            Assert.True(History.ClearOLD("Unit", file, 120));
            Assert.Equal(Lines(150).Skip(50), File.ReadAllLines(file));

            Assert.False(History.ClearOLD("Unit", file + ".missing", 120));
        }
    }
}
