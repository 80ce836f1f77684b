/*
 * Holds the status data for one printer, identified by an IP address string, as eight growable
 * arrays of key/value string pairs: alerts, console lights, covers, inputs, outputs, markers,
 * supplies and system. GetStatus parses the stored address, builds a Printer and hands it this
 * object, then reports whether FetchSystemInfo succeeded. Entries are added through the public
 * AddKVTo... methods, and callers read them back through the matching array properties.
 * Configuration is read once per process, in the first constructor call.
 */
using System;
using PrtStatusDll;
using PrtStatusDll.Properties;
using PrtStatusDll.Helpers;
using System.Collections.Generic;
using System.Net;
using PrtStatusDll.Printers;

namespace PrtStatusDll
{
    public class PrtStatus
    {
        /// <summary>
        /// This flag is static, so all instances share it. The first constructor call reads the
        /// config and sets the flag, and later instances skip the read.
        /// </summary>
        static bool bCommonInit = false;

        public enum DictType
        {
            DICT_ALERT = 0,
            DICT_COVER,
            DICT_CONSOLE,
            DICT_INPUT,
            DICT_OUTPUT,
            DICT_MARKER_SUPPLY,
            DICT_MARKER
        };

        /// <summary>
        /// A plain key/value pair. A default-constructed instance has null Key and Val.
        /// </summary>
        public struct stDict
        {
            public string Key;
            public string Val;
        }

        private stDict[] DictPrtAlertArray;
        /// <summary>
        /// A scratch list that every AddTo... helper reuses. Each add reassigns it, so it keeps no
        /// meaningful state between calls.
        /// </summary>
        private List<stDict> DictList;

        private string myPrtIpAddr = "";

        /// <summary>
        /// All eight arrays start empty, so every getter returns a zero-length array before
        /// anything is added, never null. The address is only stored here and is first checked in
        /// GetStatus.
        /// </summary>
        public PrtStatus(string sPrtIpAddr)
        {
            DictPrtAlertArray = new stDict[0];
            DictConsoleLightArray = new stDict[0];
            DictCoverArray = new stDict[0];
            DictInputArray = new stDict[0];
            DictMarkerSuppliesArray = new stDict[0];
            DictOutputArray = new stDict[0];
            DictPrtMarkerArray = new stDict[0];
            DictSystArray = new stDict[0];

            myPrtIpAddr = sPrtIpAddr;

            if (!bCommonInit)
            {
                Common.ReadConfigIni();
                bCommonInit = true;
            }

            Common.AddToLog(string.Format("PrtStatus contructor called with {0}", sPrtIpAddr));
        }

        /// <summary>
        /// Returns true only when the address parses and FetchSystemInfo reports success. An
        /// unparsable address returns false without creating a Printer.
        /// </summary>
        public bool GetStatus()
        {
            bool bResult = false;

            Common.AddToLog("GetStatus called");

            IPAddress ipAddress;
            if (ValueHelper.TryIPAddress(myPrtIpAddr, out ipAddress))
            {
                Common.AddToLog("Checking IP address");

                // The Printer receives this instance along with the address.
                Printer printer = new Printer(ipAddress, this);
                if (printer.FetchSystemInfo())
                {
                    Common.AddToLog("Fetch system info succeeded");
                    bResult = true;
                }
                else
                {
                    Common.AddToLog("Fetch system info failed. Check printer IP address or SNMP community");
                }
            }

            return bResult;
        }

        /// <summary>
        /// Copies the current array into a list, appends, and stores a new array. For example, two
        /// existing entries become a three-entry array. Insertion order is kept and duplicate keys
        /// are not merged, so each add costs time proportional to the current length.
        /// </summary>
        private void AddToAlertDict(stDict newDict)
        {
            DictList = new List<stDict>(DictPrtAlertArray);
            DictList.Add(newDict);
            DictPrtAlertArray = DictList.ToArray();
        }

        /// <summary>
        /// Wraps the pair in an stDict and appends it. Null key or value strings are stored as
        /// given.
        /// </summary>
        public void AddKVToAlertDict(string sKey, string sValue)
        {
            stDict newDict = new stDict();

            newDict.Key = sKey;
            newDict.Val = sValue;

            AddToAlertDict(newDict);
        }

        /// <summary>
        /// Returns the stored array itself, so writing to its elements changes this object's data.
        /// An array fetched earlier does not show later adds, because each add swaps in a new
        /// array.
        /// </summary>
        public stDict[] Alert
        {
            get { return DictPrtAlertArray; }
        }

