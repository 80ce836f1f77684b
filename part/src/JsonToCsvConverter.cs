/*
 * Turns a JSON array of objects into CSV text: one header column for each distinct property name
 * across all objects, then one row per object.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using System.Linq;

public static class JsonToCsvConverter
{
    public static string ConvertJsonToCsv(string json)
    {
        var arr = JArray.Parse(json);
        // An empty array returns an empty string, with no header row.
        if (!arr.Any()) return string.Empty;

        var headers = arr
            .SelectMany(obj => ((JObject)obj).Properties().Select(p => p.Name))
            .Distinct()
            .ToList();

        var sb = new StringBuilder();
        sb.AppendLine(string.Join(",", headers));

        foreach (JObject obj in arr)
        {
            var row = headers.Select(h =>
            {
                string val = obj[h]?.ToString() ?? "";
                // A missing property gives an empty cell. Quotes are doubled, and a cell holding a
                // comma, quote or newline is wrapped in quotes, so a"b becomes "a""b".
                val = val.Replace("\"", "\"\"");
                if (val.Contains(",") || val.Contains("\"") || val.Contains("\n"))
                    val = $"\"{val}\"";
                return val;
            });
            sb.AppendLine(string.Join(",", row));
        }
        return sb.ToString();
    }
}
