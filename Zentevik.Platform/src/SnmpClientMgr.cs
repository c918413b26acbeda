/*
 * Runs SNMP v2c requests from one client socket and turns the responses into events. A caller
 * starts a plain get, a get-next table walk or a get-bulk table walk. The starter fills _targetMap
 * and bumps _requestId under _snmpLock, and the single-device starters also set one busy flag. The
 * request is then encoded and sent on another thread through DoGetSnmpData or DoGetBulkSnmpData.
 * ProcessMessage matches each response by endpoint and request id, then either sends the next walk
 * request or raises SnmpDataReceived or SnmpTableDataReceived, and it hands traps to
 * SnmpTrapReceived. The ManualTimer created in Start ends a stalled operation through OnTimer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Net;
using System.Net.Sockets;

namespace Zentevik.Platform
{
    /// <summary>
    /// Only one single-device operation runs at a time: the busy flags are checked and set together
    /// under _snmpLock, and each single-device starter returns false while any of them is set.
    /// </summary>
    public class SnmpClientMgr : SnmpMgr
    {
        /// <summary>
        /// Endpoint of each current target mapped to the device id put into events; every starter
        /// clears it, and ProcessMessage drops non-trap messages from endpoints not in it.
        /// </summary>
        private readonly Dictionary<IPEndPoint, Guid> _targetMap = new Dictionary<IPEndPoint, Guid>();
        private readonly byte _version = SnmpDefinitions.SnmpVersion2;
        /// <summary>
        /// Walk follow-ups reuse this id unchanged, so their responses still match in
        /// ProcessMessage.
        /// </summary>
        private int _requestId;

        // For snmp table get
        private readonly List<SnmpVarBind> _resultTableVBS = new List<SnmpVarBind>();
        /// <summary>
        /// Varbind that started the current walk; its OID is the table prefix each response is
        /// tested against.
        /// </summary>
        private SnmpVarBind _requestVB;

        // For snmp bulk get table
        private readonly Dictionary<string, List<SnmpVarBind>> _tableVarBinds = new Dictionary<string, List<SnmpVarBind>>();

        /// <summary>
        /// Guards _targetMap, _requestId and the busy flags between caller threads, the receive
        /// path and the timer callback.
        /// </summary>
        private readonly object _snmpLock = new object();
        private bool _isDoingSingleGet;
        private bool _isDoingGetNext;
        private bool _isDoingBulkGet;
        /// <summary>
        /// Created only by a successful Start, and the starters call Rearm on it, so Start must
        /// have succeeded first.
        /// </summary>
        private ManualTimer _timer;
        public SnmpClientMgr(IPAddress ip) : base(ip, 0)
        {

        }

        public SnmpClientMgr(IPAddress ip, int port) : base(ip, port)
        {

        }

        public SnmpClientMgr(IPAddress ip, string community) : base(ip, 0, community)
        {
        }
        public event EventHandler<SnmpDataReceivedExtendedEventArgs> SnmpDataReceived;
        public event EventHandler<SnmpTableDataReceivedEventArgs> SnmpTableDataReceived;
        public event EventHandler<SnmpDataReceivedExtendedEventArgs> SnmpTrapReceived;
        /// <summary>
        /// Raised by OnTimer when a single-target operation gets no answer in time; with no
        /// subscribers the timeout goes to SnmpDataReceived with an empty varbind list instead.
        /// </summary>
        public event EventHandler<SnmpDataReceivedExtendedEventArgs> SnmpRequestTimeout;

        protected override void Dispose(bool isCalledByUser)
        {
            if (isCalledByUser && _timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
            base.Dispose(isCalledByUser);
        }


        /// <summary>
        /// A non-trap message counts only if it comes from an endpoint in _targetMap and carries
        /// the current _requestId and the v2c version byte; traps skip the endpoint check, so their
        /// device id stays Guid.Empty.
        /// </summary>
        protected override void ProcessMessage(SnmpGetMessageParser msg, IPEndPoint ep)
        {
            int requestid = 0;
            Guid devId = Guid.Empty;
            lock (_snmpLock)
            {
                if (!msg.IsV1Trap && !msg.IsV2Trap)
                {
                    if (!_targetMap.ContainsKey(ep))
                        return;
                    requestid = _requestId;
                    devId = _targetMap[ep];
                }
            }

            if (msg.Version == _version && msg.RequestId == requestid)
            {
                #region Do Snmp Get Next
                // A walk response must hold exactly one varbind; the timer is stopped while it is
                // handled and rearmed if another request follows.
                if (_isDoingGetNext && msg.SnmpVarBinds.Count == 1)
                {
                    _timer.Stop();
                    foreach (SnmpVarBind vb in msg.SnmpVarBinds)
                    {
                        // The returned OID has left the requested table, or the agent reports the
                        // end of the MIB, so the walk is over and the rows collected so far are delivered.
                        if (_requestVB.GetIndexInTable(vb) == -1 || vb.SnmpValue.ValueType == SnmpDefinitions.SnmpEndOfMib)
                        {
                            // no more vbs
                            lock (_snmpLock)
                            {
                                _isDoingGetNext = false;
                            }
                            // Make the final call
                            SnmpDataReceivedExtendedEventArgs args = new SnmpDataReceivedExtendedEventArgs(_resultTableVBS, ep, devId, this);
                            SnmpDataReceived.Fire(this, args);
                        }
                        else
                        {
                            // The row is kept and a new get-next goes out from the returned OID
                            // with the same request id, so the agent answers with the following
                            // object.
                            _resultTableVBS.Add(vb);
                            _timer.Rearm(SnmpDefinitions.SnmpResponseTimeout);

                            List<SnmpVarBind> list = new List<SnmpVarBind>();
                            SnmpVarBind tmpvb = new SnmpVarBind(vb.Oid.OID);
                            list.Add(tmpvb);
                            DoGetSnmpData(list);
                        }
                    }
                }
                #endregion
                #region Do Snmp Bulk get
                else if (_isDoingBulkGet)
                {
                    _timer.Stop();
                    foreach (SnmpVarBind vb in msg.SnmpVarBinds)
                    {
                        // ret is the length of the table OID when this OID lies strictly below it,
                        // else -1.
                        int ret = OidStartsWith(vb.Oid.OID, _requestVB.Oid.OID);
                        if (ret > -1)
                        {
                            // End of MIB stops further requests after this response, but the
                            // remaining varbinds in it are still processed.
                            if (vb.SnmpValue.ValueType == SnmpDefinitions.SnmpEndOfMib)
                            {
                                _isDoingBulkGet = false;
                            }

                            // Example: table 1.3.6.1.2.1.2.2 and varbind 1.3.6.1.2.1.2.2.1.2.5
                            // give ret 8 and idx [1,2,5], so the varbind is filed under key "5";
                            // OIDs with two or fewer parts after the table OID are not stored.
                            int[] idx = vb.Oid.OID.Skip(ret).ToArray();
                            if (idx.Length > 2)
                            {
                                _tableVarBinds.TryGetValue(idx[2].ToString(), out List<SnmpVarBind> list);
                                if (list == null)
                                {
                                    list = new List<SnmpVarBind>();
                                    _tableVarBinds.Add(idx[2].ToString(), list);
                                }
                                list.Add(vb);
                            }
                        }
                        else
                        {
                            // The first varbind outside the table ends the walk; later varbinds in
                            // this response are ignored.
                            _isDoingBulkGet = false;
                            break;
                        }
                    }

                    if (_isDoingBulkGet)
                    {
                        _timer.Rearm(SnmpDefinitions.SnmpBulkResponseTimeout);
                        // Follow-ups start from the last OID received and always use zero
                        // non-repeaters and DefaultMaxRepetitions, whatever the caller passed for
                        // the first request.
                        DoGetBulkSnmpData(new List<SnmpVarBind>() { msg.SnmpVarBinds.Last() }, 0, SnmpDefinitions.DefaultMaxRepetitions);
                    }
                    else
                    {
                        lock (_snmpLock)
                        {
                            _isDoingBulkGet = false;
                        }
                        // The whole per-index dictionary is delivered once, when the walk ends.
                        SnmpTableDataReceivedEventArgs args = new SnmpTableDataReceivedEventArgs(_tableVarBinds, ep, devId, msg.RequestId, this);
                        SnmpTableDataReceived.Fire(this, args);
                    }
                }
                #endregion
                #region Normal Snmp get
                else
                {
                    // Plain gets land here, including multi-device gets that set no flag; each
                    // matching response raises SnmpDataReceived with all its varbinds.
                    if (_isDoingSingleGet)
                    {
                        _isDoingSingleGet = false;
                        _timer.Stop();
                    }

                    // dispatch result to all users
                    SnmpDataReceivedExtendedEventArgs args = new SnmpDataReceivedExtendedEventArgs(msg.SnmpVarBinds, ep, devId, this);
                    SnmpDataReceived.Fire(this, args);
                }
                #endregion
            }
            else if (msg.IsV1Trap || msg.IsV2Trap)
            {
                // The V1 and V2 traps doesn't have Request Id, so we need to distinguish it by message type
                SnmpDataReceivedExtendedEventArgs args = new SnmpDataReceivedExtendedEventArgs(msg.SnmpVarBinds, ep, devId, this);
                SnmpTrapReceived.Fire(this, args);
            }
        }

        /// <summary>
        /// Returns oid2.Length when oid1 is longer than oid2 and begins with it, otherwise -1.
        /// Example: oid2 [1,3,6] and oid1 [1,3,6,4] match three times, leaving ret at 2; then i
        /// reaches 3, ret becomes 3 and is returned. Equal lengths or a mismatch give -1.
        /// </summary>
        private int OidStartsWith(int[] oid1, int[] oid2)
        {
            int ret = -1;
            if (oid2.Length < oid1.Length)
            {
                for (int i = 0; i < oid1.Length; ++i)
                {
                    if (i >= oid2.Length)
                    {
                        ret++;
                        break;
                    }
                    if (oid1[i] != oid2[i])
                    {
                        ret = -1;
                        break;
                    }
                    else
                        ret++;
                }
            }
            return ret;
        }

        /// <summary>
        /// Wraps back to 1 on reaching SnmpMaxRequestId, so after the first call the id stays
        /// between 1 and int.MaxValue - 1.
        /// </summary>
        private void IncrementRequestId()
        {
            ++_requestId;
            if (_requestId >= SnmpDefinitions.SnmpMaxRequestId)
                _requestId = 1;
        }

        /// <summary>
        /// Copies the endpoints under the lock, then encodes one get-bulk request with the current
        /// _requestId and sends the same bytes to each endpoint outside the lock.
        /// </summary>
        private void DoGetBulkSnmpData(List<SnmpVarBind> vbs, int numNonRepeaters, int numMaxRepetitions)
        {
            List<IPEndPoint> epList = new List<IPEndPoint>();
            lock (_snmpLock)
            {
                foreach (KeyValuePair<IPEndPoint, Guid> kv in _targetMap)
                {
                    epList.Add(kv.Key);
                }
            }

            SnmpGetMessageParser msg = new SnmpGetMessageParser(this._version, this.SnmpCommunity);

            int length = 0;
            byte[] data = msg.EncodeBulk(SnmpDefinitions.SnmpGetBulkRequest, _requestId, vbs, ref length, numNonRepeaters, numMaxRepetitions);

            foreach (IPEndPoint ep in epList)
            {
                SendMessage(data, length, ep);
            }
        }

        /// <summary>
        /// The PDU type comes from _isDoingGetNext, so walk steps go out as get-next and every
        /// other request as a plain get.
        /// </summary>
        private void DoGetSnmpData(List<SnmpVarBind> vbs)
        {
            List<IPEndPoint> epList = new List<IPEndPoint>();
            lock (_snmpLock)
            {
                foreach (KeyValuePair<IPEndPoint, Guid> kv in _targetMap)
                {
                    epList.Add(kv.Key);
                }
            }

            SnmpGetMessageParser msg = new SnmpGetMessageParser(this._version, this.SnmpCommunity);

            int length = 0;
            byte[] data;
            if (_isDoingGetNext)
            {
                data = msg.Encode(SnmpDefinitions.SnmpGetNextRequest, _requestId, vbs, ref length);
            }
            else
            {
                data = msg.Encode(SnmpDefinitions.SnmpGetRequest, _requestId, vbs, ref length);
            }

            foreach (IPEndPoint ep in epList)
            {
                SendMessage(data, length, ep);
            }
        }

        /// <summary>
        /// Clears all busy flags, ending whichever operation is running. A timeout is reported only
        /// with exactly one target. That endpoint is removed from _targetMap first, so
        /// ProcessMessage drops any late response from it, and the loop breaks right after the
        /// removal.
        /// </summary>
        private void OnTimer(object sender, GenericEventArgs<object> args)
        {
            lock (_snmpLock)
            {
                if (_isDoingSingleGet || _isDoingGetNext || _isDoingBulkGet)
                {
                    _isDoingSingleGet = false;
                    _isDoingGetNext = false;
                    _isDoingBulkGet = false;

                    if (_targetMap.Count == 1)
                    {
                        List<SnmpVarBind> empty = new List<SnmpVarBind>();
                        foreach (KeyValuePair<IPEndPoint, Guid> kv in _targetMap)
                        {
                            SnmpDataReceivedExtendedEventArgs rtimeout = new SnmpDataReceivedExtendedEventArgs(empty, kv.Key, kv.Value, this);
                            _targetMap.Remove(kv.Key);

                            if (SnmpRequestTimeout != null)
                            {
                                SnmpRequestTimeout.Fire(this, rtimeout);
                            }
                            else
                            {
                                SnmpDataReceived.Fire(this, rtimeout);
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// See if it has valid internal bits and starts listening for SNMP datagrams
        /// </summary>
        /// <returns></returns>
        public override bool Start()
        {
            bool ret = base.Start();
            if (ret)
            {
                _timer = new ManualTimer(OnTimer, SnmpDefinitions.SnmpResponseTimeout);
            }
            return ret;
        }

        public override void Stop()
        {
            base.Stop();
            if (_timer != null)
                _timer.Stop();
        }

        /// <summary>
        /// GetMultipleIpSnmpData
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="vbs"></param>
        public void GetSnmpData(Dictionary<Guid, IPEndPoint> devices, List<SnmpVarBind> vbs)
        {
            // Sets no busy flag and arms no timer, and returns silently while another operation is
            // busy. Every device goes into _targetMap and gets the same request; two ids with the
            // same endpoint leave the last id in the map.
            lock (_snmpLock)
            {
                if (_isDoingSingleGet || _isDoingGetNext || _isDoingBulkGet)
                    return;

                _targetMap.Clear();
                foreach (KeyValuePair<Guid, IPEndPoint> item in devices)
                {
                    IPEndPoint ep = item.Value;
                    Guid id = item.Key;
                    _targetMap[ep] = id;
                }

                IncrementRequestId();
            }
            MethodHelper.AsyncInvoke(DoGetSnmpData, vbs);
        }


        /// <summary>
        /// GetIpSnmpData
        /// </summary>
        /// <param name="deviceEp"></param>
        /// <param name="deviceId"></param>
        /// <param name="vbs"></param>
        /// <param name="timeoutInMs"></param>
        public bool GetSnmpData(IPEndPoint deviceEp, Guid deviceId, List<SnmpVarBind> vbs, int timeoutInMs)
        {
            // Returns false without sending when any operation is busy; otherwise the answer
            // arrives through SnmpDataReceived, or a timeout after timeoutInMs.
            lock (_snmpLock)
            {
                if (_isDoingSingleGet || _isDoingGetNext || _isDoingBulkGet)
                    return false;

                _isDoingSingleGet = true;
                IncrementRequestId();
                _targetMap.Clear();
                _targetMap[deviceEp] = deviceId;
            }

            _timer.Rearm(timeoutInMs);
            MethodHelper.AsyncInvoke(DoGetSnmpData, vbs);

            return true;
        }

        public bool GetSnmpData(IPAddress deviceIp, Guid deviceId, List<SnmpVarBind> vbs, int timeoutInMs)
        {
            // Uses the standard SNMP agent port.
            return GetSnmpData(new IPEndPoint(deviceIp, SnmpDefinitions.SnmpPort), deviceId, vbs, timeoutInMs);
        }

        public bool GetSnmpData(IPEndPoint deviceEp, Guid deviceId, SnmpVarBind varbind, int timeoutInMs)
        {
            return GetSnmpData(deviceEp, deviceId, new List<SnmpVarBind> { varbind }, timeoutInMs);
        }

        /// <summary>
        /// Starts a get-next walk under vb; the collected rows come back in one SnmpDataReceived
        /// when a response leaves the table or reports end of MIB.
        /// </summary>
        public bool GetSnmpTableData(IPEndPoint deviceEp, Guid deviceId, SnmpVarBind vb)
        {
            lock (_snmpLock)
            {
                if (_isDoingSingleGet || _isDoingGetNext || _isDoingBulkGet)
                    return false;

                _isDoingGetNext = true;
                IncrementRequestId();
                _targetMap.Clear();
                _targetMap[deviceEp] = deviceId;
                _requestVB = vb;
                _resultTableVBS.Clear();
            }

            _timer.Rearm(SnmpDefinitions.SnmpResponseTimeout);
            var vblist = new List<SnmpVarBind>();
            vblist.Add(vb);
            MethodHelper.AsyncInvoke(DoGetSnmpData, vblist);

            return true;
        }

        /// <summary>
        /// numNonRepeaters and numMaxRepetitions apply only to this first request; the result
        /// arrives as SnmpTableDataReceived, grouped by index.
        /// </summary>
        public bool GetBulkSnmpTableData(IPEndPoint deviceEp, Guid deviceId, SnmpVarBind vb, int numNonRepeaters, int numMaxRepetitions)
        {
            lock (_snmpLock)
            {
                if (_isDoingSingleGet || _isDoingGetNext || _isDoingBulkGet)
                    return false;

                _isDoingBulkGet = true;
                IncrementRequestId();
                _targetMap.Clear();
                _targetMap[deviceEp] = deviceId;
                _requestVB = vb;
                _resultTableVBS.Clear();
                _tableVarBinds.Clear();
            }

            _timer.Rearm(SnmpDefinitions.SnmpBulkResponseTimeout);
            var vblist = new List<SnmpVarBind>();
            vblist.Add(vb);
            MethodHelper.AsyncInvoke(DoGetBulkSnmpData, vblist, numNonRepeaters, numMaxRepetitions);

            return true;
        }

        public bool GetSnmpTableData(IPAddress deviceIp, Guid deviceId, SnmpVarBind vb)
        {
            return GetSnmpTableData(new IPEndPoint(deviceIp, SnmpDefinitions.SnmpPort), deviceId, vb);
        }
    }
}
