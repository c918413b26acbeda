/*
 * Holds an SNMP object identifier as an array of integer nodes and converts it to and from text
 * and BER bytes. Text is parsed and range-checked on construction, while Decode rebuilds the nodes
 * from BER content bytes without that check. Encode adds the tag and length to the packed nodes,
 * which use EncodeInt for each node after the second. The two Compare overloads test for equality
 * or a prefix match, and CreateNewChildNode returns a copy with one node appended.
 */
using System;
using System.Collections.Generic;

namespace Zentevik.Platform
{
    public class SnmpOid
    {
        /// <summary>
        /// Stays null when parsing fails or the parameterless constructor is used; OID then returns
        /// an empty array and ToString returns "0.0".
        /// </summary>
        private int[] _oid;

        private void Parse(string oid)
        {
            // A single character other than a digit or '.' rejects the whole string and leaves
            // _oid unset.
            foreach (var aChar in oid.ToCharArray())
            {
                if ((!char.IsNumber(aChar)) && (aChar != '.'))
                {
                    return;
                }
            }
            // A leading dot is dropped, so ".1.3.6" and "1.3.6" give the same nodes.
            if (oid[0] == '.')
            {
                oid = oid.Remove(0, 1);
            }
            string[] subNodes = oid.Split('.');
            if (subNodes.Length == 0)
            {
                return;
            }
            var value = new List<int>();
            foreach (var subNode in subNodes)
            {
                value.Add(Convert.ToInt32(subNode));
            }
            // The nodes are stored only if they pass the length and first/second node range
            // checks; otherwise _oid keeps its previous value.
            if (IsOidValid(value))
            {
                _oid = value.ToArray();
            }
        }

        /// <summary>
        /// Writes a node as base-128 digits, most significant first, with the high bit set on every
        /// byte except the last.
        /// </summary>
        private byte[] EncodeInt(int node)
        {
            byte[] encodeIntBytes;
            if (node < SnmpDefinitions.SnmpByteHighBit)
            {
                encodeIntBytes = new byte[] { (byte)node };

            }
            else
            {
                byte[] bytesTemp = new byte[5];
                int i = 0;
                // Collects seven-bit groups from least significant upward by clearing bit 7 of
                // byte 0 and shifting right by 7; for 300 this gives 0x2C then 0x02.
                for (int nodeTemp = node; nodeTemp != 0; nodeTemp = nodeTemp >> 7)
                {
                    byte[] tempBytes = BitConverter.GetBytes(nodeTemp);
                    byte temp = tempBytes[0];
                    if ((temp & 0x80) != 0)
                    {
                        temp = (byte)(temp & ~(1 << 7));
                    }
                    bytesTemp[i++] = temp;
                }
                encodeIntBytes = new byte[i];
                i--;
                int j = 0;
                // Reverses the groups and sets the continuation bit on all but the final one, so
                // 300 becomes 0x82 0x2C.
                for (; i > 0; i--)
                {
                    encodeIntBytes[j++] = (byte)(bytesTemp[i] | 0x80);
                }
                encodeIntBytes[j] = bytesTemp[i];
            }
            return encodeIntBytes;
        }

        private bool IsOidValid(List<int> list)
        {
            if (list.Count < SnmpDefinitions.SnmpOidMinimumLength)
            {
                return false;
            }
            if ((list[0] < 0) || (list[0] > SnmpDefinitions.SnmpOidFirstNodeMaxValue))
            {
                return false;
            }
            if ((list[1] < 0) || (list[1] > SnmpDefinitions.SnmpOidSecondNodeMaxValue))
            {
                return false;
            }
            return true;
        }

        private string FormatOidString(int[] oidArray)
        {
            if ((oidArray == null) || (oidArray.Length == 0))
            {
                return "0.0";
            }
            return string.Join('.'.ToString(), oidArray);
        }
        private byte[] EncodeNodes()
        {
            if ((_oid == null) || (_oid.Length == 0))
            {
                // With no nodes, the content is two zero bytes.
                return new byte[2];
            }
            int count = 0;
            byte[] oidBytes = new byte[SnmpDefinitions.SnmpOidMaxLength];
            // BER packs the first two nodes into one byte as first*40 + second; 1.3 becomes 43
            // (0x2B).
            oidBytes[count++] = (byte)((_oid[0] * 40) + _oid[1]);
            for (int i = 2; i < _oid.Length; i++)
            {
                byte[] tempBytes = EncodeInt(_oid[i]);
                Buffer.BlockCopy(tempBytes, 0, oidBytes, count, tempBytes.Length);
                count += tempBytes.Length;
            }
            var tempArray = new byte[count];
            Buffer.BlockCopy(oidBytes, 0, tempArray, 0, count);
            return tempArray;
        }

        public SnmpOid()
        {
        }

        public SnmpOid(string oidString)
        {
            Parse(oidString);
        }

