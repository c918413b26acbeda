using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Zentevik.Platform
{
    /// <summary>
    ///     This class defines an SNMP message body encoder/decoder.
    ///     It handles the PDU types defined by the SNMP v1 and
    ///     v2 RFC's 1157 and 1901. BER encode/decode functions
    ///     conform to the standard ISO/ASN.1 Basic Encoding Rules.
    ///     A message is encoded one PDU at a time and will
    ///     encode all variable bindings passed to the Encode method.
    /// </summary>
    public class SnmpGetMessageParser
    {
        #region private variables

        private byte _version;
        private string _community = string.Empty;
        private byte _pduType;
        private int _requestId;
        private int _errorStatus;
        private int _errorIndex;
        private int _nonRepeaters;
        private int _maxRepetitions;
        private bool _isParsed;
        private bool _isTrapV1;
        private bool _isTrapV2;
        private int _agentPort;
        private int _genericTrapCode;
        private int _enterpriseTrapCode;
        private int _timeStampTicks;
        private List<SnmpVarBind> _vbs = new List<SnmpVarBind>();
        private readonly SnmpOid _oid = new SnmpOid();
        private IPAddress _agentIpAddress = IPAddress.None;
        #endregion

        #region private methods

        /*  encode encodes the version, community length, community, PDU request, and request length
        * in a byte array to be sent to the target*/
        private byte[] EncodeMessageBody(byte request, ref ushort length)
        {
            /*  memstream stores length value of the message
            *  & encoded byte array of the message */
            using (MemoryStream memstream = new MemoryStream())
            {
                //  binarywriter is used to write encoded data to the memory stream
                using (BinaryWriter writer = new BinaryWriter(memstream))
                {
                    //  encode the version value
                    writer.Write((byte) 0x02); //  write the identifier (integer)
                    // The version is always written as a one-byte INTEGER, so only values from 0
                    // to 255 can be encoded.
                    writer.Write((byte) 1); //  write the length (version is only 1 byte long)
                    writer.Write(_version); //  write the version
                    //  create the header
                    byte communityLength = checked((byte) _community.Length);
                    writer.Write((byte) 0x04); //  octet string
                    writer.Write(communityLength);
                    //  write the community property
                    writer.Write(Encoding.ASCII.GetBytes(_community));

                    //  encode the PDU to send to the target
                    ushort msgLength = 0;
                    byte[] msg = null;
                    // 0xA5 (GetBulk) sends non-repeaters and max-repetitions in place of the error
                    // status and error index. Every other request type uses the standard layout.
                    if (request == SnmpDefinitions.SnmpGetBulkRequest)
                    {
                        msg = EncodeBulkPdu(request, ref msgLength);
                    }
                    else
                    {
                        msg = EncodePdu(request, ref msgLength);
                    }
                    writer.Write(msg, 0, msgLength);
                    length = checked((ushort) (memstream.Position));
                    // GetBuffer returns the whole internal buffer, which can be longer than the
                    // data written, so callers must use only the first "length" bytes reported
                    // through the ref parameter and never the array's Length.
                    return memstream.GetBuffer();
                }
            }
        }

        /*  get request encodes the pdutype, request id, other required fields, and varbind list
        * and returns the encoded bytes
        * sample packet:       30 26     02 01 00      04 06 70 75 62 6c 69 63      A0 19 02 01 01 02 01 00 02 01 00 30 0E 30 0C 06 08 2B 06 01 02 01 01 04 00 05 00 */
        private byte[] EncodePdu(byte request, ref ushort length)
        {
            /*  memstream stores length value of the message
            *  & encoded byte array of the message */
            using (MemoryStream memstream = new MemoryStream())
            {
                //  binarywriter is used to write encoded data to the memory stream
                using (BinaryWriter writer = new BinaryWriter(memstream))
                {
                    //  write the variable bindings
                    ushort vbLength = 0;
                    byte[] vbEncoding = EncodeVarBindList(ref vbLength);
                    //  write the request id
                    SnmpValue requestIdValue = new SnmpValue(_requestId);
                    byte[] requestIdEncoding = requestIdValue.Encode();
                    //  write the error status
                    SnmpValue errorStatusValue = new SnmpValue(_errorStatus);
                    byte[] errorStatusEncoding = errorStatusValue.Encode();
                    //  write the error index
                    SnmpValue errorIndexValue = new SnmpValue(_errorIndex);
                    byte[] errorIndexEncoding = errorIndexValue.Encode();

                    // The PDU length covers only its contents, that is the three integers and the
                    // binding list, and not the PDU header itself.
                    ushort requestLength = checked((ushort) (vbLength + requestIdEncoding.Length + errorStatusEncoding.Length + errorIndexEncoding.Length));
                    //  PDU type for a SNMP Get Request PDU = 160 or 0xA0					
                    SnmpGetMessageParser snmpGetMessageParser = new SnmpGetMessageParser();
                    // WriteHeader uses no instance state, so calling it on a new instance writes
                    // the same bytes as calling it on this one.
                    snmpGetMessageParser.WriteHeader(writer, request, requestLength);
                    //  add the request id to the packet
                    writer.Write(requestIdEncoding);
                    //  add the error status to the packet
                    writer.Write(errorStatusEncoding);
                    //  add the error index to the packet
                    writer.Write(errorIndexEncoding);
                    //  add the varbind list to the packet
                    writer.Write(vbEncoding, 0, vbLength);
                    // The position after writing is the real encoded size. The buffer returned
                    // below may be larger.
                    length = checked((ushort) (memstream.Position));
                    return memstream.GetBuffer();
                }
            }
        }

        /*  encodes a GetBulk message as defined in RFC1905 including the request id, non repeaters, and max repetitions fields */
        private byte[] EncodeBulkPdu(byte request, ref ushort length)
        {
            /*  memstream stores length value of the message
            *  & encoded byte array of the message */
            using (MemoryStream memstream = new MemoryStream())
            {
                //  binarywriter is used to write encoded data to the memory stream
                using (BinaryWriter writer = new BinaryWriter(memstream))
                {
                    //  encode the variable bindings
                    ushort vbLength = 0;
                    byte[] vbEncoding = EncodeVarBindList(ref vbLength);
                    //  encode the request id
                    SnmpValue requestIdValue = new SnmpValue(_requestId);
                    byte[] requestIdEncoding = requestIdValue.Encode();
                    //  encode the non repeaters
                    SnmpValue nonRepeatersValue = new SnmpValue(_nonRepeaters);
                    byte[] nonRepeatersEncoding = nonRepeatersValue.Encode();
                    //  encode the max repetitions
                    SnmpValue maxRepetitionsValue = new SnmpValue(_maxRepetitions);
                    byte[] maxRepetitionsEncoding = maxRepetitionsValue.Encode();

                    // Same layout as EncodePdu, except that non-repeaters and max-repetitions take
                    // the places of the error fields.
                    ushort requestLength = checked((ushort) (vbLength + requestIdEncoding.Length + nonRepeatersEncoding.Length + maxRepetitionsEncoding.Length));

                    /*  create the pdu header: pdutype and request length
                    *  0xA5 = GetBulk Request pdutype */
                    SnmpGetMessageParser snmpGetMessageParser = new SnmpGetMessageParser();
                    snmpGetMessageParser.WriteHeader(writer, request, requestLength);
                    writer.Write(requestIdEncoding);
                    writer.Write(nonRepeatersEncoding);
                    writer.Write(maxRepetitionsEncoding);
                    writer.Write(vbEncoding, 0, vbLength);
                    length = checked((ushort) (memstream.Position));
                    return memstream.GetBuffer();
                }
            }
        }

        /*  parses received datagram in byte format into usable format */
        private bool DecodePdu(BinaryReader reader, int remainingBytes)
        {
            //  try to parse the response body
            ushort length = 0;
            byte responseType;
            ReadHeader(reader, out responseType, ref remainingBytes, ref length);

            // The received PDU tag overwrites the type, so PduType reports the received PDU.
            _pduType = responseType;
            //  check to see if the packet is an SNMP V1 trap or SNMP v2 notification trap
            switch (_pduType)
            {
                case SnmpDefinitions.SnmpV1Trap:
                    {
                        _isTrapV1 = true;
                        break;
                    }
                case SnmpDefinitions.SnmpV2Trap:
                    {
                        _isTrapV2 = true;
                        break;
                    }
                default:
                    {
                        _isTrapV1 = false;
                        _isTrapV2 = false;
                        break;
                    }
            }

            // Only a PDU whose declared length fits in the bytes still left is decoded. Anything
            // else falls through to return false.
            if (length > 0 && remainingBytes >= length)
            {
                if (_isTrapV1)
                {
                    //	read the enterprise oid
                    ushort valueLength = 0;
                    byte valueIdentifier;
                    if (!ReadHeader(reader, out valueIdentifier, ref remainingBytes, ref valueLength) || valueLength > remainingBytes)
                    {
                        return false;
                    }
                    // A one-byte or empty enterprise OID is not decoded, and its bytes are not
                    // read either, so the next header read starts inside those bytes.
                    if (valueLength >= 2)
                    {
                        _oid.Decode(reader.ReadBytes(valueLength));
                        remainingBytes = checked(remainingBytes - valueLength);
                    }

                    //	read the agent address
                    if (!ReadHeader(reader, out valueIdentifier, ref remainingBytes, ref valueLength))
                    {
                        return false;
                    }
                    // 0x40 is the IpAddress application tag. Any other tag at this point makes the
                    // v1 trap invalid.
                    if (valueIdentifier != SnmpDefinitions.SnmpIpAddressType)
                    {
                        return false;
                    }
                    // The agent address must be 4 bytes (IPv4) or 16 bytes (IPv6), because the
                    // IPAddress constructor only accepts those lengths.
                    if ((valueLength != 4 && valueLength != 16) || valueLength > remainingBytes)
                    {
                        return false;
                    }
                    _agentIpAddress = new IPAddress(reader.ReadBytes(valueLength));
                    remainingBytes = checked(remainingBytes - valueLength);

                    //	read the generic trap
                    if (!ReadInt32(reader, ref remainingBytes, ref _genericTrapCode))
                    {
                        return false;
                    }

                    //	read the enterprise trap
                    if (!ReadInt32(reader, ref remainingBytes, ref _enterpriseTrapCode))
                    {
                        return false;
                    }

                    //	read the tick value
                    if (!ReadHeader(reader, out valueIdentifier, ref remainingBytes, ref valueLength) || valueLength > remainingBytes)
                    {
                        return false;
                    }
                    _timeStampTicks = 0;

                    byte[] timeStampArray = reader.ReadBytes(valueLength);
                    // The ticks are joined big-endian in the same way, without the length limit
                    // that ReadInt32 applies, so a value longer than four bytes keeps only its
                    // last four bytes.
                    for (int i = 0; i < timeStampArray.Length; i++)
                    {
                        _timeStampTicks = _timeStampTicks << 8;
                        _timeStampTicks |= timeStampArray[i];
                    }

                    remainingBytes = checked(remainingBytes - valueLength);

                    //	read the variable bindings
                    if (remainingBytes > 0)
                    {
                        return DecodeVarBindList(reader, remainingBytes);
                    }
                }
                else
                {
                //	read the request id
                    if (!ReadInt32(reader, ref remainingBytes, ref _requestId))
                    {
                        return false;
                    }

                    // A GetBulk PDU puts non-repeaters and max-repetitions where other PDUs put
                    // the error status and error index, so the two fields are read into different
                    // properties.
                    if (_pduType == SnmpDefinitions.SnmpGetBulkRequest)
                    {
                        //	read the non repeaters property
                        if (!ReadInt32(reader, ref remainingBytes, ref _nonRepeaters))
                        {
                            return false;
                        }

                        //	read the max repetitions property
                        if (!ReadInt32(reader, ref remainingBytes, ref _maxRepetitions))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        //	read the error status
                        if (!ReadInt32(reader, ref remainingBytes, ref _errorStatus))
                        {
                            return false;
                        }

                        //	read the error index
                        if (!ReadInt32(reader, ref remainingBytes, ref _errorIndex))
                        {
                            return false;
                        }
                    }

                    //	read the variable bindings
                    if (remainingBytes > 0)
                    {
                        return DecodeVarBindList(reader, remainingBytes);
                    }
                }
            }
            // This is also reached when a PDU has no bytes left for variable bindings, so a reply
            // with an empty binding list counts as a failure.
            return false;
        }

        /*  encodes variable bindings into byte format from input parameters (the message byte array) */
        private byte[] EncodeVarBindList(ref ushort length)
        {
            //  encode the variable binding list
            /*  memstream stores length value of the message
            *  & encoded byte array of the message */
            using (MemoryStream memstream = new MemoryStream())
            {
                //  binarywriter is used to write encoded data to the memory stream
                using (BinaryWriter writer = new BinaryWriter(memstream))
                {
                    // Every encoded binding is collected in this fixed buffer before the sequence
                    // length is known. If the bindings together exceed 12287 bytes, BlockCopy
                    // throws.
                    byte[] vbArray = new byte[12287];
                    ushort vbLength = 0;
                    foreach (SnmpVarBind vb in _vbs)
                    {
                        ushort tempLength = 0;
                        byte[] tempArray = vb.Encode(ref tempLength);
                        Buffer.BlockCopy(tempArray, 0, vbArray, vbLength, tempLength);
                        // checked turns a total above 65535 into an OverflowException instead of
                        // letting the length wrap.
                        vbLength = checked((ushort) (vbLength + tempLength));
                    }
                    //  write the header (sequence)
                    WriteHeader(writer, SnmpDefinitions.SnmpSequence, vbLength);
                    writer.Write(vbArray, 0, vbLength);
                    length = checked((ushort) (memstream.Position));
                    return memstream.GetBuffer();
                }
            }
        }

        /*  decodes the variable bindings sent in a response message and adds them to the returned packet*/
        private bool DecodeVarBindList(BinaryReader reader, int remainingBytes)
        {
            ushort length = 0;
            byte respType;
            ReadHeader(reader, out respType, ref remainingBytes, ref length);
            if (respType != SnmpDefinitions.SnmpSequence)
            {
                return false;
            }
            // A declared length of zero, or one longer than what remains, is rejected before any
            // binding is read.
            if (length <= 0 || remainingBytes < length)
            {
                return false;
            }
            bool resume = true;
            // Decoding stops at the first binding that fails, or when no bytes remain. Bindings
            // read before the failure stay in _vbs.
            while (resume)
            {
                SnmpVarBind vb = new SnmpVarBind();
                if (vb.Decode(reader, ref remainingBytes))
                {
                    _vbs.Add(vb);
                }
                else
                {
                    resume = false;
                }
                if (remainingBytes <= 0)
                {
                    resume = false;
                }
            }
            // Bindings are appended to _vbs, so decoding more than once with the same instance
            // adds to the bindings already held.
            return _vbs.Count > 0;
        }

        #endregion

        /// <summary>
        ///     Variable bindings of the message PDU
        /// </summary>
        public List<SnmpVarBind> SnmpVarBinds => _vbs;

        /// <summary>
        ///     Returns whether or not the message has been successfully parsed
        /// </summary>
        public bool MessageParsed => _isParsed;

        /// <summary>
        ///     Returns whether or not an incoming message is an SNMPv1 trap PDU
        /// </summary>
        public bool IsV1Trap => _isTrapV1;

        /// <summary>
        ///     Returns whether or not the incoming message is an SNMPv2 trap PDU
        /// </summary>
        public bool IsV2Trap => _isTrapV2;


        /// <summary>
        ///     Returns the SNMP version number of the received datagram
        /// </summary>
        public byte Version => _version;

        /// <summary>
        ///     Returns the community name for the message or PDU
        /// </summary>
        public string Community => _community;

        /// <summary>
        ///     Request ID property is generally used by the management software to keep track of multiple concurrent queries.
        ///     There are no restrictions placed on this field other than that it is an integer.
        /// </summary>
        public int RequestId => _requestId;

        /// <summary>
        ///     Represents the status of the managed device based on the OID that is being queried
        /// </summary>
        public int ErrorStatus
        {
            get { return _errorStatus; }
            set { _errorStatus = value; }
        }

        /// <summary>
        ///     Used to return which oid had the error if ErrorStatus indicates an error has occurred.
        ///     If ErrorStatus is non-zero, ErrorIndex will also be non-zero and will point to the index of the SNMP variable that
        ///     caused the error.
        /// </summary>
        public int ErrorIndex
        {
            get { return _errorIndex; }
            set { _errorIndex = value; }
        }

        /// <summary>
        ///     Used by the getbulk request to indicate how many varbinds will be retrieved one at a time from the desired oid
        /// </summary>
        public int NonRepeaters
        {
            get { return _nonRepeaters; }
            set { _nonRepeaters = value; }
        }

        /// <summary>
        ///     Used by the getbulk request to indicate how many varbinds will be retrieved in blocks from the desired oid
        /// </summary>
        public int MaxRepetitions
        {
            get { return _maxRepetitions; }
            set { _maxRepetitions = value; }
        }

        /// <summary>
        ///     Returns the type of SNMP PDU received, or the type of PDU being encoded into a message
        /// </summary>
        public byte PduType => _pduType;

        /// <summary>
        ///     Returns the enterprise OID if the incoming message was an SNMPv1 trap
        /// </summary>
        public SnmpOid Oid => _oid;

        /// <summary>
        ///     Returns the IP address of the trap sender if the incoming message was an SNMPv1 trap
        /// </summary>
        public IPAddress AgentIpAddress => _agentIpAddress;

        /// <summary>
        ///     Port number that a trap was sent from
        /// </summary>
        public int AgentPort
        {
            get { return _agentPort; }
            set { _agentPort = value; }
        }

        /// <summary>
        ///     Contains the generic code for an SNMPv1 trap PDU
        /// </summary>
        public int GenericTrapCode => _genericTrapCode;

        /// <summary>
        ///     Contains the enterprise specific code of an incoming SNMPv1 trap PDU
        /// </summary>
        public int EnterpriseTrapCode
        {
            get { return _enterpriseTrapCode; }
            set { _enterpriseTrapCode = value; }
        }

        /// <summary>
        ///     Specifies the system tick count if an incoming datagram is an SNMPv1 trap PDU
        /// </summary>
        public int TimeStampTicks => _timeStampTicks;

        public SnmpGetMessageParser()
        {
            _version = 1;
            _community = "public";
        }

        public SnmpGetMessageParser(byte version, string community)
        {
            _version = version;
            _community = community;
        }

        /*  Encode encodes the message body and returns the encoded byte array.
        *  Message body encoding is handled by EncodeMessageBody which determines the type of PDU to use for the request.*/
        public byte[] Encode(byte request, int requestId, List<SnmpVarBind> vbs, ref int length)
        {
            _requestId = requestId;
            // The caller's list is kept, not copied, so later changes to that list also show
            // through SnmpVarBinds.
            _vbs = vbs;

            //  memstream stores length value of the message & encoded byte array of the message
            using (MemoryStream memstream = new MemoryStream())
            {
                //	binarywriter is used to write encoded data to the memory stream
                using (BinaryWriter writer = new BinaryWriter(memstream))
                {
                    ushort messageLength = 0;
                    byte[] msgBody = EncodeMessageBody(request, ref messageLength);

                    //	encode the body & create the sequence header
                    WriteHeader(writer, SnmpDefinitions.SnmpSequence, messageLength);
                    writer.Write(msgBody, 0, messageLength);
                    // The returned array can be longer than the message, and only the first
                    // "length" bytes are to be sent.
                    length = checked((int) (memstream.Position));
                    return memstream.GetBuffer();
                }
            }
        }

        /*  encodeBulk encodes GetBulk requests using the SNMP v2 bulk request PDU (pdutype value = 0xA5) instead of the
        *  standard get request pdu (pdutype = 0xA0) */
        public byte[] EncodeBulk(byte request, int requestId, List<SnmpVarBind> vbs, ref int length, int numNonRepeaters, int numMaxRepetitions)
        {
            //  set the required properties for an SNMP V2 GetBulk request
            _nonRepeaters = numNonRepeaters;
            // These values are used only when request is 0xA5. With any other request type they
            // are stored but not encoded.
            _maxRepetitions = numMaxRepetitions;

            return Encode(request, requestId, vbs, ref length);
        }

        /*  message decode method uses the object's internal states to check for parsing errors while parsing;
        *  MessageParsed reports whether decoding succeeded*/
        public void Decode(byte[] data)
        {
            // length counts the bytes not yet consumed and is passed down so that every read is
            // bounds-checked against the data.
            int length = data.Length;
            using (MemoryStream memstream = new MemoryStream(data))
            {
                using (BinaryReader reader = new BinaryReader(memstream))
                {
                    //	try to parse the initial header
                    ushort headerLength = 0;
                    byte pduType;
                    ReadHeader(reader, out pduType, ref length, ref headerLength);
                    if (pduType != SnmpDefinitions.SnmpSequence)
                    {
                        return; //  the specified SNMP type cannot be decoded
                    }
                    // The outer SEQUENCE must declare a non-zero length that fits in the data.
                    if (headerLength <= 0 || length < headerLength) return; //	invalid message length

                    //	try to parse the message version
                    if (length >= 3)
                    {
                        // The version's tag and length bytes are skipped without checking, on the
                        // assumption that the version is encoded in one byte as Encode writes it.
                        reader.ReadByte(); //	read the integer (type unused)
                        reader.ReadByte(); //	read the length (1 byte unused)
                        byte ver = reader.ReadByte();
                        length = checked(length - 3);
                        _version = ver;
                    }

                    //	try to parse the community name
                    if (length >= 2)
                    {
                        reader.ReadByte(); //	read the octet string (type unused)
                        // Only a short-form community length (below 128) is read correctly here,
                        // because the length byte is taken as the length itself.
                        byte cLength = reader.ReadByte();
                        length = checked(length - 2);
                        if (length >= cLength)
                        {
                            byte[] cVal = reader.ReadBytes(cLength);
                            length = checked(length - cLength);
                            _community = Encoding.ASCII.GetString(cVal);
                        }
                        else
                        {
                            return;
                        }
                    }

                    //	try to parse the response body
                    if (length > 0 && DecodePdu(reader, length))
                    {
                        // MessageParsed becomes true only after the header, version, community and
                        // a PDU with at least one binding have all been read.
                        _isParsed = true;
                    }
                }
            }
        }
        public void WriteHeader(BinaryWriter bw, byte identifier, ushort length)
        {
            bw.Write(identifier);
            SnmpValue vLength = new SnmpValue();
            // EncodeValueLength produces the BER length bytes for the content length, which follow
            // the identifier byte.
            byte[] lengthArray = vLength.EncodeValueLength(length);
            bw.Write(lengthArray);
        }
        /// <summary>
        /// Reads one tag byte and a BER length, and takes every byte consumed off remainingBytes.
        /// It returns false when fewer than two bytes remain or the length uses more than two
        /// bytes. The stream is left positioned at the start of the value.
        /// </summary>
        public bool ReadHeader(BinaryReader reader, out byte identifier, ref int remainingBytes, ref ushort length)
        {
            identifier = 0;
            if (remainingBytes < 2)
            {
                return false;
            }
            identifier = reader.ReadByte();
            remainingBytes = checked(remainingBytes - 1);
            byte lengthByte = reader.ReadByte();

            remainingBytes = checked(remainingBytes - 1);
            length = 0;
            if ((lengthByte & 0x80) == 0x80)
            {
                // In the long form, the low seven bits give how many length bytes follow. Only one
                // or two are accepted, so no element longer than 65535 bytes can be read.
                ushort lengthLength = checked((ushort) (lengthByte & ~0x80));
                if (lengthLength == 1)
                {
                    // If too few bytes remain, length stays 0 and the method still returns true,
                    // so callers must check the length themselves.
                    if (remainingBytes >= 1)
                    {
                        length = reader.ReadByte();
                        remainingBytes = checked(remainingBytes - 1);
                    }
                }
                else if (lengthLength == 2)
                {
                    if (remainingBytes >= 2)
                    {
                        // The two length bytes arrive most significant first, and BitConverter
                        // reads in machine order, so the value is swapped; for example the bytes
                        // 0x01 0x2C give a length of 300 on a little-endian host.
                        length = ConversionHelper.SwapByteOrder(BitConverter.ToUInt16(reader.ReadBytes(lengthLength), 0));
                        remainingBytes = checked(remainingBytes - 2);
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // In the short form, a first length byte below 0x80 is itself the length, from 0
                // to 127.
                length = lengthByte;
            }
            return true;
        }
        /// <summary>
        /// Reads an INTEGER (tag 0x02) of one to four bytes and takes the bytes used off
        /// remainingBytes. On a wrong tag or a short buffer it returns false and leaves value at 0,
        /// though the tag byte may already have been read.
        /// </summary>
        public bool ReadInt32(BinaryReader reader, ref int remainingBytes, ref int value)
        {
            value = 0;
            if (remainingBytes <= 0)
            {
                return false;
            }
            //	read the identifier (integer)
            if (reader.ReadByte() != 0x02)
            {
                return false;
            }
            remainingBytes = checked(remainingBytes - 1);
            //	read the length
            if (remainingBytes <= 0)
            {
                return false;
            }
            byte vLength = reader.ReadByte();
            remainingBytes = checked(remainingBytes - 1);
            // Lengths above four bytes are rejected so that the shifts in the loop cannot push
            // bytes out of an int.
            if (vLength < 1 || vLength > sizeof (int) || remainingBytes < vLength)
            {
                return false;
            }
            //	read the integer
            byte[] valueArray = reader.ReadBytes(vLength);
            // The bytes are joined big-endian with no sign extension. For example 0x01 0x00 gives
            // 256, and a single byte 0xFF gives 255 rather than -1.
            for (int i = 0; i < valueArray.Length; i++)
            {
                value = value << 8;
                value = value | valueArray[i];
            }
            remainingBytes = checked(remainingBytes - vLength);
            return true;
        }
    }

}
