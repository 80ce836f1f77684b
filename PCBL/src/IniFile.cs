/*
 * Finds and rewrites key=value lines under bracketed section headers, reading the whole file again
 * on every call. ReadValue and WriteValue walk the trimmed lines in order through the shared
 * parsers SectionOf, KeyOf and Same. WriteValue then writes every line back, so one change
 * rewrites the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// An ini file read and written in managed code. Sections and keys match ignoring case, as the
/// Windows profile functions match them; a missing file, section or key reads as "".
/// </summary>
public class IniFile
{
    private readonly string path;

    public IniFile(string path)
    {
        this.path = path;
    }

    public string ReadValue(string section, string key)
    {
        if (!File.Exists(path)) return "";
        // Null until the first header, so keys above any section never match.
        string current = null;
        foreach (string raw in File.ReadAllLines(path))
        {
            string line = raw.Trim();
            string name = SectionOf(line);
            if (name != null)
            {
                current = name;
            }
            else if (Same(current, section) && Same(KeyOf(line), key))
            {
                // Everything after the first '=' is the value, trimmed: "Port = 80" gives "80".
                return line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }
        return "";
    }

    public void WriteValue(string section, string key, string value)
    {
        List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
        int insertAt = -1;
        bool inSection = false;
        for (int i = 0; i < lines.Count; i++)
        {
            string line = lines[i].Trim();
            string name = SectionOf(line);
            if (name != null)
            {
                // Only the first block of a matching section is searched; a later repeat of that
                // section is not.
                if (inSection) break;
                inSection = Same(name, section);
                if (inSection) insertAt = i + 1;
            }
            else if (inSection && Same(KeyOf(line), key))
            {
                // Written as key=value with the caller's key, so the old spacing and the key's old
                // case are lost.
                lines[i] = key + "=" + value;
                File.WriteAllLines(path, lines);
                return;
            }
            else if (inSection && line.Length > 0)
            {
                // New keys go after the section's last non-blank line, ahead of any blank lines
                // before the next header.
                insertAt = i + 1;
            }
        }
        if (insertAt < 0)
        {
            lines.Add("[" + section + "]");
            insertAt = lines.Count;
        }
        lines.Insert(insertAt, key + "=" + value);
        File.WriteAllLines(path, lines);
    }

    private static string SectionOf(string line)
    {
        return line.StartsWith("[") && line.EndsWith("]") ? line.Substring(1, line.Length - 2).Trim() : null;
    }

    private static string KeyOf(string line)
    {
        int eq = line.IndexOf('=');
        return eq > 0 && !line.StartsWith(";") ? line.Substring(0, eq).Trim() : null;
    }

    private static bool Same(string a, string b)
    {
        return a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }
}
