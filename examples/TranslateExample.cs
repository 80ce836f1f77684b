using System;
using bguardMUI;

namespace Examples
{
    /// <summary>
    /// translate [LANGUAGE_ID] [CURRENCY_INDEX]: Translate against the database that the registry's
    /// DbConnectionString names: sets the language (an index into allLanguages) and the currency
    /// (the code of an allCurrencies entry), reads both back, and looks up the default resource.
    /// </summary>
    static class TranslateExample
    {
        public static void Run(string[] args)
        {
            Translate translate = new Translate();
            int languageId = args.Length > 1 ? int.Parse(args[1]) : 1;
            string currency = translate.allCurrencies[args.Length > 2 ? int.Parse(args[2]) : 8];
            Console.WriteLine("ConnectionString:     " + translate.ConnectionString);
            translate.SetLanguage(languageId);
            Console.WriteLine("GetLanguage:          " + translate.GetLanguage());
            int id;
            string code = translate.GetLanguageAndIDLang(out id);
            Console.WriteLine("GetLanguageAndIDLang: " + code + " (id " + id + ")");
            Console.WriteLine("GetCurrencyCode:      " + currency + " -> " + translate.GetCurrencyCode(currency));
            translate.SetCurrency(translate.GetCurrencyCode(currency));
            Console.WriteLine("GetCurrency:          " + translate.GetCurrency());
            Console.WriteLine("TestResxConnection:   " + translate.TestResxConnection(translate.GetDefaultResource()));
        }
    }
}
