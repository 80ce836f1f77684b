/*
 * Holds one shared static map whose only key, "DrumBlack", points to the known description strings
 * for black drum and imaging units, many of which carry part and serial numbers.
 */
using System.Collections.Generic;

public static class PrinterConfiguratioDrumBlack
{
    /// <summary>
    /// The property has no setter, but it still returns a mutable Dictionary and List, so any
    /// caller can add or remove entries for the whole process. The list keeps declaration order and
    /// may repeat a string. Some entries begin with a space, end in a NUL character or stop after
    /// "Drum Cartridge,", and all are stored exactly as written.
    /// </summary>
    public static Dictionary<string, List<string>> TonerKeyMap { get; } = new Dictionary<string, List<string>>
    {
        ["DrumBlack"] = new List<string>
        {"Drum Cartridge, PN 101R00554;SN540098002C070000", "Drum Cartridge,", "Drum Cartridge, PN 101R00554;SND500BC001D020000","Drum Cartridge, PN 101R00554;SNA100B20007130000","Drum Cartridge, PN 113R00779;SN801E5B0B2C070000","Drum Cartridge, PN 113R00779;SN80F117783B070000","Black Drum Cartridge, PN 013R00688;SN800B6618E1070000"," PN 101R00554;SN7400A00037060000","Drum Cartridge, PN 101R00554;SN1F009E0020070000","Drum Cartridge, PN 101R00554;SN4F34B8E8E8660000","Drum Cartridge, PN 101R00554;SN6100A00009020000","Drum Cartridge, PN 101R00554;SN5D009E0009010000","Drum Cartridge, Replace with PN ;SN CRUM-200313A8472","Drum Cartridge, PN 013R00687;SN80066F833B070000","Drum Cartridge, PN 101R00554;SNC400970031130000","Drum Cartridge, PN 101R00554;SN2F00BF0035080000","Drum Cartridge, PN 013R00687;SN8023180B44080000","Black Drum Cartridge, PN 013R00688;SN8020130B42080000","Drum Cartridge, PN 013R00687;SN80CF48023E080000","Drum Cartridge(R1), PN 013R00681;SN805E5C08FE070000","Black Drum Cartridge, PN 013R00688;SN80A1210B42080000","Drum Cartridge, PN 013R00687;SN80AE290D44080000","Drum Cartridge, PN 101R00554;SN7000920036100000","Drum Cartridge, PN 113R00779;SN80E59DD63B070000","Black Drum Cartridge, PN 113R00780;SN80AB5E0CBA070000","Drum Cartridge Kit, PN 108R01121","Drum Cartridge, PN 101R00554;SND800A0003C020000","Drum Cartridge, PN 101R00582","Black Drum HP W9086MC\0","Black Imaging Unit HP W9006MC","Black Drum HP W9006MC\0","Black Drum Unit","Drum Cartridge(Black)","Drum Cartridge, PN 101R00582","Drum Unit","Black Photoconductive Drum","Black Imaging Unit"}
    };
}
