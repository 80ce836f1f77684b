/*
 * Holds a shared static map whose single key, "CyanToner", lists description strings for cyan
 * toner, ink and cartridge supplies across several printer lines.
 */
using System.Collections.Generic;

public static class PrinterConfigurationCyan
{
    /// <summary>
    /// The getter-only property still exposes a mutable Dictionary and List shared by every caller.
    /// Strings are stored exactly as written: several end in a NUL character, two are held as
    /// space-separated hex byte text rather than words, and some appear more than once, which a
    /// List allows.
    /// </summary>
    public static Dictionary<string, List<string>> TonerKeyMap { get; } = new Dictionary<string, List<string>>
    {
        ["CyanToner"] = new List<string>
        {"Cyan Ink Supply Unit T05B2/T05A2","Cyan Toner Cartridge, PN 006R01821;SN80AB633701070000","Cyan Toner Cartridge, PN Genuine Xerox(R) Toner;SN80BA3E1641080000","Cyan Toner, PN 006R01743;SN80444C12FA070000","Cyan Toner Cartridge, PN Genuine Xerox(R) Toner;SN8082371641080000","Cyan Toner Cartridge, PN 106R03736;SN800F6614E9070000","Cyan Toner Cartridge, PN 106R03538;SN4800CC0034110000","Cyan Cartridge HP W9091MC\0","Cyan Cartridge 508X HP CF361X\0","D7 9E D7 97 D7 A1 D7 A0 D7 99 D7 AA 20 D7 9C D7 94 D7 93 D7 A4 D7 A1 D7 94 20 D7 91 D7 A6 D7 99 D7 90 D7 9F 20 48 50 20 39 38 31 59 43 20 28 4C 30 52 31 37 59 43 29 00","D7 9E D7 97 D7 A1 D7 A0 D7 99 D7 AA 20 D7 9C D7 94 D7 93 D7 A4 D7 A1 D7 94 20 D7 91 D7 A6 D7 99 D7 90 D7 9F 20 48 50 20 39 39 31 58 43 20 43 4F 4E 54 52 41 43 54 20 28 4D 30 4B 30 36 58 43 29 00","Cyan Cartridge HP 415A(W2031A)\0","Cyan Cartridge HP 991XC CONTRACT(M0K06XC)\0","Cyan Cartridge HP W2031XC","Canon C-EXV 51 Cyan Toner","Cyan Cartridge HP CF401A","Cyan Ink Bottle","Cyan Cartridge 981Y HP L0R13A\0","Cyan Cartridge 991XC CONTRACT HP M0K06XC\0","Cyan Cartridge","cyan ink HP F6T81A","Cyan Ink Supply Unit T9742/T9732","Toner(Cyan)","Canon C-EXV 49 Cyan Toner","CK-5511C","Cyan Toner","Cyan Cartridge","Canon NPG-76 Cyan Toner","Canon NPG-71 Cyan Toner","Canon NPG-54 Cyan Toner","Canon NPG-67 Cyan Toner","Canon C-EXV 49 Cyan Toner" }
    };
}
