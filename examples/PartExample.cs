/*
 * Runs two independent demonstrations in turn: the CSV conversion of a JSON array, then a search
 * of eleven TonerKeyMap dictionaries for one description.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Examples
{
    /// <summary>
    /// part [JSON_FILE] [DESCRIPTION]: JsonToCsvConverter on a JSON file, and the TonerKeyMap list
    /// that holds a supply description.
    /// </summary>
    static class PartExample
    {
        public static void Run(string[] args)
        {
            // Without a file argument, a two-object sample is used; its objects share Description
            // but not Level or MaxCapacity.
            string json = args.Length > 1 ? File.ReadAllText(args[1])
                : "[{\"Description\":\"Black Cartridge HP W1520A\",\"Level\":\"60\"},{\"Description\":\"Cyan Drum Unit\",\"MaxCapacity\":\"100\"}]";
            Console.Write(JsonToCsvConverter.ConvertJsonToCsv(json));

            string description = args.Length > 2 ? args[2] : "Black Cartridge HP W1520A";
            var maps = new[]
            {
                PrinterConfigurationBlack.TonerKeyMap, PrinterConfigurationCyan.TonerKeyMap,
                PrinterConfigurationMagenta.TonerKeyMap, PrinterConfigurationYellow.TonerKeyMap,
                PrinterConfiguratioDrumBlack.TonerKeyMap, PrinterConfiguratioDrumCyan.TonerKeyMap,
                PrinterConfiguratioDrumMagenta.TonerKeyMap, PrinterConfiguratioDrumYellow.TonerKeyMap,
                PrinterConfiguratioDeveloper.TonerKeyMap, PrinterConfiguratioFusing.TonerKeyMap,
                PrinterConfigurationWasteToner.TonerKeyMap,
            };
            // Stays "none" when no list holds the description.
            string found = "none";
            foreach (Dictionary<string, List<string>> map in maps)
            {
                foreach (KeyValuePair<string, List<string>> entry in map)
                {
                    // Each match overwrites found, so the last matching key in map order is
                    // reported; List.Contains compares the strings exactly, case included.
                    if (entry.Value.Contains(description)) found = entry.Key;
                }
            }
            Console.WriteLine("\"" + description + "\" is listed under: " + found);
        }
    }
}
