/*
 * Maps one key to the known fuser unit description strings.
 */
using System.Collections.Generic;

public static class PrinterConfiguratioFusing
{
    /// <summary>
    /// The key is spelled "Fuisng", so lookups must use that exact text. The first entry keeps its
    /// trailing space.
    /// </summary>
    public static Dictionary<string, List<string>> TonerKeyMap { get; } = new Dictionary<string, List<string>>
    {
        ["Fuisng"] = new List<string>
        { "Fuser ", "Fuser, PN 115R00115", "Fuser, PN 115R00140", "Fuser Kit HP 110V-5PN76A, 220V-5PN77A, 100V-5PN53A\0", "Fuser S/N:1237A0DBQM4G0024", "Fuser Kit HP 110V-Z9M06A, 220V-Z9M07A\0", "Fusing Unit", "Fuser", "Fuser Unit" }
    };
}
