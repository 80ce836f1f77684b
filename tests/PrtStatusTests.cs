/*
 * Runs PrtStatus against a real SNMP agent answering for a printer, and tests the helper types
 * beside it. PrinterAgent starts snmpd once for the PrtStatus collection and stops it when that
 * collection ends. Text flattens GetStatus's lists into Key=Val strings for comparison. The
 * settings and prtstatus.ini are process-wide, so one test changes AlertSeverities and restores
 * it, and the ini test runs Examples.exe as a separate process on its own copy of bin/.
 * PrtStatusHelpersTests needs no agent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using PrtStatusDll;
using PrtStatusDll.Printers;
using PrtStatusDll.Properties;
using SnmpSharpNet;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The printer's SNMP agent of stubs/snmpd/printer.conf (Debian's snmpd as its own process, on
    /// udp 127.0.0.2:161), started before the tests of the PrtStatus collection and ended after.
    /// </summary>
    public sealed class PrinterAgent : IDisposable
    {
        /// <summary>
        /// The address every GetStatus test of the collection queries.
        /// </summary>
        public const string Address = "127.0.0.2";
        private readonly Process agent;

        public PrinterAgent()
        {
            // -f keeps snmpd in the foreground so this Process tracks it. -C skips the default
            // config files, leaving only printer.conf. -m "" loads no MIB modules. -Lo logs to
            // standard output, where the constructor waits. The pid file goes to a temporary
            // folder.
            string args = "-f -C -c stubs/snmpd/printer.conf -m \"\" -Lo -p " + Programs.TempFolder() + "snmpd.pid";
            agent = Programs.Start("/usr/sbin/snmpd", args, Programs.Root);
            // It prints its version once it listens (and ends at once if the address is taken).
            string line;
            // If snmpd ends without that line, ReadLine returns null and the loop stops anyway.
            while ((line = agent.StandardOutput.ReadLine()) != null && !line.StartsWith("NET-SNMP version")) { }
        }

        public void Dispose()
        {
            // The agent is killed only if still running, then awaited, so it is gone before the
            // fixture is.
            if (!agent.HasExited) agent.Kill();
            agent.WaitForExit();
        }
    }

    /// <summary>
    /// Test classes marked with this collection share one PrinterAgent and run one after another.
    /// </summary>
    [CollectionDefinition("PrtStatus")]
    public class PrtStatusCollection : ICollectionFixture<PrinterAgent> { }

    /// <summary>
    /// PrtStatus against the agent. PrtStatus reads prtstatus.ini once a process and Common and
    /// the settings are static: one collection.
    /// </summary>
    [Collection("PrtStatus")]
    public class PrtStatusTests
    {
        /// <summary>
        /// Joins the Key=Val pairs with |, so one string comparison checks order, keys and values
        /// together.
        /// </summary>
        private static string Text(IEnumerable<PrtStatus.stDict> list) => string.Join("|", list.Select(e => e.Key + "=" + e.Val));

        [Fact]
        public void GetStatusFillsEveryListFromThePrinter()
        {
            var status = new PrtStatus(PrinterAgent.Address);
            Assert.True(status.GetStatus());

            Assert.Equal(new[] { "sysDescr", "sysObjectID", "sysUpTime", "sysContact", "sysName", "sysLocation" }, status.System.Select(e => e.Key));
            Assert.Equal("Colour Laser Printer CLP-4200", status.System[0].Val);
            Assert.Equal("1.3.6.1.4.1.8072.3.2.10", status.System[1].Val);
            // sysUpTime changes between runs, so only a positive value is checked.
            Assert.True(uint.Parse(status.System[2].Val) > 0);
            Assert.Equal("Second floor, copy room", status.System[5].Val);
            // The alert of severity 5 (warningBinaryChangeEvent) is not kept.
            Assert.Equal("SeverityLevel=critical|TrainingLevel=untrained|Code=3|Description=Close the right door|"
                + "SeverityLevel=warning|TrainingLevel=untrained|Code=1104|Description=Yellow toner low", Text(status.Alert));
            Assert.Equal("Description=Front Cover|Status=coverClosed|Description=Right Door|Status=coverOpen", Text(status.Cover));
            Assert.Equal("Description=Ready|Color=green|OnTime=1000|OffTime=0|"
                + "Description=Attention|Color=orange|OnTime=500|OffTime=500", Text(status.Console));
            // -3 levels are passed through as the numbers the agent reports.
            Assert.Equal("Type=sheetFeedManual|DimUnit=micrometers|MaxCapacity=100|CurrentLevel=-3|Name=Tray 1|Description=Bypass Tray|"
                + "Type=sheetFeedAutoRemovableTray|DimUnit=micrometers|MaxCapacity=550|CurrentLevel=300|Name=Tray 2|Description=Cassette 1",
                Text(status.Input));
            Assert.Equal("Type=unRemovableBin|MaxCapacity=250|RemainingCapacity=-3|Name=Standard Bin|Description=Face Down Bin|"
                + "StackingOrder=firstToLast|PageDeliveryOrientation=faceDown|Bursting=notPresent|Decollating=notPresent|"
                + "PageCollated=on|OffsetStacking=off", Text(status.Output));
            // Five supplies; the yellow toner's UTF-8 description comes as hex, as 009's lists hold such ones.
            Assert.Equal(25, status.Supply.Length);
            // Each supply gives five entries, so 25 means five supplies: Take(5) is the first, and
            // Skip(15) the last two.
            Assert.Equal("Class=supplyThatIsConsumed|Description=Black Toner|SupplyUnit=impressions|MaxCapacity=20000|Level=12000",
                Text(status.Supply.Take(5)));
            // The hex description is compared as space-separated byte text, not as decoded text.
            Assert.Equal("Class=supplyThatIsConsumed|Description=54 C3 B3 6E 65 72 20 61 6D 61 72 69 6C 6C 6F|SupplyUnit=impressions|"
                + "MaxCapacity=16000|Level=1200|Class=receptacleThatIsFilled|Description=Waste Toner Box|SupplyUnit=impressions|"
                + "MaxCapacity=50000|Level=-3", Text(status.Supply.Skip(15)));
            // Values the enum does not name show as numbers.
            Assert.Equal("MarkTech=electrophotographicLaser|CounterUnit=impressions|LifeCount=123456|PowerOnCount=321|"
                + "ProcessColorants=4|SpotColorants=0|Status=unknown", Text(status.Marker));
        }

        [Fact]
        public void AlertsAreKeptByTheSeveritiesOfTheSettings()
        {
            // Settings.Default is shared by the process, so the old list is saved here and
            // restored in finally even when an assertion fails.
            StringCollection severities = Settings.Default.AlertSeverities;
            // With only 5 allowed, the configuration-change alert is kept, and the critical and
            // warning ones drop out.
            Settings.Default.AlertSeverities = new StringCollection { "5" };
            try
            {
                var status = new PrtStatus(PrinterAgent.Address);
                Assert.True(status.GetStatus());
                Assert.Equal("SeverityLevel=warningBinaryChangeEvent|TrainingLevel=noInterventionRequired|Code=7|Description=Configuration changed",
                    Text(status.Alert));
            }
            finally
            {
                Settings.Default.AlertSeverities = severities;
            }
        }

        [Theory]
        [InlineData("printer.invalid")] // not an address
        [InlineData("127.0.0.3")] // nothing answers there
        public void GetStatusIsFalseForAnAddressThatDoesNotParseOrDoesNotAnswer(string address)
        {
            // A failed GetStatus leaves System empty rather than partly filled.
            var status = new PrtStatus(address);
            Assert.False(status.GetStatus());
            Assert.Empty(status.System);
        }

        [Fact]
        public void PrtstatusIniSetsTheLogLevelAndTheCommunity()
        {
            // A separate copy of bin/ is used because prtstatus.ini is read once per process. Each
            // Run starts a new process, which reads the file written just before it.
            string dir = Programs.CopyOfBin();
            File.WriteAllText(dir + "prtstatus.ini", "[Common]\r\nLogLevel=1\r\nSNMPCommunity=private\r\n");
            // LogLevel 1 shows the debug messages; the agent answers the community "public" only.
            Assert.StartsWith("Read complete\nGetStatus: False\n", Programs.Run(dir, "Examples.exe", "prtstatus " + PrinterAgent.Address));

            // "5" is ERROR_LEVEL; the community stays "public".
            File.WriteAllText(dir + "prtstatus.ini", "[Common]\r\nLogLevel=5\r\n");
            // Without an SNMPCommunity line the agent answers, and LogLevel 5 hides the Read
            // complete message seen above, so the output begins with GetStatus.
            Assert.StartsWith("GetStatus: True\n--- System:\n  sysDescr = Colour Laser Printer CLP-4200\n",
                Programs.Run(dir, "Examples.exe", "prtstatus " + PrinterAgent.Address));
        }
    }

    public class PrtStatusHelpersTests
    {
        /// <summary>
        /// An Integer32 from one raw byte, read as two's complement; 0xFD gives -3.
        /// </summary>
        private static Integer32 Int(byte value) => new Integer32(new[] { value });

        [Fact]
        public void ToUIntAndToIPAddressAreAPair()
        {
            IPAddress address = IPAddress.Parse("192.168.10.20");
            // The octets pack in order with the first one highest: C0=192, A8=168, 0A=10, 14=20.
            Assert.Equal(0xC0A80A14u, address.ToUInt());
            Assert.Equal(address, 0xC0A80A14u.ToIPAddress());
        }

        [Fact]
        public void ToIntGivesMinus2ForAValueThatIsNoInteger()
        {
            // An Integer32 yields its value, while an OctetString such as Tray 1 is no integer and
            // yields -2.
            Assert.Equal(-3, Int(0xFD).ToInt());
            Assert.Equal(-2, new OctetString(Encoding.ASCII.GetBytes("Tray 1")).ToInt());
        }

        [Fact]
        public void RemoveAllTakesTheMatchesOutOfACollectionAndADictionary()
        {
            var collection = new ObservableCollection<int> { 1, 2, 3, 4 };
            // Each RemoveAll returns its count removed: two even numbers, then two entries with
            // values above 1.
            Assert.Equal(2, collection.RemoveAll(i => i % 2 == 0));
            Assert.Equal(new[] { 1, 3 }, collection);

            var dictionary = new ObservableDictionary<string, int> { { "a", 1 }, { "b", 2 }, { "c", 3 } };
            Assert.Equal(2, dictionary.RemoveAll(kv => kv.Value > 1));
            Assert.Equal("a", dictionary.Single().Key);
        }

        [Fact]
        public void RealColorOfAConsoleLightIsWhiteForColoursItDoesNotName()
        {
            // Builds a ConsoleLight from the raw SNMP values of one console row, varying only
            // Color, and compares RealColor as ARGB integers.
            Func<byte, int> real = color => new ConsoleLight(new Dictionary<string, AsnType>
            {
                ["OnTime"] = Int(1), ["OffTime"] = Int(0), ["Color"] = Int(color), ["Description"] = new OctetString(new byte[0]),
            }).RealColor.ToArgb();
            Assert.Equal(Color.FromArgb(255, 128, 0).ToArgb(), real(10)); // orange
            Assert.Equal(Color.FromArgb(0, 255, 255).ToArgb(), real(7)); // cyan
            Assert.Equal(Color.FromArgb(255, 255, 255).ToArgb(), real(2)); // unknown
            Assert.Equal(Color.FromArgb(255, 255, 255).ToArgb(), real(42)); // outside the enum
        }

        [Fact]
        public void ArrayListConvertsToAndFromAnArrayByCopying()
        {
            // The implicit conversions copy the elements both ways, so changing the array and
            // adding to the list afterwards don't affect each other.
            ArrayList<int> list = new[] { 1, 2 };
            int[] array = list;
            array[0] = 9;
            list.Add(3);
            Assert.Equal(new[] { 1, 2, 3 }, list);
            Assert.Equal(new[] { 9, 2 }, array);
        }
    }
}
