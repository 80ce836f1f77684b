using System;
using PrtStatusDll;

namespace Examples
{
    /// <summary>
    /// prtstatus ADDRESS: PrtStatus.GetStatus asks the printer at ADDRESS over SNMP; prints its
    /// answer and every list (the agent of stubs/snmpd/printer.conf answers at 127.0.0.2).
    /// </summary>
    static class PrtStatusExample
    {
        public static void Run(string[] args)
        {
            var status = new PrtStatus(args.Length > 1 ? args[1] : "127.0.0.2");
            Console.WriteLine("GetStatus: " + status.GetStatus());
            Print("System", status.System);
            Print("Alert", status.Alert);
            Print("Cover", status.Cover);
            Print("Console", status.Console);
            Print("Input", status.Input);
            Print("Output", status.Output);
            Print("Supply", status.Supply);
            Print("Marker", status.Marker);
        }

        private static void Print(string name, PrtStatus.stDict[] list)
        {
            Console.WriteLine("--- " + name + ":");
            foreach (PrtStatus.stDict entry in list)
            {
                Console.WriteLine("  " + entry.Key + " = " + entry.Val);
            }
        }
    }
}
