/*
 * Holds four values fixed at construction, which a handler of received SNMP data reads back
 * through read-only properties. Nothing is checked or copied, so a null argument comes back as
 * null.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Zentevik.Platform
{
    /// <summary>
    /// The varbinds of a reply, a walk or a trap, or an empty list on a timeout, and the device
    /// they came from.
    /// </summary>
    public class SnmpDataReceivedExtendedEventArgs : EventArgs
    {
        /// <summary>
        /// This is the caller's own list, not a copy, so a change made through it is seen by every
        /// holder of this instance.
        /// </summary>
        private readonly List<SnmpVarBind> _snmpVarBinds;
        private readonly IPEndPoint _endPoint;
        private readonly Guid _deviceId;
        private readonly SnmpClientMgr _snmpClientMgr;

        public SnmpDataReceivedExtendedEventArgs(List<SnmpVarBind> snmpVarBinds, IPEndPoint endPoint, Guid deviceId, SnmpClientMgr snmpClientMgr)
        {
            _snmpVarBinds = snmpVarBinds;
            _endPoint = endPoint;
            _deviceId = deviceId;
            _snmpClientMgr = snmpClientMgr;
        }

        /// <summary>
        /// Handlers can change the list's items but cannot swap in another list.
        /// </summary>
        public List<SnmpVarBind> SnmpVarBinds
        {
            get
            {
                return _snmpVarBinds;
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

        public SnmpClientMgr SnmpClientMgr
        {
            get
            {
                return _snmpClientMgr;
            }
        }
    }
}
