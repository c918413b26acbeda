// Stand-in for the hospital's Mobility server: one monitored bed. Its recordings are replayed in a loop, one
// message a period, whether or not anyone watches; the sessions subscribed to the bed get each message with the
// data types they asked for. The bed keeps its current numerics and alarms (a recording carries only what changed),
// the alarms acknowledged on it (silenced from then on) and the measurements started on its numerics.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.iX.MobilePhysioData;

namespace MobilityServer
{
    internal sealed class BedFeed : IDisposable
    {
        private readonly object _lock = new object();
        private readonly Recordings _recordings;
        private readonly Dictionary<Session, Subscription> _subscribers = new Dictionary<Session, Subscription>();
        private readonly MobileAlertList _currentAlerts = new MobileAlertList();
        private readonly HashSet<Guid> _acknowledged = new HashSet<Guid>();
        private readonly Dictionary<Guid, MobileNumeric> _numerics = new Dictionary<Guid, MobileNumeric>();
        private readonly HashSet<Guid> _measuring = new HashSet<Guid>();
        private readonly Timer _timer;
        private MobilePhysioData _lastData;
        /// <summary> The recording sent last; the patient update (1) and configuration (2) go out on subscribing. </summary>
        private int _position = 2;

        public BedFeed(Recordings recordings, MobilePatient bed)
        {
            _recordings = recordings;
            Bed = bed;
            _timer = new Timer(_ => Next());
        }

        public MobilePatient Bed { get; }

        public string BedId => Bed.Bed.Id;

        public void Start(TimeSpan period) => _timer.Change(period, period);

        /// <summary>
        /// Sends the bed's patient update, configuration and current data to the session, which then gets the rest
        /// of its data; no data types stop the bed for the session.
        /// </summary>
        public void Subscribe(Session session, MobileDataFormats dataTypes)
        {
            var messages = new List<IMobileDeviceResponse>();
            lock (_lock)
            {
                if (dataTypes == MobileDataFormats.None)
                {
                    _subscribers.Remove(session);
                    return;
                }

                var subscription = new Subscription { DataTypes = dataTypes, SendCurrent = true };
                _subscribers[session] = subscription;
                messages.Add(_recordings.Read(BedId, 1));
                messages.Add(_recordings.Read(BedId, 2));
                if (_lastData != null)
                {
                    messages.Add(new MobilePhysioDataResponse(Select(_lastData, subscription)));
                }
            }

            messages.ForEach(session.Push);
        }

        public void Unsubscribe(Session session)
        {
            lock (_lock)
            {
                _subscribers.Remove(session);
            }
        }

        /// <summary> The alarms are silenced from now on; the next data tells every subscriber. </summary>
        public void Acknowledge(IEnumerable<Guid> alarmIds)
        {
            lock (_lock)
            {
                _acknowledged.UnionWith(alarmIds);
                // A sent alert keeps its XML: the silenced one goes out as a copy.
                for (var i = 0; i < _currentAlerts.Count; i++)
                {
                    if (_acknowledged.Contains(_currentAlerts[i].Id))
                    {
                        _currentAlerts[i] = _currentAlerts[i].ShallowCopy();
                        _currentAlerts[i].IsSilenced = true;
                    }
                }

                foreach (var subscription in _subscribers.Values)
                {
                    subscription.SendCurrent = true;
                }
            }
        }

