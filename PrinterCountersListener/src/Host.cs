/*
 * Pairs a host name with its IP address as two plain strings; neither is validated.
 */
namespace PrinterCountersListener.SRVHosts
{
    public class Host
    {
        public string HostName { get; set; }
        public string HostIPaddress { get; set; }
    }
}
