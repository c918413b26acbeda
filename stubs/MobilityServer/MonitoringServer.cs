// Stand-in for the hospital's Mobility server: takes CareTouch clients on a plain TCP port (no SSL) and serves
// them the Mobility protocol from its users file, its recordings and its own
// state: the monitored beds, each user's assigned beds and the saved wave strips.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.iX.MobilePhysioData;

namespace MobilityServer
{
    public sealed class MonitoringServer : IDisposable
    {
        /// <summary> From 3.4 on the app sends JSON, which numeric controls, wave strips and passwords need; below 3.5 it stays on plain TCP. </summary>
        public const double ServerVersion = 3.4;

        /// <summary> The newest Mobility client version served. </summary>
        public const double NewestClientVersion = 4.0;

        private readonly object _lock = new object();
        private readonly Dictionary<string, BedFeed> _feeds;
        private readonly Dictionary<string, HashSet<string>> _assignedBeds = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Session> _sessions = new List<Session>();
        private TcpListener _listener;

        public MonitoringServer(Recordings recordings, UserDirectory users)
        {
            Recordings = recordings;
            Users = users;
            _feeds = recordings.Beds.ToDictionary(x => x.Bed.Id, x => new BedFeed(recordings, x));
        }

        public Recordings Recordings { get; }

        public UserDirectory Users { get; }

        public int Port { get; private set; }

        /// <summary> The wave strips saved so far: user, patient, title, sequence. </summary>
        public List<string> SavedWavestrips { get; } = new List<string>();

        public void Start(string host, int port)
        {
            var address = IPAddress.TryParse(host, out var ip) ? ip : Dns.GetHostAddresses(host)[0];
            _listener = new TcpListener(address, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            foreach (var feed in _feeds.Values)
            {
                feed.Start(TimeSpan.FromSeconds(1));
            }

            Task.Run(AcceptClients);
        }

        public void Dispose()
        {
            _listener?.Stop();
            foreach (var feed in _feeds.Values)
            {
                feed.Dispose();
            }

            List<Session> sessions;
            lock (_lock)
            {
                sessions = _sessions.ToList();
            }

            sessions.ForEach(x => x.Disconnect());
        }

        internal BedFeed Feed(string bedId) => bedId != null && _feeds.TryGetValue(bedId, out var feed) ? feed : null;

        /// <summary> The unit's beds with their patients; a user starts with every bed assigned. </summary>
        internal MobileGetMyBedsResponse GetMyBeds(string username, string requestId)
        {
            var response = new MobileGetMyBedsResponse(requestId);
            response.UnitToPatients[Recordings.Unit] = new MobilePatientList();
            response.UnitToPatients[Recordings.Unit].AddRange(Recordings.Beds);
            lock (_lock)
            {
                response.AssignedBeds.AddRange(AssignedBeds(username));
            }

            return response;
        }

        internal MobileAssignBedsResponse AssignBeds(string username, MobileAssignBedsRequest request)
        {
            var response = new MobileAssignBedsResponse(request.RequestId);
            lock (_lock)
            {
                var assigned = AssignedBeds(username);
                foreach (var assignment in request.BedAssignments)
                {
                    if (!Recordings.IsBed(assignment.Key))
                    {
                        response.Results.Add(new MobileResult(assignment.Key, MobileResultCodes.InvalidBedId, "No such bed"));
                        continue;
                    }

                    if (assignment.Value)
                    {
                        assigned.Add(assignment.Key);
                    }
                    else
                    {
                        assigned.Remove(assignment.Key);
                    }

                    response.Results.Add(new MobileResult(assignment.Key, MobileResultCodes.Success, string.Empty));
                }

                Console.WriteLine($"{username}: {assigned.Count} bed(s) assigned");
            }

            return response;
        }

        /// <summary> A strip of a patient on one of the beds, at a sequence of its data, is kept. </summary>
        internal MobileSaveWavestripResponse SaveWavestrip(string username, MobileSaveWavestripRequest request)
        {
            var response = new MobileSaveWavestripResponse { RequestId = request.RequestId, Result = new MobileResult(MobileResultCodes.Success) };
            var bed = Recordings.Beds.FirstOrDefault(x => x.Info.Id == request.PatientId);
            if (bed == null)
            {
                response.Result = new MobileResult(request.PatientId, MobileResultCodes.PatientNotAvailableError, "No such patient");
                return response;
            }

            var strip = $"{username}: wave strip \"{request.Title}\" of {bed.Info.DisplayName} ({bed.Bed.Label}) at sequence {request.Sequence}";
            lock (_lock)
            {
                SavedWavestrips.Add(strip);
            }

            Console.WriteLine(strip + " saved");
            return response;
        }

        internal void Remove(Session session)
        {
            lock (_lock)
            {
                _sessions.Remove(session);
            }

            foreach (var feed in _feeds.Values)
            {
                feed.Unsubscribe(session);
            }
        }

        private HashSet<string> AssignedBeds(string username)
        {
            if (!_assignedBeds.TryGetValue(username, out var assigned))
            {
                assigned = new HashSet<string>(Recordings.Beds.Select(x => x.Bed.Id));
                _assignedBeds[username] = assigned;
            }

            return assigned;
        }

        private async Task AcceptClients()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }

                var session = new Session(this, client);
                lock (_lock)
                {
                    _sessions.Add(session);
                }

                session.Start();
                Console.WriteLine($"{session.Name}: connected");
            }
        }
    }
}
