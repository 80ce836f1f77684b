using System;

namespace Examples
{
    /// <summary>
    /// One short example per library, chosen by the first argument:
    /// MONO_IOMAP=all mono bin/Examples.exe NAME [ARGS].
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : "")
            {
                case "secure": SecureExample.Run(args); return 0;
                case "log": LogExample.Run(args); return 0;
                case "pcbl": PcblExample.Run(args); return 0;
                case "part": PartExample.Run(args); return 0;
                case "translate": TranslateExample.Run(args); return 0;
                case "prtstatus": PrtStatusExample.Run(args); return 0;
                default:
                    Console.WriteLine("Examples.exe secure|log|pcbl|part|translate|prtstatus [ARGS]");
                    return 1;
            }
        }
    }
}
