using System.Diagnostics;
using System.IO;
using CollectCounters;
using Xunit;

namespace Tests
{
    public class CollectCountersTests
    {
        private static HtmlAgilityPack.HtmlDocument Page(string lang, string cells)
        {
            var doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml("<html lang=\"" + lang + "\"><body><table>" + cells + "</table></body></html>");
            return doc;
        }

        private static string Cell(string id, string text) => "<tr><td id=\"" + id + "\">" + text + "</td></tr>";

        private static string Counter(string kind, string size, string tone, string text) =>
            Cell("UsagePage.ImpressionsByMediaSizeTable." + kind + "." + size + "." + tone, text);

        private static string Supplies(int count)
        {
            string cells = "";
            // Supply i is named Toner i and has a gauge of 10 * (i + 1) percent. Four supplies
            // therefore give 10%, 20%, 30% and 40%, which the toner test expects in the order
            // black, cyan, magenta, yellow.
            for (int i = 0; i < count; i++) cells += Cell("SupplyName" + i, "Toner " + i) + Cell("SupplyGauge" + i, (10 * (i + 1)) + "%");
            return cells;
        }

        [Fact]
        public void ProgramPrintsTheCountersOfThePrinterPages()
        {
            string dir = Programs.CopyOfBin();
            Process server = Programs.StartServer("printer_web.py", "", out int port);
            try
            {
                string output = Programs.Run(dir, "CollectCounters.exe", "127.0.0.1:" + port);
                Assert.StartsWith("Success", output);
                Assert.Contains("SerialNumber: JPBCS1234X\nProductName: HP Color LaserJet MFP M776\nDeviceName: Office Colour MFP\n"
                    + "Pages: 16700\nA4Black: 13355\nA4Color: 2305\nA3Black: 350\nA3Color: 170\n"
                    + "TonerBlack: 60%\nTonerCyan: 45%\nTonerMagenta: 30%\nTonerYellow: 80%\n", output);
            }
            finally
            {
                server.Kill();
            }
        }

        [Fact]
        public void ProgramPrintsErrorsWithoutAddressOrPrinter()
        {
            string dir = Programs.CopyOfBin();
            // With no argument the program reports the missing IpAddress. With an address where
            // nothing listens, it prints Error and the https address it tried, and never Success.
            Assert.Equal("Error\nMissing Input Params: [IpAddress] \n", Programs.Run(dir, "CollectCounters.exe"));
            string output = Programs.Run(dir, "CollectCounters.exe", "127.0.0.1:" + Programs.FreePort());
            Assert.StartsWith("Error\nhttps://127.0.0.1:", output);
            Assert.DoesNotContain("Success", output);
        }

        [Fact]
        public void CalcAddsLetterLegalAndA4ToA4AndCountsA3Twice()
        {
            // Letter and Legal count as A4: 1,200 + 10 + 5 gives A4Black 1215. The blank A3 copy
            // and the n/a A3 print both count as 0. TwelveByEighteen counts as A3 colour. Pages
            // counts A3 twice: (0 + 3) * 2 + 1215 + 7 = 1228.
            var usage = new Usage(Page("en-US",
                Counter("Print", "A4", "Monochrome", "1,200") + Counter("Print", "Letter", "Monochrome", "10")
                + Counter("Copy", "Legal", "Monochrome", "5") + Counter("Copy", "A4", "Color", "7")
                + Counter("Print", "TwelveByEighteen", "Color", "3") + Counter("Copy", "A3", "Monochrome", "")
                + Counter("Print", "A3", "Monochrome", "n/a")
                + Cell("UsagePage.DeviceInformation.DeviceSerialNumber", "SN1")), "en-US");

            Assert.True(usage.Calc());
            Result r = usage.UsageResult;
            Assert.Equal(1215, r.A4Black);
            Assert.Equal(7, r.A4Color);
            Assert.Equal(0, r.A3Black);
            Assert.Equal(3, r.A3Color);
            Assert.Equal((0 + 3) * 2 + 1215 + 7, r.Pages);
            Assert.Equal("SN1", r.DeviceSerialNumber.Value);
            // A blank counter reads back as "0". So does a counter the page never holds, such as
            // Print Legal Color.
            Assert.Equal("0", usage.CopyA3Monochrome.Value);
            Assert.Equal("0", usage.PrintLegalColor.Value);
        }

        [Fact]
        public void HebrewPageIdsAreTranslated()
        {
            // On a he-IL page the ids with Hebrew kinds are read. The English Print.A4.Color id is
            // not used, so A4Color stays 0 instead of 999.
            var usage = new Usage(Page("he-IL",
                Cell("UsagePage.ImpressionsByMediaSizeTable.הדפס.A4.Monochrome", "40")
                + Cell("UsagePage.ImpressionsByMediaSizeTable.העתק.A3.Color", "2")
                + Counter("Print", "A4", "Color", "999")
                + Cell("UsagePage.DeviceInformation.ProductName", "מדפסת")), "he-IL");

            Assert.True(usage.Calc());
            Assert.Equal(40, usage.UsageResult.A4Black);
            Assert.Equal(0, usage.UsageResult.A4Color);
            Assert.Equal(2, usage.UsageResult.A3Color);
            Assert.Equal("מדפסת", usage.UsageResult.ProductName.Value);
        }

        [Fact]
        public void TonersOfAColourPageAndOfABlackOnlyPage()
        {
            // A Usage refuses a Toners made with no page.
            var usage = new Usage(Page("en-US", ""), "en-US");
            Assert.False(usage.Contain(new Toners()));

            Assert.True(usage.Contain(new Toners(Page("en-US", Supplies(4)), "en-US")));
            Assert.Contains("TonerBlack: 10%\nTonerCyan: 20%\nTonerMagenta: 30%\nTonerYellow: 40%\n", usage.UsageResult.ToString());

            // Three supplies make a black-only page with an empty cyan value. After Calc the text
            // ends at TonerBlack and has no colour toner lines.
            Toners black = new Toners(Page("en-US", Supplies(3)), "en-US");
            Assert.Equal("", black.TonerCyan.Value);
            Assert.True(usage.Contain(black));
            Assert.True(usage.Calc());
            string text = usage.UsageResult.ToString();
            Assert.EndsWith("A3Color: 0\nTonerBlack: 10%\n", text);
            Assert.DoesNotContain("TonerCyan", text);
        }
    }
}
