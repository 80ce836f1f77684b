using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using PrtStatusDll.Properties;
using SnmpSharpNet;

namespace PrtStatusDll.Printers
{
    /// <summary>
    /// One printer asked over SNMP: its system group and the tables of the Printer MIB (RFC 3805),
    /// put into the lists of a PrtStatus, one entry a column a row, in row order.
    /// </summary>
    public class Printer
    {
        private const string SystemOid = "1.3.6.1.2.1.1";
        private const string PrinterMibOid = "1.3.6.1.2.1.43";

        private static readonly string[] SystemNames = { "sysDescr", "sysObjectID", "sysUpTime", "sysContact", "sysName", "sysLocation" };

        // Each table's columns: the key of its entries, its column number, and the enum that names
        // its values (null for a value given as it is).
        private static readonly (string Name, int Column, Type Enum)[] AlertColumns =
        {
            ("SeverityLevel", 2, typeof(AlertSeverityLevel)), ("TrainingLevel", 3, typeof(AlertTrainingLevel)),
            ("Code", 7, null), ("Description", 8, null)
        };
        private static readonly (string Name, int Column, Type Enum)[] CoverColumns =
        {
            ("Description", 2, null), ("Status", 3, null)
        };
        private static readonly (string Name, int Column, Type Enum)[] ConsoleColumns =
        {
            ("Description", 5, null), ("Color", 4, null), ("OnTime", 2, null), ("OffTime", 3, null)
        };
        private static readonly (string Name, int Column, Type Enum)[] InputColumns =
        {
            ("Type", 2, typeof(InputType)), ("DimUnit", 3, typeof(MediaUnit)), ("MaxCapacity", 9, null),
            ("CurrentLevel", 10, null), ("Name", 13, null), ("Description", 18, null)
        };
        private static readonly (string Name, int Column, Type Enum)[] OutputColumns =
        {
            ("Type", 2, typeof(OutputType)), ("MaxCapacity", 4, null), ("RemainingCapacity", 5, null),
            ("Name", 7, null), ("Description", 12, null), ("StackingOrder", 19, typeof(OutputStackingOrder)),
            ("PageDeliveryOrientation", 20, typeof(OutputPageDeliveryOrientation)), ("Bursting", 21, typeof(PresentOnOff)),
            ("Decollating", 22, typeof(PresentOnOff)), ("PageCollated", 23, typeof(PresentOnOff)),
            ("OffsetStacking", 24, typeof(PresentOnOff))
        };
        private static readonly (string Name, int Column, Type Enum)[] SupplyColumns =
        {
            ("Class", 4, typeof(SupplyClass)), ("Description", 6, null), ("SupplyUnit", 7, typeof(MyCounterUnit)),
            ("MaxCapacity", 8, null), ("Level", 9, null)
        };
        private static readonly (string Name, int Column, Type Enum)[] MarkerColumns =
        {
            ("MarkTech", 2, typeof(MyCounterTech)), ("CounterUnit", 3, typeof(MyCounterUnit)),
            ("LifeCount", 4, typeof(MyLifeCount)), ("PowerOnCount", 5, typeof(MyPowerOnCount)),
            ("ProcessColorants", 6, typeof(MyProcessColorants)), ("SpotColorants", 7, typeof(MySpotColorants)),
            ("Status", 15, typeof(MyStatus))
        };

        private readonly IPAddress ipAddress;
        private readonly PrtStatus prtStatus;

        public Printer(IPAddress ipAddress, PrtStatus prtStatus)
        {
            this.ipAddress = ipAddress;
            this.prtStatus = prtStatus;
        }

