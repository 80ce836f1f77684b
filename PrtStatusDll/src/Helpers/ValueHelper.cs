using System.Net;

namespace PrtStatusDll.Helpers
{
    public static class ValueHelper
    {
        /// <summary>
        /// Parses a printer address written as an IP address; false, and a null address, for
        /// anything else.
        /// </summary>
        public static bool TryIPAddress(string sValue, out IPAddress ipAddress)
        {
            return IPAddress.TryParse(sValue, out ipAddress);
        }
    }
}
