/*
 * Reads a device's embedded web pages over HTTPS and prints page counters and supply levels to the
 * console. Main accepts a single host argument, then GetData loads the usage page and the status
 * page with HtmlAgilityPack, reads each page's html lang attribute and passes it to the parsers.
 * Usage pulls per-size print and copy counters from the usage page and creates a Result that also
 * holds device identity fields, while Toners reads four supply gauges from the status page. The
 * calls must run as construct Usage, then Contain(toners), then Calc, because Contain and Calc
 * both write into the Result that the Usage constructor creates. Output starts with "Success" or
 * "Error" on its own line, followed by details.
 */
using HtmlAgilityPack;
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace CollectCounters {
    /// <summary>
    /// Program holds the target host and the two page paths that GetData appends to it.
    /// </summary>
    class Program {
        /// <summary>
        /// Main overwrites this from the command line before GetData runs, so the initializer is
        /// only a default.
        /// </summary>
        public static string IpAddress = "192.168.4.67";

        public static string PageCountUrl = "/hp/device/InternalPages/Index?id=UsagePage";
        public static string TonerUrl = "/hp/device/DeviceStatus/Index";

        /// <summary>
        /// Exactly one argument is accepted, and it must contain a non-whitespace character. Any
        /// other argument count, or a blank value, prints "Error" and the usage hint and returns
        /// without touching the network.
        /// </summary>
        static void Main(string[] args) {
            if (args != null) {
                if (args.Length == 1) {
                    if (!string.IsNullOrEmpty(args[0]) && !string.IsNullOrWhiteSpace(args[0])) {
                        IpAddress = args[0];
                        GetData();
                    } else {
                        Console.WriteLine("Error");
                        Console.WriteLine("Missing Input Params: [IpAddress] ");
                    }
                } else {
                    Console.WriteLine("Error");
                    Console.WriteLine("Missing Input Params: [IpAddress] ");
                }
            } else {
                Console.WriteLine("Error");
                Console.WriteLine("Missing Input Params: [IpAddress] ");
            }
        }

        /// <summary>
        /// Fetches both pages in turn on one HtmlWeb instance, merges the toner values into the
        /// usage result and prints it. Any exception while loading or parsing falls into the catch,
        /// including a page with no html element or no lang attribute. The catch prints "Error",
        /// the URL being processed at that moment, the message and the stack trace.
        /// </summary>
        private static void GetData() {
            // Declared outside the try so the catch can report which of the two pages failed. It
            // stays empty if setup fails before the first URL is built.
            string url = "";
            try {
                ServicePointManager.ServerCertificateValidationCallback += CertCheck;

                // Enables TLS 1.0, 1.1 and 1.2 for the whole process. It has to be set before the
                // first Load call to take effect for these requests.
                ServicePointManager.SecurityProtocol =
                    SecurityProtocolType.Tls |
                    SecurityProtocolType.Tls11 |
                    SecurityProtocolType.Tls12;

                // Set language
                String lang = "";

                var webGet = new HtmlWeb();
                // Forces the downloaded bytes to be decoded as UTF-8 whatever the response
                // declares, so localized labels and values are read the same way every time.
                webGet.OverrideEncoding = Encoding.UTF8;

                // Get usage page
                url = $"https://{IpAddress}{PageCountUrl}";
                var htmlDoc = webGet.Load(url);

                // Get language
                lang = htmlDoc.DocumentNode.SelectSingleNode("//html").Attributes["lang"].Value;

                // The lang value read just above, from the root html element's lang attribute, is
                // passed to every UsageNode lookup on this page. A page missing that element or
                // attribute throws before this line.
                Usage usage = new Usage(htmlDoc, lang);

                // Get toners page
                url = $"https://{IpAddress}{TonerUrl}";

                // The same HtmlWeb instance is reused. The status page's lang attribute is read
                // again because it is not assumed to match the usage page.
                var htmlDoc_Toners = webGet.Load(url);
                lang = htmlDoc_Toners.DocumentNode.SelectSingleNode("//html").Attributes["lang"].Value;
                Toners toners = new Toners(htmlDoc_Toners, lang);

                // Must run after Usage is constructed, because it writes into the Result created
                // there. Its bool return is ignored, so a failed copy leaves the remaining toner
                // fields at their "0%" defaults.
                usage.Contain(toners);

                // Calc returns false only when an exception is thrown during the sums. Counters
                // that do not parse count as zero and do not make it fail.
                if (usage.Calc()) {
                    Console.WriteLine("Success");
                    Console.WriteLine(usage.UsageResult.ToString());
                } else {
                    Console.WriteLine("Error");
                    Console.WriteLine("Failed to load counters!!");
                }
            } catch (Exception ex) {
                Console.WriteLine("Error");
                Console.WriteLine(url);
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
        }

        private static bool CertCheck(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error) {
            return true;
        }

    }

    // toners
    public class Toners {
        /// <summary>
        /// Four supply gauges from the status page, assigned by index in a fixed order: 0 to black,
        /// 1 to cyan, 2 to magenta and 3 to yellow.
        /// </summary>
        public UsageNode TonerBlack { get; set; }
        public UsageNode TonerCyan { get; set; }
        public UsageNode TonerMagenta { get; set; }
        public UsageNode TonerYellow { get; set; }
        public Toners() { }
        /// <summary>
        /// A color's gauge is parsed from the page only if the matching SupplyName entry is found.
        /// Otherwise that slot gets the two-argument UsageNode form built from the gauge id.
        /// </summary>
        public Toners(HtmlAgilityPack.HtmlDocument htmlDoc, String lang) {

            if (new UsageNode(htmlDoc, lang, "SupplyName0").IsFound()) {
                TonerBlack = new UsageNode(htmlDoc, lang, "SupplyGauge0");
            } else {
                TonerBlack = new UsageNode("SupplyGauge0", true);
            }

            // A missing name entry for index 1, 2 or 3 resets all three color slots to the
            // two-argument form, and later checks can overwrite earlier ones. For example, if
            // names 1 and 2 are found but name 3 is missing, cyan, magenta and yellow all end in
            // the two-argument form. If name 1 is missing but names 2 and 3 are found, only cyan
            // ends in that form. Black is checked on its own and is never reset by these branches.
            if (new UsageNode(htmlDoc, lang, "SupplyName1").IsFound()) {
                TonerCyan = new UsageNode(htmlDoc, lang, "SupplyGauge1");
            } else {
                TonerCyan = new UsageNode("SupplyGauge1", true);
                TonerMagenta = new UsageNode("SupplyGauge2", true);
                TonerYellow = new UsageNode("SupplyGauge3", true);
            }

            if (new UsageNode(htmlDoc, lang, "SupplyName2").IsFound()) {
                TonerMagenta = new UsageNode(htmlDoc, lang, "SupplyGauge2");
            } else {
                TonerCyan = new UsageNode("SupplyGauge1", true);
                TonerMagenta = new UsageNode("SupplyGauge2", true);
                TonerYellow = new UsageNode("SupplyGauge3", true);
            }

            if (new UsageNode(htmlDoc, lang, "SupplyName3").IsFound()) {
                TonerYellow = new UsageNode(htmlDoc, lang, "SupplyGauge3");
            } else {
                TonerCyan = new UsageNode("SupplyGauge1", true);
                TonerMagenta = new UsageNode("SupplyGauge2", true);
                TonerYellow = new UsageNode("SupplyGauge3", true);
            }

        }
        /// <summary>
        /// Dereferences all four properties. The parsing constructor always sets them, but the
        /// empty constructor leaves them null, so calling this after Toners() throws
        /// NullReferenceException.
        /// </summary>
        public override String ToString() {
            String ret;
            ret = "";
            ret += "TonerBlack: " + TonerBlack.Value + "\n";
            ret += "TonerCyan: " + TonerCyan.Value + "\n";
            ret += "TonerMagenta: " + TonerMagenta.Value + "\n";
            ret += "TonerYellow: " + TonerYellow.Value + "\n";
            return ret;
        }
    }

    // usage
    public class Usage {

        /// <summary>
        /// Created at the end of the parsing constructor and stays null after the empty
        /// constructor. In that case Contain and Calc catch the resulting exception and return
        /// false.
        /// </summary>
        public Result UsageResult { get; set; }

        /// <summary>
        /// Each counter is one cell of the impressions-by-media-size table, identified by job type
        /// (print or copy), media size and mode (monochrome, color or total). Calc reads only the
        /// monochrome and color cells.
        /// </summary>
        public UsageNode PrintTwelveByEighteenMonochrome { get; set; }
        public UsageNode PrintTwelveByEighteenColor { get; set; }
        public UsageNode PrintTwelveByEighteenTotal { get; set; }

        public UsageNode PrintLegalMonochrome { get; set; }
        public UsageNode PrintLegalColor { get; set; }
        public UsageNode PrintLegalTotal { get; set; }

        public UsageNode PrintLetterMonochrome { get; set; }
        public UsageNode PrintLetterColor { get; set; }
        public UsageNode PrintLetterTotal { get; set; }

        public UsageNode PrintA3Monochrome { get; set; }
        public UsageNode PrintA3Color { get; set; }
        public UsageNode PrintA3Total { get; set; }

        public UsageNode PrintA4Monochrome { get; set; }
        public UsageNode PrintA4Color { get; set; }
        public UsageNode PrintA4Total { get; set; }

        public UsageNode CopyTwelveByEighteenMonochrome { get; set; }
        public UsageNode CopyTwelveByEighteenColor { get; set; }
        public UsageNode CopyTwelveByEighteenTotal { get; set; }

        public UsageNode CopyLetterMonochrome { get; set; }
        public UsageNode CopyLetterColor { get; set; }
        public UsageNode CopyLetterTotal { get; set; }

        public UsageNode CopyLegalMonochrome { get; set; }
        public UsageNode CopyLegalColor { get; set; }
        public UsageNode CopyLegalTotal { get; set; }

        public UsageNode CopyA3Monochrome { get; set; }
        public UsageNode CopyA3Color { get; set; }
        public UsageNode CopyA3Total { get; set; }

        public UsageNode CopyA4Monochrome { get; set; }
        public UsageNode CopyA4Color { get; set; }
        public UsageNode CopyA4Total { get; set; }

        public Usage() { }
        /// <summary>
        /// Every cell is looked up with the page's language tag. The Result built last reads device
        /// identity fields from the same document.
        /// </summary>
        public Usage(HtmlAgilityPack.HtmlDocument htmlDoc, String lang) {

            PrintTwelveByEighteenMonochrome = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Print.TwelveByEighteen.Monochrome");
            PrintTwelveByEighteenColor = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Print.TwelveByEighteen.Color");
            PrintTwelveByEighteenTotal = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Print.TwelveByEighteen.Total");

            PrintLegalMonochrome = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Print.Legal.Monochrome");
            PrintLegalColor = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Print.Legal.Color");
            PrintLegalTotal = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Print.Legal.Total");

            PrintLetterMonochrome = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Print.Letter.Monochrome");
            PrintLetterColor = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Print.Letter.Color");
            PrintLetterTotal = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Print.Letter.Total");

            PrintA3Monochrome = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Print.A3.Monochrome");
            PrintA3Color = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Print.A3.Color");
            PrintA3Total = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Print.A3.Total");

            PrintA4Monochrome = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Print.A4.Monochrome");
            PrintA4Color = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Print.A4.Color");
            PrintA4Total = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Print.A4.Total");

            CopyLegalMonochrome = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Copy.Legal.Monochrome");
            CopyLegalColor = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Copy.Legal.Color");
            CopyLegalTotal = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Copy.Legal.Total");

            CopyTwelveByEighteenMonochrome = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Copy.TwelveByEighteen.Monochrome");
            CopyTwelveByEighteenColor = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Copy.TwelveByEighteen.Color");
            CopyTwelveByEighteenTotal = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Copy.TwelveByEighteen.Total");

            CopyLetterMonochrome = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Copy.Letter.Monochrome");
            CopyLetterColor = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Copy.Letter.Color");
            CopyLetterTotal = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Copy.Letter.Total");

            CopyA3Monochrome = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Copy.A3.Monochrome");
            CopyA3Color = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Copy.A3.Color");
            CopyA3Total = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Copy.A3.Total");

            CopyA4Monochrome = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Copy.A4.Monochrome");
            CopyA4Color = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Copy.A4.Color");
            CopyA4Total = new UsageNode(htmlDoc, lang, "UsagePage.ImpressionsByMediaSizeTable.Copy.A4.Total");

            UsageResult = new Result(htmlDoc);

        }
        /// <summary>
        /// Copies the four toner values into the result as strings. It returns false if any object
        /// along the way is null, and values copied before the failure are kept.
        /// </summary>
        public bool Contain(Toners toners) {
            bool ok = false;
            try {
                UsageResult.TonerBlack = toners.TonerBlack.Value;
                UsageResult.TonerCyan = toners.TonerCyan.Value;
                UsageResult.TonerMagenta = toners.TonerMagenta.Value;
                UsageResult.TonerYellow = toners.TonerYellow.Value;
                ok = true;
            } catch (Exception) {
                ok = false;
            }
            return ok;
        }
        /// <summary>
        /// Recomputes the four size buckets from zero on each call, so calling it twice gives the
        /// same totals. Legal, Letter and A4 cells go into the A4 buckets, while TwelveByEighteen
        /// print plus A3 print and copy go into the A3 buckets. Int32.TryParse with default number
        /// styles rejects null and text containing group separators, so such a cell adds 0 instead
        /// of failing.
        /// </summary>
        public bool Calc() {
            bool ok = false;
            try {
                Int32 num;
                //A4 Black
                UsageResult.A4Black = 0;
                UsageResult.A4Black += Int32.TryParse(PrintLegalMonochrome.Value, out num) ? num : 0;
                UsageResult.A4Black += Int32.TryParse(PrintLetterMonochrome.Value, out num) ? num : 0;
                UsageResult.A4Black += Int32.TryParse(PrintA4Monochrome.Value, out num) ? num : 0;
                UsageResult.A4Black += Int32.TryParse(CopyLegalMonochrome.Value, out num) ? num : 0;
                UsageResult.A4Black += Int32.TryParse(CopyLetterMonochrome.Value, out num) ? num : 0;
                UsageResult.A4Black += Int32.TryParse(CopyA4Monochrome.Value, out num) ? num : 0;

                //A4 Color
                UsageResult.A4Color = 0;
                UsageResult.A4Color += Int32.TryParse(PrintLegalColor.Value, out num) ? num : 0;
                UsageResult.A4Color += Int32.TryParse(PrintLetterColor.Value, out num) ? num : 0;
                UsageResult.A4Color += Int32.TryParse(PrintA4Color.Value, out num) ? num : 0;
                UsageResult.A4Color += Int32.TryParse(CopyLegalColor.Value, out num) ? num : 0;
                UsageResult.A4Color += Int32.TryParse(CopyLetterColor.Value, out num) ? num : 0;
                UsageResult.A4Color += Int32.TryParse(CopyA4Color.Value, out num) ? num : 0;

                //A3 Black
                UsageResult.A3Black = 0;
                UsageResult.A3Black += Int32.TryParse(PrintTwelveByEighteenMonochrome.Value, out num) ? num : 0;
                UsageResult.A3Black += Int32.TryParse(PrintA3Monochrome.Value, out num) ? num : 0;
                UsageResult.A3Black += Int32.TryParse(CopyA3Monochrome.Value, out num) ? num : 0;

                //A3 Color
                UsageResult.A3Color = 0;
                UsageResult.A3Color += Int32.TryParse(PrintTwelveByEighteenColor.Value, out num) ? num : 0;
                UsageResult.A3Color += Int32.TryParse(PrintA3Color.Value, out num) ? num : 0;
                UsageResult.A3Color += Int32.TryParse(CopyA3Color.Value, out num) ? num : 0;

                //Pages
                UsageResult.Pages = (UsageResult.A3Black + UsageResult.A3Color) * 2 + UsageResult.A4Black + UsageResult.A4Color;
                // Pages, computed on the line above, counts each A3 impression twice. With A3Black
                // 10, A3Color 5, A4Black 100 and A4Color 20, Pages is (10 + 5) * 2 + 100 + 20 =
                // 150.
                ok = true;
            } catch (Exception) {
                ok = false;
            }
            return ok;
        }
    }

    // result
    public class Result {
        /// <summary>
        /// Device identity fields are read with a fixed "he-IL" tag rather than the page's lang,
        /// unlike the counters in Usage.
        /// </summary>
        public UsageNode DeviceSerialNumber { get; set; }
        public UsageNode ProductName { get; set; }
        public UsageNode DeviceName { get; set; }
        public int Pages { get; set; }
        public int A4Black { get; set; }
        public int A4Color { get; set; }
        public int A3Black { get; set; }
        public int A3Color { get; set; }

        public String TonerBlack { get; set; }
        public String TonerCyan { get; set; }
        public String TonerMagenta { get; set; }
        public String TonerYellow { get; set; }

        /// <summary>
        /// Counters start at 0 and toner strings at "0%", so ToString has printable values even if
        /// Contain or Calc never ran or stopped partway.
        /// </summary>
        public Result(HtmlAgilityPack.HtmlDocument htmlDoc) {
            DeviceSerialNumber = new UsageNode(htmlDoc, "he-IL", "UsagePage.DeviceInformation.DeviceSerialNumber");
            ProductName = new UsageNode(htmlDoc, "he-IL", "UsagePage.DeviceInformation.ProductName");
            DeviceName = new UsageNode(htmlDoc, "he-IL", "UsagePage.DeviceInformation.DeviceName");
            Pages = 0;
            A4Black = 0;
            A4Color = 0;
            A3Black = 0;
            A3Color = 0;
            TonerBlack = "0%";
            TonerCyan = "0%";
            TonerMagenta = "0%";
            TonerYellow = "0%";
        }
        /// <summary>
        /// Emits one "Key: value" line per field in a fixed order. Counter lines always appear, but
        /// each toner line is skipped when its string is null or empty, so a consumer cannot count
        /// on all four being present.
        /// </summary>
        public override String ToString() {
            String ret;
            ret = "";
            ret += "SerialNumber: " + DeviceSerialNumber.Value + "\n";
            ret += "ProductName: " + ProductName.Value + "\n";
            ret += "DeviceName: " + DeviceName.Value + "\n";
            ret += "Pages: " + Pages + "\n";
            ret += "A4Black: " + A4Black + "\n";
            ret += "A4Color: " + A4Color + "\n";
            ret += "A3Black: " + A3Black + "\n";
            ret += "A3Color: " + A3Color + "\n";
            if (!string.IsNullOrEmpty(TonerBlack)) {
                ret += "TonerBlack: " + TonerBlack + "\n";
            }
            if (!string.IsNullOrEmpty(TonerCyan)) {
                ret += "TonerCyan: " + TonerCyan + "\n";
            }
            if (!string.IsNullOrEmpty(TonerMagenta)) {
                ret += "TonerMagenta: " + TonerMagenta + "\n";
            }
            if (!string.IsNullOrEmpty(TonerYellow)) {
                ret += "TonerYellow: " + TonerYellow + "\n";
            }
            return ret;
        }
    }
}
