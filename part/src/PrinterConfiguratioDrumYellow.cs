/*
 * Holds a shared static map with the single key "DrumYellow", listing the description strings
 * recorded for yellow drum and imaging units.
 */
using System.Collections.Generic;

public static class PrinterConfiguratioDrumYellow
{
    /// <summary>
    /// Entries are kept verbatim, including any part and serial numbers.
    /// </summary>
    public static Dictionary<string, List<string>> TonerKeyMap { get; } = new Dictionary<string, List<string>>
    {
        ["DrumYellow"] = new List<string>
                    {"Yellow Drum Cartridge, PN 013R00688;SN805528C13B070000","Yellow Drum Cartridge, PN 013R00688;SN80381F0B42080000","Drum Cartridge(R4), PN 013R00681;SN803D5F08FE070000","Yellow Drum Cartridge, PN 013R00688;SN80A12B0B42080000","Yellow Drum Cartridge, PN 113R00780;SN800E5B0C46070000","Yellow Drum Unit","Imaging Unit(Yellow)" ,"Drum Cartridge(Yellow)","Yellow Photoconductive Drum"}
    };
}
