/*
 * Holds a shared static map with the single key "DrumMagenta", listing the description strings
 * recorded for magenta drum and imaging units.
 */
using System.Collections.Generic;

public static class PrinterConfiguratioDrumMagenta
{
    /// <summary>
    /// Entries are kept verbatim, including any part and serial numbers.
    /// </summary>
    public static Dictionary<string, List<string>> TonerKeyMap { get; } = new Dictionary<string, List<string>>
    {
        ["DrumMagenta"] = new List<string>
                            {"Magenta Drum Cartridge, PN 013R00688;SN80434618E1070000","Magenta Drum Cartridge, PN 013R00688;SN80081F0B42080000","Drum Cartridge(R3), PN 013R00681;SN807E6408FE070000","Magenta Drum Cartridge, PN 013R00688;SN80A1300B42080000","Magenta Drum Cartridge, PN 113R00780;SN804C6909A7070000","Magenta Drum Unit","Imaging Unit(Magenta)" ,"Drum Cartridge(Magenta)","Magenta Photoconductive Drum"}
    };
}
