/*
 * Maps the single key "WasteToner" to waste toner container descriptions. Because it is a List,
 * order is kept and a repeated entry stays.
 */
using System.Collections.Generic;

public static class PrinterConfigurationWasteToner
{
    public static Dictionary<string, List<string>> TonerKeyMap { get; } = new Dictionary<string, List<string>>
    {
        ["WasteToner"] = new List<string>
        {"Waste Cartridge, PN 115R00128","Waste Toner Bottle","Waste Toner Container HP W9007MC","Toner Collection Unit HP W9007MC\0","Waste Toner Box","Waste Toner","Waste Toner Bottle" }
    };
}
