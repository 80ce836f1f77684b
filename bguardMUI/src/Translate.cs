using System;
using System.Data;
using System.Reflection;
using System.Resources;
using System.Data.OleDb;
using System.Text; 
using Microsoft.Win32;

namespace bguardMUI
{
    public class Translate
    {
        /// <summary>
        /// A list of all available currencies for this program
        /// </summary>
        public string[] allCurrencies = new string[] { "[EUR] Euro", "[BGN] Bulgarian Lev", "[CZK] Czech Koruna", "[DKK] Danish Krone", "[HUF] Hungarian Forint", "[LVL] Latvian Lats", "[LTL] Lithuanian Litas", "[PLN] Polish Ztoty", "[GBP] Pound Sterling", "[RON] Romanian Leu", "[SEK] Swedish Krona", "[CHF] Swiss Franc", "[RUB] Russian Ruble", "[NOK] Norwegian Krone", "[NZD] New Zealand Dollar", "[USD] US Dollar", "[ILS] Israeli Shekel", "[KUNA] Croatian", "[BAM/MARK] Bosnian" };

        /// <summary>
        /// A list of all available languages
        /// </summary>
        public string[] allLanguages = { "English", "German", "French", "Dutch", "Spanish", "Portuguese", "Italian", "Danish", "Swedish", "Norwegian", "Finnish", "Bulgarian", "Czech", "Hungarian", "Polish", "Romanian", "Slovakian", "Russian", "Hebrew" };

        /// <summary>
        /// Get the connection information used by this program
        /// </summary>
        public string ConnectionString
        {
            // Each access reads the registry again, so methods that use ConnectionString several
            // times read it several times. All failures are swallowed and yield "".
            get
            {
                string connString = "";
                RegistryKey rkRegistry = null;
                try
                {
                    rkRegistry = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\bguard\Settings", false);
                    connString = rkRegistry.GetValue("DbConnectionString", "").ToString();
                    rkRegistry.Close();
                }
                catch (Exception)
                {
                }
                // The fallback key is tried when the first key is missing or lacks
                // DbConnectionString.
                if (connString == "")
                {
                    try
                    {
                        rkRegistry = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Sentinel\Settings", false);
                        connString = rkRegistry.GetValue("DbConnectionString").ToString();
                        rkRegistry.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
                return connString;
            }
        }

        /// <summary>
        /// Retrieves the current language code from our language
        /// </summary>
        /// <param name="language">The language to convert to the language code</param>
        public string GetLanguageCode(string language)
        {
            string langCode = "en-US";
            switch (language)
            {
                case "English": langCode = "en-US"; break;
                case "German": langCode = "de-DE"; break;
                case "French": langCode = "fr-FR"; break;
                case "Dutch": langCode = "nl-NL"; break;
                case "Spanish": langCode = "es-ES"; break;
                case "Portuguese": langCode = "pt-PT"; break;
                case "Italian": langCode = "it-IT"; break;
                case "Danish": langCode = "da-DK"; break;
                case "Swedish": langCode = "sv-SE"; break;
                // Norwegian maps to the Nynorsk culture "nn-NO".
                case "Norwegian": langCode = "nn-NO"; break;
                case "Finnish": langCode = "fi-FI"; break;
                case "Bulgarian": langCode = "bg-BG"; break;
                case "Czech": langCode = "cs-CZ"; break;
                case "Hungarian": langCode = "hu-HU"; break;
                case "Polish": langCode = "pl-PL"; break;
                case "Romanian": langCode = "ro-RO"; break;
                case "Slovakian": langCode = "sk-SK"; break;
                case "Russian": langCode = "ru-RU"; break;
                case "Hebrew": langCode = "he-IL"; break;
                // Any name without a case maps to "en-US" here.
                default: langCode = "en-US"; break;
            }
            return langCode;
        }

        /// <summary>
        /// Retrieve the language from our bguard program. Acces the database and check there for the set language
        /// </summary>
        public string GetLanguage()
        {
            try
            {
                int nLanguage = 0;
                // A connection string containing "ERR:" is returned to the caller in place of a
                // culture code.
                if (ConnectionString.Contains("ERR:"))
                {
                    return ConnectionString;
                }
                using OleDbConnection conn = new OleDbConnection(ConnectionString);
                conn.Open();
                OleDbCommand cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT Settings.[Value] FROM [Settings] WHERE [Setting] = 'DisplayLanguage'";
                using OleDbDataReader reader = cmd.ExecuteReader();
                // If several rows match, the last one read wins. If none match, nLanguage stays 0,
                // which is English.
                while (reader.Read())
                {
                    nLanguage = int.Parse(reader["Value"].ToString());
                }
                reader.Close();
                conn.Close();
                // The stored value is an index into allLanguages, so the array order defines the
                // ids kept in the database. Reordering or inserting entries changes which language
                // every saved id means. An index out of range throws and falls through to the
                // catch, which returns "en-US".
                return GetLanguageCode(allLanguages[nLanguage]);
            }
            catch (Exception)
            {
                return "en-US";
            }
            
        }

        /// <summary>
        /// This works like GetLanguage but also returns the raw stored index through nLangID.
        /// </summary>
        public string GetLanguageAndIDLang(out int nLangID)
        {
            nLangID = 0;
            try
            {
                int nLanguage = 0;
                if (ConnectionString.Contains("ERR:"))
                {
                    return ConnectionString;
                }
                using OleDbConnection conn = new OleDbConnection(ConnectionString);
                conn.Open();
                OleDbCommand cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT Settings.[Value] FROM [Settings] WHERE [Setting] = 'DisplayLanguage'";
                using OleDbDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    nLanguage = int.Parse(reader["Value"].ToString());
                }
                reader.Close();
                conn.Close();
                // nLangID is assigned only after the read succeeds. It stays 0 on the "ERR:" path
                // and on any exception, even though those paths return different strings.
                nLangID = nLanguage;
                return GetLanguageCode(allLanguages[nLanguage]);
            }
            catch (Exception)
            {
                return "en-US";
            }

        }


        /// <summary>
        /// Set the language in our database for our bguard program
        /// </summary>
        /// <param name="languageId">The language you wish to set</param>
        public void SetLanguage(int languageId)
        {
            using OleDbConnection conn = new OleDbConnection(ConnectionString);
            conn.Open();
            OleDbCommand cmd = conn.CreateCommand();
            cmd.CommandText = "UPDATE [Settings] SET [Value] = ? WHERE [Setting] = 'DisplayLanguage'";
            // The id is stored as text, matching the int.Parse in GetLanguage. OLE DB parameters
            // are positional, so the "?" name is not used for matching.
            cmd.Parameters.AddWithValue("?", languageId.ToString());
            cmd.ExecuteNonQuery();
            conn.Close();
        }

        /// <summary>
        /// Get the active currency from the bguard program
        /// </summary>
        public string GetCurrency()
        {
            // This returns "" when no Currency row exists. Connection and query errors are not
            // caught here.
            string retvalue = "";
            using OleDbConnection conn = new OleDbConnection(ConnectionString);
            conn.Open();
            OleDbCommand cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT Settings.[Value] FROM [Settings] WHERE [Setting] = 'Currency'";
            using OleDbDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                retvalue = reader["Value"].ToString();
            }
            reader.Close();
            conn.Close();
            return retvalue;
        }