        /// <summary>
        /// Reads the system group and then the Printer MIB's tables into the PrtStatus; false when
        /// the printer does not answer.
        /// </summary>
        public bool FetchSystemInfo()
        {
            var snmp = new SimpleSnmp(ipAddress.ToString(), 161, Settings.Default.SNMPCommunity,
                Settings.Default.QueryTimeout, Settings.Default.QueryRetries);

            for (int i = 0; i < SystemNames.Length; i++)
            {
                AsnType value = snmp.Get(SystemOid + "." + (i + 1) + ".0");
                if (value == null)
                {
                    return false;
                }
                prtStatus.AddKVToSystDict(SystemNames[i], value.ToString());
            }

            // Only the alerts of the severities kept in the settings.
            foreach (var row in ReadTable(snmp, "18.1.1", AlertColumns))
            {
                if (Settings.Default.AlertSeverities.Contains(row["SeverityLevel"].ToString()))
                {
                    AddRow(row, AlertColumns, prtStatus.AddKVToAlertDict);
                }
            }
            foreach (var row in ReadTable(snmp, "6.1.1", CoverColumns))
            {
                var cover = new Cover(row);
                prtStatus.AddKVToCoverDict("Description", cover.Description);
                prtStatus.AddKVToCoverDict("Status", cover.Status.ToString());
            }
            foreach (var row in ReadTable(snmp, "17.6.1", ConsoleColumns))
            {
                var light = new ConsoleLight(row);
                prtStatus.AddKVToConsoleDict("Description", light.Description);
                prtStatus.AddKVToConsoleDict("Color", light.ConsoleColor.ToString());
                prtStatus.AddKVToConsoleDict("OnTime", light.OnTime.ToString());
                prtStatus.AddKVToConsoleDict("OffTime", light.OffTime.ToString());
            }
            AddTable(snmp, "8.2.1", InputColumns, prtStatus.AddKVToInputDict);
            AddTable(snmp, "9.2.1", OutputColumns, prtStatus.AddKVToOutputDict);
            AddTable(snmp, "11.1.1", SupplyColumns, prtStatus.AddKVToSuppliesDict);
            AddTable(snmp, "10.2.1", MarkerColumns, prtStatus.AddKVToMarkerDict);
            return true;
        }

        private static void AddTable(SimpleSnmp snmp, string sEntry, (string Name, int Column, Type Enum)[] columns, Action<string, string> add)
        {
            foreach (var row in ReadTable(snmp, sEntry, columns))
            {
                AddRow(row, columns, add);
            }
        }

        /// <summary>
        /// Adds a row's columns in the order given, an enum column by the name of its value (a value
        /// the enum does not name shows as its number).
        /// </summary>
        private static void AddRow(Dictionary<string, AsnType> row, (string Name, int Column, Type Enum)[] columns, Action<string, string> add)
        {
            foreach (var column in columns)
            {
                AsnType value;
                if (row.TryGetValue(column.Name, out value))
                {
                    add(column.Name, column.Enum == null ? value.ToString() : Enum.ToObject(column.Enum, value.ToInt()).ToString());
                }
            }
        }

        /// <summary>
        /// Walks a table entry (under the Printer MIB) and gives its rows in order, each row's
        /// columns by name. A value's name is entry.column.index; the rows are the indexes.
        /// </summary>
        private static List<Dictionary<string, AsnType>> ReadTable(SimpleSnmp snmp, string sEntry, (string Name, int Column, Type Enum)[] columns)
        {
            string sRoot = PrinterMibOid + "." + sEntry;
            var rows = new List<Dictionary<string, AsnType>>();
            var byIndex = new Dictionary<string, Dictionary<string, AsnType>>();
            Dictionary<Oid, AsnType> values = snmp.Walk(SnmpVersion.Ver2, sRoot);
            if (values == null)
            {
                return rows;
            }
            foreach (KeyValuePair<Oid, AsnType> kv in values)
            {
                string[] parts = kv.Key.ToString().Substring(sRoot.Length + 1).Split(new[] { '.' }, 2);
                var column = columns.FirstOrDefault(c => c.Column.ToString() == parts[0]);
                if (column.Name == null || parts.Length < 2)
                {
                    continue;
                }
                Dictionary<string, AsnType> row;
                if (!byIndex.TryGetValue(parts[1], out row))
                {
                    row = new Dictionary<string, AsnType>();
                    byIndex.Add(parts[1], row);
                    rows.Add(row);
                }
                row[column.Name] = kv.Value;
            }
            return rows;
        }
    }
}
