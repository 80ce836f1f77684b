using System.Web.Services;
using System.Web.Services.Protocols;

namespace PrinterCountersListener.SRVHosts
{
    /// <summary>
    /// The proxy of the hosts web service (hosts.asmx): a SOAP client at Url.
    /// </summary>
    [WebServiceBinding(Name = "HostsSoap", Namespace = "http://tempuri.org/")]
    public partial class Hosts : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://tempuri.org/GetHosts", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/")]
        public Host[] GetHosts()
        {
            object[] results = this.Invoke("GetHosts", new object[0]);
            return ((Host[])(results[0]));
        }
    }
}
