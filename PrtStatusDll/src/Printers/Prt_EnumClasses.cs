/*
 * Turns SNMP query results, given as a dictionary of named AsnType values, into read-only value
 * types for a printer console light and a printer cover. Each constructor reads fixed keys from
 * the dictionary, and ConsoleLight can also convert its console colour into an RGB Color for
 * display.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using SnmpSharpNet;

namespace PrtStatusDll.Printers
{
    public struct ConsoleLight
    {
        /// <summary>
        /// Reads the four keys "OnTime", "OffTime", "Color" and "Description". A missing key makes
        /// the Dictionary indexer throw KeyNotFoundException. The "Color" integer is cast with no
        /// range check, so any value that has no case in RealColor falls through to white.
        /// </summary>
        public ConsoleLight(Dictionary<string, AsnType> results)
        {
            OnTime = results["OnTime"].ToInt();
            OffTime = results["OffTime"].ToInt();
            ConsoleColor = (ConsoleColor)results["Color"].ToInt();
            Description = results["Description"].ToString();
        }

        public int OnTime { get; }

        public int OffTime { get; }

        public ConsoleColor ConsoleColor { get; }

        /// <summary>
        /// Maps each named colour to full-intensity RGB channels, with orange as (255, 128, 0). Any
        /// other value, including one outside the enum's defined members, returns white (255, 255,
        /// 255).
        /// </summary>
        public Color RealColor
        {
            get
            {
                switch (ConsoleColor)
                {
                    case ConsoleColor.red:
                        return Color.FromArgb(255, 0, 0);

                    case ConsoleColor.green:
                        return Color.FromArgb(0, 255, 0);

                    case ConsoleColor.blue:
                        return Color.FromArgb(0, 0, 255);

                    case ConsoleColor.cyan:
                        return Color.FromArgb(0, 255, 255);

                    case ConsoleColor.magenta:
                        return Color.FromArgb(255, 0, 255);

                    case ConsoleColor.yellow:
                        return Color.FromArgb(255, 255, 0);

                    case ConsoleColor.orange:
                        return Color.FromArgb(255, 128, 0);

                    default:
                        return Color.FromArgb(255, 255, 255);
                }
            }
        }

        public string Description { get; }
    }

    public struct Cover
    {
        /// <summary>
        /// Needs both "Description" and "Status" keys, or the indexer throws. The setters are
        /// private, so the values are fixed once the constructor finishes.
        /// </summary>
        public Cover(Dictionary<string, AsnType> results)
        {
            Description = results["Description"].ToString();
            Status = (CoverStatus)results["Status"].ToInt();
        }

        public string Description { get; private set; }

        public CoverStatus Status { get; private set; }
    }
}
