/*
 * Holds a shared static map with the single key "DrumCyan", listing the description strings
 * recorded for cyan drum and imaging units.
 */
using System.Collections.Generic;

public static class PrinterConfiguratioDrumCyan
{

    /// <summary>
    /// Entries are kept verbatim, including any part and serial numbers.
    /// </summary>
    public static Dictionary<string, List<string>> TonerKeyMap { get; } = new Dictionary<string, List<string>>
    {
        ["DrumCyan"] = new List<string>
                            {"Cyan Drum Cartridge, PN 013R00688;SN804C5518E1070000","Cyan Drum Cartridge, PN 013R00688;SN80580C0B42080000","Drum Cartridge(R2), PN 013R00681;SN800E5708FE070000","Cyan Drum Cartridge, PN 013R00688;SN8091300B42080000","Cyan Drum Cartridge, PN 113R00780;SN80485A0C46070000","Cyan Drum Unit","Imaging Unit(Cyan)" ,"Drum Cartridge(Cyan)","Cyan Photoconductive Drum"}
    };
}