        /// <summary>
        /// Console-light entries, filled only through AddKVToConsoleDict. The getter for these is
        /// named Console.
        /// </summary>
        private stDict[] DictConsoleLightArray;

        private void AddToConsoleLightDict(stDict newDict)
        {
            DictList = new List<stDict>(DictConsoleLightArray);
            DictList.Add(newDict);
            DictConsoleLightArray = DictList.ToArray();
        }

        public void AddKVToConsoleDict(string sKey, string sValue)
        {
            stDict newDict = new stDict();

            newDict.Key = sKey;
            newDict.Val = sValue;

            AddToConsoleLightDict(newDict);
        }

        public stDict[] Console
        {
            get { return DictConsoleLightArray; }
        }

        private stDict[] DictCoverArray;

        private void AddToCoverDict(stDict newDict)
        {
            DictList = new List<stDict>(DictCoverArray);
            DictList.Add(newDict);
            DictCoverArray = DictList.ToArray();
        }

        public void AddKVToCoverDict(string sKey, string sValue)
        {
            stDict newDict = new stDict();

            newDict.Key = sKey;
            newDict.Val = sValue;

            AddToCoverDict(newDict);
        }

        public stDict[] Cover
        {
            get { return DictCoverArray; }
        }

        private stDict[] DictInputArray;

        /// <summary>
        /// Uses the same copy-append-replace step as the alert array, so input entries keep their
        /// insertion order.
        /// </summary>
        private void AddToInputDict(stDict newDict)
        {
            DictList = new List<stDict>(DictInputArray);
            DictList.Add(newDict);
            DictInputArray = DictList.ToArray();
        }

        public void AddKVToInputDict(string sKey, string sValue)
        {
            stDict newDict = new stDict();
            newDict.Key = sKey;
            newDict.Val = sValue;

            AddToInputDict(newDict);
        }

        public stDict[] Input
        {
            get { return DictInputArray; }
        }

        private stDict[] DictOutputArray;

        private void AddToOutputDict(stDict newDict)
        {
            DictList = new List<stDict>(DictOutputArray);
            DictList.Add(newDict);
            DictOutputArray = DictList.ToArray();
        }

        public void AddKVToOutputDict(string sKey, string sValue)
        {
            stDict newDict = new stDict();

            newDict.Key = sKey;
            newDict.Val = sValue;

            AddToOutputDict(newDict);
        }

        public stDict[] Output
        {
            get { return DictOutputArray; }
        }

        private stDict[] DictPrtMarkerArray;

        private void AddToMarkerDict(stDict newDict)
        {
            DictList = new List<stDict>(DictPrtMarkerArray);
            DictList.Add(newDict);
            DictPrtMarkerArray = DictList.ToArray();
        }

        public void AddKVToMarkerDict(string sKey, string sValue)
        {
            stDict newDict = new stDict();

            newDict.Key = sKey;
            newDict.Val = sValue;

            AddToMarkerDict(newDict);
        }

        public stDict[] Marker
        {
            get { return DictPrtMarkerArray; }
        }

        private stDict[] DictMarkerSuppliesArray;

        /// <summary>
        /// The supply entries appear through the Supply property, not a property named after the
        /// field.
        /// </summary>
        private void AddToSuppliesDict(stDict newDict)
        {
            DictList = new List<stDict>(DictMarkerSuppliesArray);
            DictList.Add(newDict);
            DictMarkerSuppliesArray = DictList.ToArray();
        }

        public void AddKVToSuppliesDict(string sKey, string sValue)
        {
            stDict newDict = new stDict();
            newDict.Key = sKey;
            newDict.Val = sValue;

            AddToSuppliesDict(newDict);
        }

        public stDict[] Supply
        {
            get { return DictMarkerSuppliesArray; }
        }

        private stDict[] DictSystArray;

        /// <summary>
        /// System entries grow by one per AddKVToSystDict call. Like every other array here, they
        /// are never cleared or replaced by a fresh empty array after construction.
        /// </summary>
        private void AddToSystDict(stDict newDict)
        {
            DictList = new List<stDict>(DictSystArray);
            DictList.Add(newDict);
            DictSystArray = DictList.ToArray();
        }

        public void AddKVToSystDict(string sKey, string sValue)
        {
            stDict newDict = new stDict();

            newDict.Key = sKey;
            newDict.Val = sValue;

            AddToSystDict(newDict);
        }

        /// <summary>
        /// This property named System shadows the System namespace inside the class, so code here
        /// would need global::System to reach that namespace.
        /// </summary>
        public stDict[] System
        {
            get { return DictSystArray; }
        }
    }
}
