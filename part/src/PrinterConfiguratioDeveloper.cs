/*
 * Holds a shared static map whose one key, "Developer", lists black developer unit descriptions,
 * some of them ending in a NUL character.
 */
using System.Collections.Generic;

public static class PrinterConfiguratioDeveloper
{
    public static Dictionary<string, List<string>> TonerKeyMap { get; } = new Dictionary<string, List<string>>
    {
        ["Developer"] = new List<string>
        { "Black Developer Unit HP 5PN82A\0", "Black Development Unit HP Z9M05A", "Black Developer Unit HP Z9M05A\0",  "Developer Cartridge(Black)", "Black Developer" }
    };
}
