using System;
using System.IO;
using lorreVex;

namespace Examples
{
    /// <summary>log [FILE]: a Log to the console, and to a file when the path has a folder part ("Log\\example.log").</summary>
    static class LogExample
    {
        public static void Run(string[] args)
        {
            string file = args.Length > 1 ? args[1] : "Log\\example.log";
            Log log = new Log("Example", file);
            log.AppStart();
            log.Write(Severity.INFO, "A line for the file");
            log.Write(Severity.WARNING, "A warning for the file");
            log.AppEnd();
            if (!File.Exists(file)) return;
            Console.WriteLine("--- " + file + ":");
            Console.Write(File.ReadAllText(file));
        }
    }
}
