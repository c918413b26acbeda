/*
 * Represents one SNMP variable binding, an OID paired with a value, and converts it to and from an
 * encoded sequence. Encode writes a sequence header sized for the OID and value encodings and
 * returns the bytes written. Decode reads the same layout back from a reader while tracking the
 * caller's remaining byte budget.
 */
namespace Zentevik.Platform
{
    using System.IO;

    public class SnmpVarBind
    {
        private SnmpOid _oid;

        private SnmpValue _value;

        public SnmpVarBind()
        {
            _oid = new SnmpOid();
            _value = new SnmpValue();
        }

        public SnmpVarBind(string oid)
        {
            _oid = new SnmpOid(oid);
            _value = new SnmpValue();
        }

        public SnmpVarBind(string oid, SnmpValue value)
        {
            _oid = new SnmpOid(oid);
            _value = new SnmpValue(value);
        }

        public SnmpVarBind(int[] oid)
        {
            _oid = new SnmpOid(oid);
            _value = new SnmpValue();
        }

        public SnmpVarBind(int[] oid, SnmpValue value)
        {
            _oid = new SnmpOid(oid);
            _value = new SnmpValue(value);
        }

        public SnmpOid Oid
        {
            get
            {
                return _oid;
            }
        }

        public string OidString
        {
            get
            {
                return _oid.ToString();
            }
        }

        public byte[] RawValue
        {
            get
            {
                return _value.RawValue;
            }
        }

        public string Value
        {
            get
            {
                return _value.ToString();
            }
        }

        public SnmpValue SnmpValue
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        public byte[] Encode(ref ushort length)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
                {
                    byte[] array = _oid.Encode();
                    byte[] array2 = _value.Encode();
                    ushort num = (ushort)(array.Length + array2.Length);
                    // The header carries the combined OID and value length, so both are encoded
                    // before anything is written.
                    new SnmpGetMessageParser().WriteHeader(binaryWriter, SnmpDefinitions.SnmpSequence, num);
                    binaryWriter.Write(array, 0, array.Length);
                    binaryWriter.Write(array2, 0, array2.Length);
                    // GetBuffer returns the whole internal buffer, which can be longer than the
                    // data; callers must use only the first length bytes.
                    length = (ushort)memoryStream.Position;
                    return memoryStream.GetBuffer();
                }
            }
        }

        /// <summary>
        /// Two counters are kept: remainingBytes is the caller's budget across the whole message,
        /// and num counts the bytes left inside this sequence. Returning false can leave the reader
        /// part-way through the data.
        /// </summary>
        public bool Decode(BinaryReader reader, ref int remainingBytes)
        {
            ushort num = 0;
            byte b = 0;
            SnmpGetMessageParser parser = new SnmpGetMessageParser();
            parser.ReadHeader(reader, out b, ref remainingBytes, ref num);
            if ((int)b != SnmpDefinitions.SnmpSequence)
            {
                return false;
            }
            if (num > 0 && remainingBytes >= (int)num)
            {
                byte b2 = reader.ReadByte();
                if ((int)b2 != SnmpDefinitions.SnmpObjectIdentifier)
                {
                    return false;
                }
                remainingBytes--;
                num -= 1;
                byte b3 = reader.ReadByte();
                // Only a single-byte short-form OID length below the high bit is accepted;
                // long-form lengths are rejected.
                if (b3 >= SnmpDefinitions.SnmpByteHighBit)
                {
                    return false;
                }
                remainingBytes--;
                num -= 1;
                if (b3 > 0 && num >= (int)b3)
                {
                    _oid.Decode(reader.ReadBytes(b3));
                }
                // Example: a sequence of 12 bytes with a 5-byte OID leaves num at 12 - 2 - 5 = 5,
                // and those 5 bytes are decoded as the value.
                remainingBytes -= (int)b3;
                num -= (ushort)b3;
                if (remainingBytes >= (int)num && num > 0)
                {
                    // A new SnmpValue replaces the existing one rather than decoding into it.
                    _value = new SnmpValue();
                    _value.Decode(reader.ReadBytes(num));
                    remainingBytes -= (int)num;
                    return true;
                }
            }
            return false;
        }

        public int GetIndexInTable(SnmpVarBind vb)
        {
            int result = -1;
            int[] oidIndex;
            // The index is taken from the first element of the array produced by _oid.Compare, but
            // only when Compare returns 1; otherwise the result stays -1.
            if (_oid.Compare(vb.Oid, out oidIndex) == 1)
            {
                result = oidIndex[0];
            }
            return result;
        }
    }
}
