/*
 * Reads one counter value from a parsed HTML document by element id and records whether that
 * element existed. The HTML constructor may rewrite the id for he-IL, looks up the element, and
 * stores its inner text with commas removed. It stores "0" when the element is missing, has empty
 * text, or the lookup throws. ToString returns the stored value and IsFound reports whether the
 * lookup succeeded.
 */
using System;
using System.Linq;

namespace CollectCounters
{
    public class UsageNode
    {
        public string ID { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Only the HTML constructor sets this to true, and only when the element is found.
        /// </summary>
        private bool isFound = false;

        private bool isHebrew = false;

        public UsageNode()
        {
            isFound = false;
            isHebrew = false;
            ID = "";
            Value = "";
        }

        public UsageNode(string id, bool onlyID)
        {
            if (onlyID)
            {
                isFound = false;
                isHebrew = false;
                ID = id;
                Value = "";
            }
            else
            {
                isFound = false;
                isHebrew = false;
                ID = id;
                Value = "";
            }
        }

        public UsageNode(string lang)
        {
            isFound = false;
            // Only the exact string "he-IL" counts; any other language code leaves this false.
            isHebrew = (lang == "he-IL");
            ID = "";
            Value = "";
        }

        public UsageNode(HtmlAgilityPack.HtmlDocument htmlDoc, string lang, string id)
        {
            isFound = false;
            isHebrew = (lang == "he-IL");
            Value = "";

            if (isHebrew)
            {
                // Print is checked before Copy, so an id containing both has every Print replaced
                // and its Copy left untouched.
                if (id.Contains("Print"))
                {
                    ID = id.Replace("Print", "הדפס");
                }
                else if (id.Contains("Copy"))
                {
                    ID = id.Replace("Copy", "העתק");
                }
                else
                {
                    ID = id;
                }
            }
            else
            {
                ID = id;
            }

            try
            {
                HtmlAgilityPack.HtmlNode node = htmlDoc.GetElementbyId(ID);
                if (node != null)
                {
                    isFound = true;
                    // Empty text becomes "0"; with the commas removed next, "1,234" is stored as
                    // "1234".
                    Value = (node.InnerText.Length > 0) ? node.InnerText : "0";
                    Value = Value.Replace(",", "");
                }
                else
                {
                    isFound = false;
                    Value = "0";
                }
            }
            catch (Exception)
            {
                isFound = false;
                Value = "0";
            }
        }

        public bool IsFound()
        {
            return isFound;
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
