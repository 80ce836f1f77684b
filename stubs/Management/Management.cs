// Stands in for System.Management (WMI), which throws NotImplementedException under Mono on Linux:
// the members that PrinterCountersListener's GetCommandLine calls. The one query it makes,
// "SELECT CommandLine FROM Win32_Process WHERE ProcessId = N", is answered from /proc/N/cmdline:
// one object whose CommandLine is the arguments joined by spaces (those holding a space quoted),
// none when the process has gone. Compiled as source into the listener.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    internal class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            Match m = Regex.Match(query, @"^\s*SELECT\s+CommandLine\s+FROM\s+Win32_Process\s+WHERE\s+ProcessId\s*=\s*(\d+)\s*$", RegexOptions.IgnoreCase);
            if (!m.Success) throw new NotSupportedException(query);
            var found = new List<ManagementBaseObject>();
            string file = "/proc/" + m.Groups[1].Value + "/cmdline";
            if (File.Exists(file))
            {
                IEnumerable<string> args = File.ReadAllText(file).TrimEnd('\0').Split('\0')
                    .Select(a => a.Contains(" ") ? "\"" + a + "\"" : a);
                found.Add(new ManagementBaseObject("CommandLine", string.Join(" ", args)));
            }
            return new ManagementObjectCollection(found);
        }

        public void Dispose() { }
    }

    internal class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementBaseObject> objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator() => objects.GetEnumerator();

        public void Dispose() { }
    }

    internal class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ManagementBaseObject(string name, object value)
        {
            properties[name] = value;
        }

        public object this[string propertyName] => properties[propertyName];
    }
}
