/*
 * Tests of JsonToCsvConverter over JSON arrays of objects, and of the TonerKeyMap tables of the
 * printer configuration classes.
 */
using System;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    public class PartTests
    {
        [Fact]
        public void ConvertJsonToCsvQuotesAndFillsMissingCells()
        {
            // The header is the union of keys in first-seen order, and a missing key gives an
            // empty cell. Cells holding a comma, a quote or a newline are quoted, with inner
            // quotes doubled. Rows end with Environment.NewLine, while the newline inside a cell
            // stays as it is.
            string csv = JsonToCsvConverter.ConvertJsonToCsv(
                "[{\"Description\":\"Toner, black\",\"Level\":60},{\"Level\":\"say \\\"hi\\\"\",\"Note\":\"a\\nb\"}]");
            Assert.Equal("Description,Level,Note\r\n\"Toner, black\",60,\r\n,\"say \"\"hi\"\"\",\"a\nb\"\r\n".Replace("\r\n", Environment.NewLine), csv);
        }

        [Fact]
        public void ConvertJsonToCsvOfEmptyArrayAndOfWhatIsNotAnArray()
        {
            // An empty array gives an empty string; a top-level object or an array of numbers
            // throws instead of giving output.
            Assert.Equal("", JsonToCsvConverter.ConvertJsonToCsv("[]"));
            Assert.Throws<JsonReaderException>(() => JsonToCsvConverter.ConvertJsonToCsv("{\"Level\":1}"));
            Assert.Throws<InvalidCastException>(() => JsonToCsvConverter.ConvertJsonToCsv("[1,2]"));
        }

        [Fact]
        public void TonerKeyMapsHoldDescriptionsAsReported()
        {
            // Descriptions are matched exactly as reported, including a trailing NUL character and
            // hex byte text.
            Assert.Contains("Black Cartridge HP 14A(CF214A)\0", PrinterConfigurationBlack.TonerKeyMap["BlackToner"]);
            Assert.Contains(PrinterConfigurationBlack.TonerKeyMap["BlackToner"], d => d.StartsWith("D7 9E D7 97 "));
            Assert.Contains("Cyan Drum Unit", PrinterConfiguratioDrumCyan.TonerKeyMap["DrumCyan"]);
            // The cyan toner and cyan drum maps are separate tables.
            Assert.DoesNotContain("Cyan Drum Unit", PrinterConfigurationCyan.TonerKeyMap["CyanToner"]);
        }
    }
}
