using System;
using System.IO;
using PCBL;

namespace Examples
{
    /// <summary>
    /// pcbl: GlobalFunctions runs a program of its folder (this one, as "secure"), ends the
    /// processes of a name, and logs both to PCBL.Log beside it.
    /// </summary>
    static class PcblExample
    {
        public static void Run(string[] args)
        {
            Console.WriteLine("RunProcess: " + GlobalFunctions.RunProcess("Examples.exe", "secure PCBL"));
            Console.WriteLine("KillProc:   " + GlobalFunctions.KillProc("NoSuchProgram.exe"));
            GlobalFunctions.AddToLog("PCBL example done");
            Console.WriteLine("--- " + GlobalFunctions.TrcFile + " (last lines):");
            string[] lines = File.ReadAllLines(GlobalFunctions.TrcFile);
            for (int i = Math.Max(0, lines.Length - 7); i < lines.Length; i++)
            {
                Console.WriteLine(lines[i]);
            }
        }
    }
}