        /// <summary>
        /// Sets the currency for our bguard program
        /// </summary>
        /// <param name="currencyCode">The currency we want to set</param>
        public void SetCurrency(string currencyCode)
        {
            using OleDbConnection conn = new OleDbConnection(ConnectionString);
            conn.Open();
            OleDbCommand cmd = conn.CreateCommand();
            cmd.CommandText = "UPDATE [Settings] SET [Value] = ? WHERE [Setting] = 'Currency'";
            // A null code is stored as an empty string.
            cmd.Parameters.AddWithValue("?", currencyCode ?? string.Empty);
            cmd.ExecuteNonQuery();
            conn.Close();
        }

        /// <summary>
        /// Converts the currency to the currency from our database
        /// </summary>
        /// <param name="currency">The currency we want to have our currency code from</param>
        public string GetCurrencyCode(string currency)
        {
            // This takes the three characters after the opening bracket of an allCurrencies entry.
            // For example, "[EUR] Euro" gives "EUR", "[KUNA] Croatian" gives "KUN" and "[BAM/MARK]
            // Bosnian" gives "BAM". Input shorter than four characters throws
            // ArgumentOutOfRangeException.
            return currency.Substring(1, 3);
        }

        /// <summary>
        /// Get the resource manager for the current language
        /// </summary>
        public ResourceManager GetResourceFile()
        {
            // GetLanguage may also return the "ERR:" connection string, which then becomes part of
            // the base name.
            string lang = GetLanguage();
            try
            {
                // The base name is the culture code plus ".resx", for example "de-DE.resx".
                // Resources are looked up only when a string is requested, not when the manager is
                // constructed.
                return new ResourceManager(lang + ".resx", Assembly.GetExecutingAssembly());
            }
            catch
            {
                return new ResourceManager("en-US.resx", Assembly.GetExecutingAssembly());
            }
        }

        /// <summary>
        /// Recieve the default resource file
        /// </summary>
        public ResourceManager GetDefaultResource()
        {
            return new ResourceManager("en-US.resx", Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Check for connection
        /// </summary>
        public bool TestResxConnection(ResourceManager resxManager)
        {
            bool value = false;
            try
            {
                // GetString throws if no matching resource set is found in the assembly, so
                // reaching the next line means lookup succeeded. The returned string itself may be
                // null.
                resxManager.GetString("mailError");
                value = true;
            }
            catch (Exception)
            {
                value = false;
            }
            return value;
        }
    }
}
