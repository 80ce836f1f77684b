// Stand-in for the product's other programs PrinterCounters.exe, PrintersInfo.exe and
// UpdateTbl.exe, which PrinterCountersUpdater, PCCheckNewVersion and the listener start from
// their folder. Built under each of those names; each run appends one line to Helpers.log in
// its own folder, its own file name and then its arguments, separated by spaces, and exits:
//     PrinterCounters.exe _GSI_
//     UpdateTbl.exe
using System;
using System.IO;

namespace Helpers
{
    class Program
    {
        static void Main(string[] args)
        {
            string name = Path.GetFileName(typeof(Program).Assembly.Location);
            string line = args.Length > 0 ? name + " " + string.Join(" ", args) : name;
            File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "Helpers.log", line + "\n");
        }
    }
}
