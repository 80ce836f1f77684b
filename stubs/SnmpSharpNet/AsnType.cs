// Stands in for the SnmpSharpNet library's value types (not served by NuGet here): the SNMP
// values a printer answers with, decoded from their BER contents (RFC 1157, RFC 3416).
using System;
using System.Linq;
using System.Text;

namespace SnmpSharpNet
{
    public enum SnmpVersion
    {
        Ver1 = 0,
        Ver2 = 1
    }

    /// <summary>A value of a variable binding; ToString gives it as text.</summary>
    public abstract class AsnType
    {
        internal static AsnType Decode(byte tag, byte[] content)
        {
            switch (tag)
            {
                case 0x02: return new Integer32(content);
                case 0x06: return new Oid(content);
                case 0x41: // Counter32
                case 0x42: // Gauge32
                case 0x43: // TimeTicks
                    return new UInteger32(content);
                case 0x05: // NULL
                case 0x80: // noSuchObject
                case 0x81: // noSuchInstance
                case 0x82: // endOfMibView
                    return new Null(tag);
                default: return new OctetString(content);
            }
        }
    }

    public class Integer32 : AsnType
    {
        public Integer32(byte[] content)
        {
            long value = (content.Length > 0 && content[0] >= 0x80) ? -1 : 0;
            foreach (byte b in content) value = (value << 8) | b;
            Value = (int)value;
        }

        public int Value { get; }

        public override string ToString() => Value.ToString();
    }

    /// <summary>Counter32, Gauge32 and TimeTicks (hundredths of a second): unsigned numbers.</summary>
    public class UInteger32 : AsnType
    {
        public UInteger32(byte[] content)
        {
            foreach (byte b in content) Value = (Value << 8) | b;
        }

        public uint Value { get; }

        public override string ToString() => Value.ToString();
    }

    /// <summary>
    /// Text when every byte is ASCII; otherwise its bytes as upper-case hex pairs split by spaces.
    /// </summary>
    public class OctetString : AsnType
    {
        private readonly byte[] data;

        public OctetString(byte[] content)
        {
            data = content;
        }

        public override string ToString()
        {
            if (data.Any(b => b > 0x7F)) return string.Join(" ", data.Select(b => b.ToString("X2")));
            return Encoding.ASCII.GetString(data);
        }
    }

    /// <summary>NULL, and the exceptions of RFC 3416 that stand in a variable binding's value.</summary>
    public class Null : AsnType
    {
        private readonly byte tag;

        public Null(byte tag)
        {
            this.tag = tag;
        }

        /// <summary>True for endOfMibView: a walk ends there.</summary>
        public bool IsEndOfMibView => tag == 0x82;

        public override string ToString()
        {
            switch (tag)
            {
                case 0x80: return "noSuchObject";
                case 0x81: return "noSuchInstance";
                case 0x82: return "endOfMibView";
                default: return "Null";
            }
        }
    }

    /// <summary>An object identifier, equal and hashed by its arcs, printed dotted.</summary>
    public class Oid : AsnType
    {
        private readonly uint[] arcs;

        public Oid(string oid)
        {
            arcs = oid.Trim('.').Split('.').Select(uint.Parse).ToArray();
        }

        internal Oid(byte[] content)
        {
            var values = new System.Collections.Generic.List<uint>();
            uint value = 0;
            foreach (byte b in content)
            {
                value = (value << 7) | (uint)(b & 0x7F);
                if (b < 0x80)
                {
                    if (values.Count == 0)
                    {
                        // The first subidentifier holds the first two arcs: 40 * first + second.
                        uint first = Math.Min(value / 40, 2);
                        values.Add(first);
                        value -= first * 40;
                    }
                    values.Add(value);
                    value = 0;
                }
            }
            arcs = values.ToArray();
        }

        /// <summary>The BER contents: the subidentifiers in base 128, high bit set on all but the last byte.</summary>
        internal byte[] Encode()
        {
            var bytes = new System.Collections.Generic.List<byte>();
            for (int i = 1; i < arcs.Length; i++)
            {
                uint value = i == 1 ? arcs[0] * 40 + arcs[1] : arcs[i];
                int at = bytes.Count;
                bytes.Add((byte)(value & 0x7F));
                for (value >>= 7; value > 0; value >>= 7) bytes.Insert(at, (byte)(0x80 | (value & 0x7F)));
            }
            return bytes.ToArray();
        }

        public override bool Equals(object obj) => obj is Oid other && arcs.SequenceEqual(other.arcs);

        public override int GetHashCode() => ToString().GetHashCode();

        public override string ToString() => string.Join(".", arcs);
    }
}