        public SnmpOid(int[] oidArray)
        {
            if (oidArray != null)
            {
                _oid = new int[oidArray.Length];
                oidArray.CopyTo(_oid, 0);
            }
        }

        /// <summary>
        /// The copy gets its own array, and an empty source gives an empty one.
        /// </summary>
        public SnmpOid(SnmpOid oid)
        {
            _oid = new int[oid.OID.Length];
            oid.OID.CopyTo(_oid, 0);
        }

        public int[] OID
        {
            get
            {
                if (_oid != null)
                    return _oid;
                return Array.Empty<int>();
            }
        }

        public override string ToString()
        {
            return FormatOidString(_oid);
        }

        /// <summary>
        /// True only when this OID is set, the other is non-empty, both have the same length and
        /// every node matches.
        /// </summary>
        public bool Compare(SnmpOid oid)
        {
            bool ret = false;
            if (_oid != null)
            {
                int[] compOid = oid.OID;
                if ((compOid.Length != 0) && (compOid.Length == _oid.Length))
                {
                    ret = true;
                    for (int i = 0; i < _oid.Length; i++)
                    {
                        if (_oid[i] != compOid[i])
                        {
                            ret = false;
                            break;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Treats this OID as a prefix of oid. Returns -1 when it is not a prefix or either side is
        /// empty, 0 on an exact match, and otherwise the count of extra nodes, which are copied to
        /// subNodesIntArray. For 1.3.6 against 1.3.6.1.2 it returns 2 with {1, 2}.
        /// </summary>
        public int Compare(SnmpOid oid, out int[] subNodesIntArray)
        {
            int ret = -1;
            subNodesIntArray = null;
            if (_oid != null)
            {
                int[] compNodes = oid.OID;
                if ((compNodes.Length != 0) && (compNodes.Length >= _oid.Length))
                {
                    ret = 0;
                    for (int i = 0; i < _oid.Length; i++)
                    {
                        if (_oid[i] != compNodes[i])
                        {
                            ret = -1;
                            break;
                        }
                    }
                    if (ret != -1)
                    {
                        ret = compNodes.Length - _oid.Length;
                        if (ret > 0)
                        {
                            subNodesIntArray = new int[compNodes.Length - _oid.Length];
                            for (int i = _oid.Length; i < compNodes.Length; i++)
                                subNodesIntArray[i - _oid.Length] = compNodes[i];
                        }
                    }
                }
            }
            return ret;
        }

        public byte[] Encode()
        {
            byte[] temp = EncodeNodes();
            byte[] buff = new byte[temp.Length + 2];
            byte i = 0;
            buff[i++] = 6;
            buff[i++] = (byte)temp.Length;
            Buffer.BlockCopy(temp, 0, buff, i, temp.Length);
            return buff;
        }

        /// <summary>
        /// Expects only the content bytes, without tag and length, and needs at least two bytes or
        /// it returns with _oid unchanged.
        /// </summary>
        public void Decode(byte[] buff)
        {
            if (buff.Length < 2)
                return;
            List<int> list = new List<int>();
            // Splits the packed first byte back into two nodes: 43 gives 43/40 = 1 and 43%40 = 3.
            int temp = buff[0] / 40;
            list.Add(temp);
            temp = buff[0] % 40;
            list.Add(temp);
            int i = 1;

            while (i < buff.Length)
            {
                if (buff[i] >= SnmpDefinitions.SnmpByteHighBit)
                {
                    byte[] b = new byte[5];
                    int j = 0;
                    // Gathers continuation bytes without their high bit. If the buffer ends
                    // mid-node or a node runs past five bytes, it returns without storing
                    // anything.
                    while (buff[i] >= SnmpDefinitions.SnmpByteHighBit)
                    {
                        b[j] = (byte)(buff[i] & ~(1 << 7));
                        j++;
                        i++;
                        if (i >= buff.Length || j >= b.Length)
                            return;
                    }
                    b[j] = buff[i];
                    j++;
                    i++;
                    int l = b[0];
                    // Recombines the groups most significant first: 0x82 0x2C gives (2 << 7) | 44
                    // = 300.
                    for (int k = 1; k < j; k++)
                    {
                        l = l << 7;
                        l |= b[k];
                    }
                    list.Add(l);
                }
                else
                {
                    list.Add((int)buff[i]);
                    i++;
                }
            }
            _oid = list.ToArray();
        }

        /// <summary>
        /// Returns null when this OID is unset; otherwise it returns a new OID that copies the
        /// nodes and appends node.
        /// </summary>
        public SnmpOid CreateNewChildNode(int node)
        {
            SnmpOid newOid = null;
            if (_oid != null)
            {
                int[] nodes = new int[_oid.Length + 1];
                _oid.CopyTo(nodes, 0);
                nodes[_oid.Length] = node;
                newOid = new SnmpOid(nodes);
            }
            return newOid;
        }
    }
}