        /// <summary>
        /// The controls of a numeric: a numeric measured on demand (no periodic values) can be started and stopped.
        /// An invoked control is carried out first.
        /// </summary>
        public MobileNumericControlsResponse NumericControls(MobileNumericControlsRequest request)
        {
            var response = new MobileNumericControlsResponse { RequestId = request.RequestId, Result = new MobileResult(MobileResultCodes.Success) };
            lock (_lock)
            {
                if (!Guid.TryParse(request.NumericId, out var numericId) || !_numerics.TryGetValue(numericId, out var numeric))
                {
                    response.Result = new MobileResult(request.NumericId, MobileResultCodes.InvalidOperation, "No such numeric on this bed");
                    return response;
                }

                if (numeric.ContainsPeriodics())
                {
                    return response;
                }

                var controlId = numeric.Id + "/measure";
                var label = numeric.NumericAttributes.First().Label;
                if (request.RequestType == MobileNumericControlRequestTypes.Invoke && request.Actions.Any(x => x.ControlId == controlId))
                {
                    if (!_measuring.Remove(numeric.Id))
                    {
                        _measuring.Add(numeric.Id);
                    }

                    Console.WriteLine($"{Bed.Bed.Label}: {label} measurement {(_measuring.Contains(numeric.Id) ? "started" : "stopped")}");
                }

                response.Controls.Add(new MobileNumericControl
                {
                    ControlId = controlId,
                    Label = (_measuring.Contains(numeric.Id) ? "Stop " : "Start ") + label,
                    ControlType = MobileNumericControlControlTypes.Action,
                    LimitType = MobileNumericControlLimitTypes.None,
                    OpState = MobileNumericControlOpStates.Enabled
                });
            }

            return response;
        }

        public void Dispose()
        {
            _timer.Dispose();
        }

        /// <summary>
        /// The next recording goes to the subscribers, sent outside the lock: a session's sending waits for its
        /// connection, which may be closing.
        /// </summary>
        private void Next()
        {
            var messages = new List<(Session Session, IMobileDeviceResponse Message)>();
            lock (_lock)
            {
                _position = _position % _recordings.FileCount(BedId) + 1;
                var message = _recordings.Read(BedId, _position);
                if (message is MobilePhysioDataResponse physio)
                {
                    var data = physio.PhysioData;
                    _lastData = data;
                    foreach (var alert in data.Alerts)
                    {
                        alert.IsSilenced |= _acknowledged.Contains(alert.Id);
                        _currentAlerts.RemoveAll(x => x.Id == alert.Id);
                        if (!alert.IsEnded)
                        {
                            _currentAlerts.Add(alert);
                        }
                    }

                    foreach (var numeric in data.Numerics)
                    {
                        _numerics[numeric.Id] = numeric;
                    }

                    messages.AddRange(_subscribers.Select(x => (x.Key, (IMobileDeviceResponse)new MobilePhysioDataResponse(Select(data, x.Value)))));
                }
                else
                {
                    messages.AddRange(_subscribers.Keys.Select(x => (x, message)));
                }
            }

            messages.ForEach(x => x.Session.Push(x.Message));
        }

        /// <summary>
        /// The data types a subscriber asked for; after it subscribed or an alarm was acknowledged, with all the
        /// bed's current alarms and numerics.
        /// </summary>
        private MobilePhysioData Select(MobilePhysioData data, Subscription subscription)
        {
            var selected = data.GetEmptyCollectionCopy();
            if (subscription.DataTypes.HasFlag(MobileDataFormats.Alerts))
            {
                selected.Alerts.AddRange(data.Alerts);
                if (subscription.SendCurrent)
                {
                    selected.Alerts.AddRange(_currentAlerts.Where(x => data.Alerts.All(y => y.Id != x.Id)));
                }
            }

            if (subscription.DataTypes.HasFlag(MobileDataFormats.Numerics))
            {
                selected.Numerics.AddRange(subscription.SendCurrent ? _numerics.Values : data.Numerics);
            }

            subscription.SendCurrent = false;

            if (subscription.DataTypes.HasFlag(MobileDataFormats.Enumerations))
            {
                selected.Enumerations.AddRange(data.Enumerations);
            }

            if (subscription.DataTypes.HasFlag(MobileDataFormats.Waves))
            {
                selected.Waves.AddRange(data.Waves);
            }

            selected.Composites.AddRange(data.Composites);
            selected.Sources.AddRange(data.Sources);
            return selected;
        }

        private sealed class Subscription
        {
            public MobileDataFormats DataTypes { get; set; }

            public bool SendCurrent { get; set; }
        }
    }
}
