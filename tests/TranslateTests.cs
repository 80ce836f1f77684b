/*
 * Tests bguardMUI's Translate, which reads and writes language and currency through a connection
 * string kept in the registry. Each test builds a new SQLite file from bguardMUI/Settings.sql and
 * writes its path as the Data Source under the bguard or the Sentinel key. Dispose deletes both
 * keys, so the next test starts with neither.
 */
using System;
using bguardMUI;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// bguardMUI's Translate over a SQLite file made from bguardMUI/Settings.sql, its connection
    /// string in the registry (HKLM, global; what the tests write goes afterwards).
    /// </summary>
    public class TranslateTests : IDisposable
    {
        /// <summary>
        /// Translate looks under bguard first and under Sentinel when bguard has no connection
        /// string.
        /// </summary>
        private const string Bguard = @"SOFTWARE\bguard", Sentinel = @"SOFTWARE\Sentinel";
        private readonly string connection;
        /// <summary>
        /// xUnit makes a new instance for each test, so every test has its own Translate and
        /// database file.
        /// </summary>
        private readonly Translate translate = new Translate();

        public TranslateTests()
        {
            connection = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Programs.SqliteFile("bguardMUI/Settings.sql");
        }

        public void Dispose()
        {
            // false lets a missing key pass without error, since not every test writes both keys.
            Registry.LocalMachine.DeleteSubKeyTree(Bguard, false);
            Registry.LocalMachine.DeleteSubKeyTree(Sentinel, false);
        }

        private static void SetConnection(string key, string value)
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key + @"\Settings"))
            {
                // With null, the Settings key is created without the value, which the fallback
                // test needs.
                if (value != null) k.SetValue("DbConnectionString", value);
            }
        }

        [Fact]
        public void LanguageAndCurrencyAreSetAndReadBackFromTheSettingsTable()
        {
            SetConnection(Bguard, connection);
            Assert.Equal(connection, translate.ConnectionString);
            // The schema's initial settings read back as en-US and EUR.
            Assert.Equal("en-US", translate.GetLanguage());
            Assert.Equal("EUR", translate.GetCurrency());

            // Language ids index allLanguages: id 2 gives fr-FR, and the index of Hebrew gives
            // he-IL.
            translate.SetLanguage(2);
            Assert.Equal("fr-FR", translate.GetLanguage());
            Assert.Equal("fr-FR", translate.GetLanguageAndIDLang(out int id));
            Assert.Equal(2, id);
            translate.SetLanguage(Array.IndexOf(translate.allLanguages, "Hebrew"));
            Assert.Equal("he-IL", translate.GetLanguage());

            // allCurrencies[17], mapped through GetCurrencyCode, is stored and read back as KUN.
            translate.SetCurrency(translate.GetCurrencyCode(translate.allCurrencies[17]));
            Assert.Equal("KUN", translate.GetCurrency());
        }

        [Fact]
        public void LanguageIdOutOfRangeGivesEnUs()
        {
            SetConnection(Bguard, connection);
            // An id one past the last index of allLanguages falls back to en-US for both getters.
            translate.SetLanguage(translate.allLanguages.Length);
            Assert.Equal("en-US", translate.GetLanguage());
            Assert.Equal("en-US", translate.GetLanguageAndIDLang(out _));
        }

        [Fact]
        public void ConnectionStringFallsBackToSentinelWhenTheBguardKeyOrItsValueIsMissing()
        {
            // Only Sentinel holds the connection string here, and id 1 gives de-DE.
            SetConnection(Sentinel, connection);
            Assert.Equal(connection, translate.ConnectionString);
            translate.SetLanguage(1);
            Assert.Equal("de-DE", translate.GetLanguage());

            // A bguard key without the value still falls back to Sentinel. Once the value points
            // at a file that doesn't exist, Sentinel is not used and GetLanguage gives en-US.
            SetConnection(Bguard, null);
            Assert.Equal(connection, translate.ConnectionString);
            SetConnection(Bguard, "Data Source=/nonexistent/bguard.db");
            Assert.Equal("en-US", translate.GetLanguage());
        }

        [Fact]
        public void OnlyTheEnUsResourceHoldsMailError()
        {
            // TestResxConnection is true for the default resource and for en-US, and false once
            // the language is de-DE.
            Assert.True(translate.TestResxConnection(translate.GetDefaultResource()));
            SetConnection(Bguard, connection);
            Assert.True(translate.TestResxConnection(translate.GetResourceFile()));
            translate.SetLanguage(1);
            Assert.False(translate.TestResxConnection(translate.GetResourceFile()));
        }
    }
}
