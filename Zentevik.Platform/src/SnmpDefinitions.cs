/*
 * Collects the constants the SNMP code shares: BER tag bytes and lengths, version and PDU type
 * codes, ports and community names, OID limits, request ids, timeouts and MIB node kinds.
 */
using System;

namespace Zentevik.Platform
{
    /// <summary>
    /// Define consts value used in Snmp
    /// </summary>
    public sealed class SnmpDefinitions
    {
        public const byte SnmpByteLength = 1;
        public const byte SnmpHeaderByteLength = 2;
        public const byte SnmpIntLength = 4;

        /// <summary>
        /// Universal BER tags for the basic value types.
        /// </summary>
        public const byte SnmpIntegerType = 0x02;
        public const byte SnmpStringType = 0x04;
        public const byte SnmpNullType = 0x05;
        public const byte SnmpOidType = 0x06;

        /// <summary>
        /// Exception value types an SNMPv2 agent can put in a varbind; SnmpClientMgr treats
        /// SnmpEndOfMib as the end of a walk.
        /// </summary>
        public const byte SnmpNoSuchObject = 128;
        public const byte SnmpNoSuchInstance = 129;
        public const byte SnmpEndOfMib = 130;
        public const byte SnmpNullValue = 0x00;
        public const byte SnmpNullValueLength = 0x02;


        public const byte SnmpObjectIdentifier = 0x06;

        /// <summary>
        /// Application-specific tags for SNMP value types.
        /// </summary>
        public const byte SnmpIpAddressType = 0x40;
        public const byte SnmpCounterType = 0x41;
        public const byte SnmpGaugeType = 0x42;
        public const byte SnmpTimeTicksType = 0x43;
        public const byte SnmpCounter64Type = 0x46;

        public const byte SnmpOidNoObject = 128;
        public const byte SnmpOidNoInstance = 129;

        public const byte SnmpSequence = 0x30;

        /// <summary>
        /// Values of the version field: 0 for SNMPv1 and 1 for SNMPv2c. SnmpClientMgr sends and
        /// accepts only SnmpVersion2.
        /// </summary>
        public const byte SnmpVersion1 = 0x00;

        public const byte SnmpVersion2 = 0x01;

        /// <summary>
        /// Agents listen on 161, and traps go to 162; SnmpClientMgr sends to SnmpPort when given
        /// only an IP address.
        /// </summary>
        public const int SnmpPort = 161;

        public const int SnmpTrapPort = 162;

        /// <summary>
        /// PDU type tags for each SNMP operation; SnmpClientMgr sends get, get-next and get-bulk.
        /// </summary>
        public const byte SnmpGetRequest = 0xA0;

        public const byte SnmpGetNextRequest = 0xA1;

        public const byte SnmpGetResponse = 0xA2;

        public const byte SnmpSetRequest = 0xA3;

        public const byte SnmpV1Trap = 0xA4;

        public const byte SnmpGetBulkRequest = 0xA5;

        public const byte SnmpInformRequest = 0xA6;

        public const byte SnmpV2Trap = 0xA7;

        public const string SnmpCommunity = "public";

        public const string SnmpUnknownValueString = "?";
        /// <summary>
        /// Zentevik Community Name
        /// </summary>
        public const string SnmpZentevikCommunity = "zentevik-pscn";

        public const string SnmpVlanType = "propVirtual";

        public const string SnmpSoftwareLoopbackType = "softwareLoopback";

        public const string SnmpEntityPhysicalClassChassis = "3";

        /// <summary>
        /// SnmpCounter32
        /// </summary>
        public const string SnmpCounter32 = "Counter32";
        /// <summary>
        /// SnmpCounter64
        /// </summary>
        public const string SnmpCounter64 = "Counter64";
        /// <summary>
        /// SnmpGauge32
        /// </summary>
        public const string SnmpGauge32 = "Gauge32";

        /// <summary>
        /// SnmpInteger
        /// </summary>
        public const string SnmpInteger = "Integer";

        /// <summary>
        /// SnmpIpAddress
        /// </summary>
        public const string SnmpIpAddress = "IpAddress";

        /// <summary>
        /// SnmpNull
        /// </summary>
        public const string SnmpNull = "Null";

        /// <summary>
        /// SnmpString
        /// </summary>
        public const string SnmpString = "String";

        /// <summary>
        /// SnmpOid
        /// </summary>
        public const string SnmpOid = "Oid";

        /// <summary>
        /// SnmpTimeTicks
        /// </summary>
        public const string SnmpTimeTicks = "TimeTicks";

        /// <summary>
        /// SnmpUnsigned32
        /// </summary>
        public const string SnmpUnsigned32 = "Unsigned32";

        public const byte SnmpByteHighBit = 128;

        public const byte SnmpByteMaxValue = 255;

        /// <summary>
        /// 1.2 is the shortest type, consist of OidNode1 and OidNode2
        /// </summary>
        public const int SnmpOidMinimumLength = 2;

        public const int SnmpOidFirstNodeMaxValue = 2;

        public const int SnmpOidSecondNodeMaxValue = 40;

        public const int SnmpOidNodeMaxValue = 12287;

        /// <summary>
        /// Node 1, Node2 and all branches are all included, so it is shorter than the real length.
        /// </summary>
        public const int SnmpOidMaxLength = 127;

        public const string SnmpOidEmpty = "0.0";

        public const char SnmpOidDotNotation = '.';

        /// <summary>
        /// SnmpClientMgr wraps its request id back to 1 on reaching this value.
        /// </summary>
        public const int SnmpMaxRequestId = int.MaxValue;

        public const int SnmpVersionLength = 3;

        public const int SnmpCommunityMinLength = 2;

        /// <summary>
        /// Timeouts in milliseconds, passed to the timer's Rearm: each get-next walk step gets 5000
        /// and each get-bulk step 10000.
        /// </summary>
        public const int SnmpResponseTimeout = 5000;

        public const int SnmpBulkResponseTimeout = 10000;

        public const int InvalidIndexInTable = -1;
        /// <summary>
        /// MIB node kinds; SnmpDataCache builds its root node as SnmpNodeTypeIndentify.
        /// </summary>
        public const byte SnmpNodeTypeIndentify = 0;
        public const byte SnmpNodeTypeObject = 1;
        public const byte SnmpNodeTypeTable = 2;
        public const byte SnmpNodeTypeTableEntry = 3;
        public const byte SnmpNodeTypeTableColumn = 4;
        public const int SnmpOidCompareResultNotRelated = -1;
        public const int SnmpOidCompareResultSame = 0;
        public const int SnmpOidCompareResultChild = 1;

        /// <summary>
        /// SnmpClientMgr uses this for every get-bulk request after the first one of a walk.
        /// </summary>
        public const int DefaultMaxRepetitions = 50; //magic number, to limit snmp get request size
    }
}
