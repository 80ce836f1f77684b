/*
 * Converts IPv4 addresses to and from unsigned integers, reads SNMP values as integers, removes
 * matching entries from observable collections and fetches a single OID with an SNMP v2 request.
 */
using System;
using System.Net;
using System.Linq;
using SnmpSharpNet;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace PrtStatusDll
{
    internal static class Extensions
    {
        public static uint ToUInt(this IPAddress ipAddress)
        {
            var bytes = ipAddress.GetAddressBytes().Reverse().ToArray();
            return BitConverter.ToUInt32(bytes, 0);
        }

        public static IPAddress ToIPAddress(this uint ipInt)
        {
            // Inverse of ToUInt: 0xC0A8010A becomes 192.168.1.10.
            var bytes = BitConverter.GetBytes(ipInt);
            Array.Reverse(bytes);
            return new IPAddress(bytes);
        }

        public static int ToInt(this AsnType value)
        {
            var i = 0;
            // -2 marks a value whose text is not an integer.
            return Int32.TryParse(value.ToString(), out i) ? i : -2;
        }

        public static int RemoveAll<T>(this ObservableCollection<T> coll, Func<T, bool> condition)
        {
            // Matches are copied first so that the collection is not changed while Where still
            // enumerates it.
            List<T> itemsToRemove = coll.Where(condition).ToList();
            foreach (T item in itemsToRemove)
                coll.Remove(item);
            return itemsToRemove.Count;
        }

        public static int RemoveAll<TKey, TVal>(this ObservableDictionary<TKey, TVal> dict, Func<KeyValuePair<TKey, TVal>, bool> condition)
        {
            List<KeyValuePair<TKey, TVal>> itemsToRemove = dict.Where(condition).ToList();
            foreach (var itemKeyVal in itemsToRemove)
                dict.Remove(itemKeyVal.Key);
            return itemsToRemove.Count;
        }

        public static AsnType Get(this SimpleSnmp snmp, string oid)
        {
            AsnType aValue = null;
            Oid tId = new Oid(oid);
            if (tId != null)
            {
                string[] aOids = { oid };
                // Returns null when the request yields no result.
                var result = snmp.Get(SnmpVersion.Ver2, aOids);
                if (result != null) aValue = result[tId];
            }
            return aValue;
        }

    }
}
