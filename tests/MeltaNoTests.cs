/*
 * Round-trip tests of meltaNo's Secure: EncryptString with DecryptString, the Encrypt and Decrypt
 * pair, and the bit-string helpers.
 */
using meltaNo;
using Xunit;

namespace Tests
{
    public class MeltaNoTests
    {
        [Theory]
        [InlineData("Printer Counters")]
        [InlineData("Data Source=C:\\db\\counters.mdb;Password=a[b]=c;")]
        [InlineData("ab")]
        public void EncryptStringAndDecryptStringArePair(string text)
        {
            // For texts of two characters or more, the result is twice as long, holds no '=', and
            // decrypts back; the connection string with brackets and '=' checks that those
            // characters survive.
            string encrypted = Secure.EncryptString(text);
            Assert.NotEqual(text, encrypted);
            Assert.Equal(2 * text.Length, encrypted.Length);
            Assert.DoesNotContain("=", encrypted);
            Assert.Equal(text, Secure.DecryptString(encrypted));
        }

        [Fact]
        public void ShortTextAndPlainEncryptStayAsTheyAre()
        {
            // A one-character text comes back unchanged, and DecryptString returns xyz as it was
            // given.
            Assert.Equal("x", Secure.EncryptString("x"));
            Assert.Equal("xyz", Secure.DecryptString("xyz"));
            Assert.Equal("plain", Secure.Decrypt(Secure.Encrypt("plain")));
        }

        [Fact]
        public void BinaryHelpers()
        {
            // ToBinary gives eight bits per character, A as 01000001; with true the groups are
            // separated by spaces. 01000101 has three ones and five zeros.
            Assert.Equal("0100000101100010", Secure.ToBinary("Ab"));
            Assert.Equal("01000001 01100010", Secure.ToBinary("Ab", true));
            Assert.Equal("Ab", Secure.BinaryToString("0100000101100010"));
            Assert.Equal(3, Secure.GetNumberOfZerosOrOnes("01000101", '1'));
            Assert.Equal(5, Secure.GetNumberOfZerosOrOnes("01000101", '0'));
        }
    }
}
