/*
 * Holds a shared static map whose single key, "YellowToner", lists description strings for yellow
 * toner, ink and cartridge supplies across several printer lines.
 */
using System.Collections.Generic;

public static class PrinterConfigurationYellow
{
    /// <summary>
    /// The getter-only property still exposes a mutable Dictionary and List shared by every caller.
    /// Strings are stored exactly as written: several end in a NUL character, two are held as
    /// space-separated hex byte text rather than words, and some appear more than once, which a
    /// List allows.
    /// </summary>
    public static Dictionary<string, List<string>> TonerKeyMap { get; } = new Dictionary<string, List<string>>
    {

        ["YellowToner"] = new List<string>
                {"Yellow Ink Supply Unit T05B4/T05A4","Yellow Toner Cartridge, PN Genuine Xerox(R) Toner;SN80575C18E6070000","Yellow Toner Cartridge, PN Genuine Xerox(R) Toner;SN80A1230141080000","Yellow Toner, PN 006R01745;SN80376D12FA070000","Yellow Toner Cartridge, PN Genuine Xerox(R) Toner;SN8009170141080000","Yellow Toner Cartridge, PN 106R03734;SN801E6F0AEA070000","Yellow Toner Cartridge, PN 106R03537;SN7200C80034190000","Yellow Cartridge HP W9092MC\0","Yellow Cartridge 508X HP CF362X\0","D7 9E D7 97 D7 A1 D7 A0 D7 99 D7 AA 20 D7 9C D7 94 D7 93 D7 A4 D7 A1 D7 94 20 D7 91 D7 A6 D7 94 D7 95 D7 91 20 48 50 20 39 38 31 59 43 20 28 4C 30 52 31 39 59 43 29 00","D7 9E D7 97 D7 A1 D7 A0 D7 99 D7 AA 20 D7 9C D7 94 D7 93 D7 A4 D7 A1 D7 94 20 D7 91 D7 A6 D7 94 D7 95 D7 91 20 48 50 20 39 39 31 58 43 20 43 4F 4E 54 52 41 43 54 20 28 4D 30 4B 32 35 58 43 29 00","Yellow Cartridge HP 415A(W2032A)\0","Yellow Cartridge HP 991XC CONTRACT(M0K25XC)\0","Yellow Cartridge HP W2032XC","Canon C-EXV 51 Yellow Toner","Yellow Cartridge HP CF402A","Yellow Ink Bottle","Yellow Cartridge 981Y HP L0R15A\0","Yellow Cartridge 991XC CONTRACT HP M0K25XC\0","Yellow Cartridge","yellow ink HP F6T83A","Yellow Ink Supply Unit T9744/T9734","TK - 8345Y","Toner(Yellow)","Canon NPG-71 Yellow Toner","Canon C-EXV 49 Yellow Toner","CK-5511Y","Yellow Toner","Yellow Cartridge","Canon NPG-76 Yellow Toner","Canon NPG-67 Yellow Toner","Canon C-EXV 49 Yellow Toner" }
    };
}
