/*
 * Holds a shared static map whose single key, "MagentaToner", lists description strings for
 * magenta toner, ink and cartridge supplies across several printer lines.
 */
using System.Collections.Generic;

public static class PrinterConfigurationMagenta
{

    /// <summary>
    /// The getter-only property still exposes a mutable Dictionary and List shared by every caller.
    /// Strings are stored exactly as written: several end in a NUL character, two are held as
    /// space-separated hex byte text rather than words, one spells the colour "Magneta", and some
    /// appear more than once, which a List allows.
    /// </summary>
    public static Dictionary<string, List<string>> TonerKeyMap { get; } = new Dictionary<string, List<string>>
    {

        ["MagentaToner"] = new List<string>
                {"Magenta Ink Supply Unit T05B3/T05A3","Magenta Toner Cartridge, PN Genuine Xerox(R) Toner;SN80F44619E6070000","Magenta Toner Cartridge, PN Genuine Xerox(R) Toner;SN805F1E0141080000","Magenta Toner, PN 006R01744;SN807D400FFB070000","Magenta Toner Cartridge, PN Genuine Xerox(R) Toner;SN805B320141080000","Magenta Toner Cartridge, PN 106R03735;SN800C5706DE070000","Magenta Toner Cartridge, PN 106R03539;SNC400BA0000160000","Magenta Cartridge HP W9093MC\0","Magenta Cartridge 508X HP CF363X\0","D7 9E D7 97 D7 A1 D7 A0 D7 99 D7 AA 20 D7 9C D7 94 D7 93 D7 A4 D7 A1 D7 94 20 D7 91 D7 9E D7 92 D7 A0 D7 98 D7 94 20 48 50 20 39 38 31 59 43 20 28 4C 30 52 31 38 59 43 29 00","D7 9E D7 97 D7 A1 D7 A0 D7 99 D7 AA 20 D7 9C D7 94 D7 93 D7 A4 D7 A1 D7 94 20 D7 91 D7 9E D7 92 D7 A0 D7 98 D7 94 20 48 50 20 39 39 31 58 43 20 43 4F 4E 54 52 41 43 54 20 28 4D 30 4B 31 30 58 43 29 00","Magenta Cartridge HP 415A(W2033A)\0","Magenta Cartridge HP 991XC CONTRACT(M0K10XC)\0","Magneta Cartridge HP W2033XC","Canon C-EXV 51 Magenta Toner","Magenta Cartridge HP CF403A","Magenta Ink Bottle","Magenta Cartridge 981Y HP L0R14A\0","Magenta Cartridge 991XC CONTRACT HP M0K10XC\0","Magenta Cartridge","magenta ink HP F6T82A","Magenta Ink Supply Unit T9743/T9733","TK - 8345M","Toner(Magenta)","Canon NPG-71 Magenta Toner","Canon C-EXV 49 Magenta Toner","CK-5511M","Magenta Toner","Magenta Cartridge","Canon NPG-76 Magenta Toner","Canon NPG-67 Magenta Toner","Canon C-EXV 49 Magenta Toner" }
    };
}
