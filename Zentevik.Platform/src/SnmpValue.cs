using System;
using System.Globalization;
using System.Net;
using System.Text;

namespace Zentevik.Platform
{
    /// <summary>
    /// One BER-encoded SNMP value: its tag (ValueType) and its content bytes (RawValue). A new
    /// value is NULL, which is what requests carry in their varbinds.
    /// </summary>
    public class SnmpValue
    {
        private byte _valueType = SnmpDefinitions.SnmpNullType;
        private byte[] _rawValue = Array.Empty<byte>();

        public SnmpValue()
        {
        }

        /// <summary>
        /// An INTEGER in the fewest two's-complement bytes, most significant first.
        /// </summary>
        public SnmpValue(int value)
        {
            _valueType = SnmpDefinitions.SnmpIntegerType;
            byte[] bytes = new byte[SnmpDefinitions.SnmpIntLength];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (byte)(value >> (24 - (8 * i)));
            }
            // A leading byte may go while the next byte still carries the same sign.
            int start = 0;
            while (start < bytes.Length - 1 &&
                   ((bytes[start] == 0x00 && (bytes[start + 1] & 0x80) == 0) ||
                    (bytes[start] == 0xFF && (bytes[start + 1] & 0x80) != 0)))
            {
                start++;
            }
            _rawValue = new byte[bytes.Length - start];
            Buffer.BlockCopy(bytes, start, _rawValue, 0, _rawValue.Length);
        }

        public SnmpValue(SnmpValue value)
        {
            _valueType = value._valueType;
            _rawValue = (byte[])value._rawValue.Clone();
        }

        /// <summary>
        /// The BER tag, e.g. SnmpDefinitions.SnmpIntegerType or SnmpDefinitions.SnmpEndOfMib.
        /// </summary>
        public byte ValueType
        {
            get
            {
                return _valueType;
            }
        }

        public byte[] RawValue
        {
            get
            {
                return _rawValue;
            }
        }

        /// <summary>
        /// BER length bytes: the short form below 128, else 0x81 or 0x82 and one or two length
        /// bytes, the forms SnmpGetMessageParser.ReadHeader reads.
        /// </summary>
        public byte[] EncodeValueLength(int length)
        {
            if (length < SnmpDefinitions.SnmpByteHighBit)
            {
                return new byte[] { (byte)length };
            }
            if (length <= SnmpDefinitions.SnmpByteMaxValue)
            {
                return new byte[] { 0x81, (byte)length };
            }
            return new byte[] { 0x82, (byte)(length >> 8), (byte)length };
        }

        /// <summary>
        /// Tag, length and content.
        /// </summary>
        public byte[] Encode()
        {
            byte[] length = EncodeValueLength(_rawValue.Length);
            byte[] buff = new byte[1 + length.Length + _rawValue.Length];
            buff[0] = _valueType;
            Buffer.BlockCopy(length, 0, buff, 1, length.Length);
            Buffer.BlockCopy(_rawValue, 0, buff, 1 + length.Length, _rawValue.Length);
            return buff;
        }

        /// <summary>
        /// Reads one tag, length and content, as Encode writes them. A content shorter than its
        /// length keeps the bytes there are.
        /// </summary>
        public void Decode(byte[] buff)
        {
            if (buff.Length < 2)
            {
                return;
            }
            int offset = 2;
            int length = buff[1];
            if ((length & SnmpDefinitions.SnmpByteHighBit) != 0)
            {
                int lengthLength = length & ~SnmpDefinitions.SnmpByteHighBit;
                length = 0;
                for (int i = 0; i < lengthLength && offset < buff.Length; i++)
                {
                    length = (length << 8) | buff[offset++];
                }
            }
            length = Math.Min(length, buff.Length - offset);
            _valueType = buff[0];
            _rawValue = new byte[length];
            Buffer.BlockCopy(buff, offset, _rawValue, 0, length);
        }

        /// <summary>
        /// The value as text: numbers in decimal, an OCTET STRING as ASCII, an OID and an
        /// IpAddress dotted, NULL as empty; exceptions and unknown tags give "?".
        /// </summary>
        public override string ToString()
        {
            switch (_valueType)
            {
                case SnmpDefinitions.SnmpIntegerType:
                    // Sign-extended from the first content byte.
                    long value = (_rawValue.Length > 0 && (_rawValue[0] & 0x80) != 0) ? -1 : 0;
                    foreach (byte b in _rawValue)
                    {
                        value = (value << 8) | b;
                    }
                    return value.ToString(CultureInfo.InvariantCulture);
                case SnmpDefinitions.SnmpStringType:
                    return Encoding.ASCII.GetString(_rawValue);
                case SnmpDefinitions.SnmpNullType:
                    return string.Empty;
                case SnmpDefinitions.SnmpOidType:
                    SnmpOid oid = new SnmpOid();
                    oid.Decode(_rawValue);
                    return oid.ToString();
                case SnmpDefinitions.SnmpIpAddressType:
                    if (_rawValue.Length != 4)
                    {
                        return SnmpDefinitions.SnmpUnknownValueString;
                    }
                    return new IPAddress(_rawValue).ToString();
                case SnmpDefinitions.SnmpCounterType:
                case SnmpDefinitions.SnmpGaugeType:
                case SnmpDefinitions.SnmpTimeTicksType:
                case SnmpDefinitions.SnmpCounter64Type:
                    ulong unsignedValue = 0;
                    foreach (byte b in _rawValue)
                    {
                        unsignedValue = (unsignedValue << 8) | b;
                    }
                    return unsignedValue.ToString(CultureInfo.InvariantCulture);
                default:
                    return SnmpDefinitions.SnmpUnknownValueString;
            }
        }
    }
}
