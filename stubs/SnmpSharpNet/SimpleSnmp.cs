// Stands in for the SnmpSharpNet library's SimpleSnmp (not served by NuGet here): an SNMP v1/v2c
// client over UDP, its messages BER-encoded as RFC 1157 and RFC 3416 set them out.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SnmpSharpNet
{
    public class SimpleSnmp
    {
        private const byte GetRequest = 0xA0, GetNextRequest = 0xA1, Response = 0xA2;
        private static int nextRequestId = Environment.TickCount & 0xFFFF;

        private readonly IPEndPoint peer;
        private readonly string community;
        private readonly int timeout;
        private readonly int retries;

        /// <summary>The agent at peer:port; each request waits timeout ms and is sent again retries times.</summary>
        public SimpleSnmp(string peerName, int peerPort, string community, int timeout, int retries)
        {
            peer = new IPEndPoint(IPAddress.Parse(peerName), peerPort);
            this.community = community;
            this.timeout = timeout;
            this.retries = retries;
        }

        /// <summary>The values of the OIDs, or null when nothing answers or the agent answers an error.</summary>
        public Dictionary<Oid, AsnType> Get(SnmpVersion version, string[] oids)
        {
            int errorStatus;
            Dictionary<Oid, AsnType> result = Request(version, GetRequest, oids, out errorStatus);
            return errorStatus == 0 ? result : null;
        }

        /// <summary>
        /// Every value under rootOid in the agent's order, asked one GetNextRequest at a time; null
        /// when nothing answers.
        /// </summary>
        public Dictionary<Oid, AsnType> Walk(SnmpVersion version, string rootOid)
        {
            var result = new Dictionary<Oid, AsnType>();
            string prefix = new Oid(rootOid) + ".";
            string next = rootOid;
            while (true)
            {
                int errorStatus;
                Dictionary<Oid, AsnType> answer = Request(version, GetNextRequest, new[] { next }, out errorStatus);
                if (answer == null) return null;
                // v1 ends with noSuchName, v2c with endOfMibView or the first name past the root.
                if (errorStatus != 0 || answer.Count != 1) break;
                KeyValuePair<Oid, AsnType> vb = answer.First();
                if ((vb.Value as Null)?.IsEndOfMibView == true || !vb.Key.ToString().StartsWith(prefix) || result.ContainsKey(vb.Key)) break;
                result.Add(vb.Key, vb.Value);
                next = vb.Key.ToString();
            }
            return result;
        }

        private Dictionary<Oid, AsnType> Request(SnmpVersion version, byte pduType, string[] oids, out int errorStatus)
        {
            int requestId = Interlocked.Increment(ref nextRequestId);
            byte[][] varbinds = oids.Select(o => Tlv(0x30, Tlv(0x06, new Oid(o).Encode()), Tlv(0x05))).ToArray();
            byte[] message = Tlv(0x30, Integer((int)version), Tlv(0x04, Encoding.ASCII.GetBytes(community)),
                Tlv(pduType, Integer(requestId), Integer(0), Integer(0), Tlv(0x30, varbinds)));

            errorStatus = 0;
            using (var udp = new UdpClient(peer.AddressFamily))
            {
                udp.Client.ReceiveTimeout = timeout;
                udp.Connect(peer);
                for (int attempt = 0; attempt <= retries; attempt++)
                {
                    try
                    {
                        udp.Send(message, message.Length);
                        IPEndPoint from = null;
                        Dictionary<Oid, AsnType> result = Parse(udp.Receive(ref from), requestId, out errorStatus);
                        if (result != null) return result;
                    }
                    catch (SocketException)
                    {
                        // No answer in time, or the port is closed: send again.
                    }
                }
            }
            return null;
        }

        /// <summary>The variable bindings of the Response to requestId, or null for any other packet.</summary>
        private static Dictionary<Oid, AsnType> Parse(byte[] packet, int requestId, out int errorStatus)
        {
            errorStatus = 0;
            try
            {
                int pos = 0;
                byte tag;
                byte[] message = Read(packet, ref pos, out tag);
                pos = 0;
                Read(message, ref pos, out tag); // version
                Read(message, ref pos, out tag); // community
                byte[] pdu = Read(message, ref pos, out tag);
                if (tag != Response) return null;
                pos = 0;
                if (new Integer32(Read(pdu, ref pos, out tag)).Value != requestId) return null;
                errorStatus = new Integer32(Read(pdu, ref pos, out tag)).Value;
                Read(pdu, ref pos, out tag); // error-index
                byte[] list = Read(pdu, ref pos, out tag);
                var result = new Dictionary<Oid, AsnType>();
                for (int at = 0; at < list.Length;)
                {
                    byte[] varbind = Read(list, ref at, out tag);
                    int vpos = 0;
                    var name = new Oid(Read(varbind, ref vpos, out tag));
                    byte[] value = Read(varbind, ref vpos, out tag);
                    result[name] = AsnType.Decode(tag, value);
                }
                return result;
            }
            catch (IndexOutOfRangeException)
            {
                return null; // not a whole SNMP message
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>Reads one BER tag-length-value at pos and gives its contents.</summary>
        private static byte[] Read(byte[] data, ref int pos, out byte tag)
        {
            tag = data[pos++];
            int length = data[pos++];
            if (length >= 0x80)
            {
                int count = length & 0x7F;
                for (length = 0; count > 0; count--) length = (length << 8) | data[pos++];
            }
            byte[] content = new byte[length];
            Array.Copy(data, pos, content, 0, length);
            pos += length;
            return content;
        }

        /// <summary>A BER tag-length-value with a definite length (short or long form).</summary>
        private static byte[] Tlv(byte tag, params byte[][] parts)
        {
            int length = parts.Sum(p => p.Length);
            var bytes = new List<byte> { tag };
            if (length < 0x80)
            {
                bytes.Add((byte)length);
            }
            else
            {
                var size = new List<byte>();
                for (int n = length; n > 0; n >>= 8) size.Insert(0, (byte)n);
                bytes.Add((byte)(0x80 | size.Count));
                bytes.AddRange(size);
            }
            foreach (byte[] part in parts) bytes.AddRange(part);
            return bytes.ToArray();
        }

        /// <summary>An INTEGER in the fewest two's complement bytes.</summary>
        private static byte[] Integer(int value)
        {
            byte[] bytes = BitConverter.GetBytes(value).Reverse().ToArray();
            int skip = 0;
            while (skip < 3 && ((bytes[skip] == 0 && bytes[skip + 1] < 0x80) || (bytes[skip] == 0xFF && bytes[skip + 1] >= 0x80))) skip++;
            return Tlv(0x02, bytes.Skip(skip).ToArray());
        }
    }
}
