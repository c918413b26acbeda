/*
 * Event arguments for a completed SNMP table read. They carry the received varbinds grouped under
 * string keys, the endpoint and device id the varbinds belong to, the request id, and the
 * SnmpClientMgr involved. Every value is set once in the constructor and exposed through a
 * read-only property.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Zentevik.Platform
{
    /// <summary>
    /// The varbinds of a bulk table read, keyed by row index, and the device they came from.
    /// </summary>
    public class SnmpTableDataReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Stored and returned as the same instance, so a handler that changes the dictionary or
        /// its lists changes them for every other handler of the event.
        /// </summary>
        private readonly Dictionary<string, List<SnmpVarBind>> _tableVarBinds;
        private readonly IPEndPoint _endPoint;
        private readonly Guid _deviceId;
        private readonly int _requestId;
        private readonly SnmpClientMgr _snmpClientMgr;

        public SnmpTableDataReceivedEventArgs(Dictionary<string, List<SnmpVarBind>> tableVarBinds, IPEndPoint endPoint, Guid deviceId, int requestId, SnmpClientMgr snmpClientMgr)
        {
            _tableVarBinds = tableVarBinds;
            _endPoint = endPoint;
            _deviceId = deviceId;
            _requestId = requestId;
            _snmpClientMgr = snmpClientMgr;
        }

        public Dictionary<string, List<SnmpVarBind>> TableVarBinds
        {
            get
            {
                return _tableVarBinds;
            }
        }

        public IPEndPoint EndPoint
        {
            get
            {
                return _endPoint;
            }
        }

        public Guid DeviceId
        {
            get
            {
                return _deviceId;
            }
        }

        public int RequestId
        {
            get
            {
                return _requestId;
            }
        }

        public SnmpClientMgr SnmpClientMgr
        {
            get
            {
                return _snmpClientMgr;
            }
        }
    }
}
