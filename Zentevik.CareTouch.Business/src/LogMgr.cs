using System;
using System.Collections.Generic;
using System.Linq;
using CareEvent.EventCommunication.Model;
using Zentevik.iX.DependencyInjection;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// The app's log: entries for the server are kept in the local store until the server confirms them; the
    /// platform log and the texts shown to the user go through <see cref="ILogHelper"/>.
    /// </summary>
    public class LogMgr : IComponentResolvable
    {
        private static readonly Lazy<LogMgr> _lazy = new Lazy<LogMgr>(() => ComponentResolver.Resolve<LogMgr>());
        public static LogMgr Instance => _lazy.Value;

        private readonly CareTouchProvider _provider;
        private readonly ILogHelper _logHelper;
        /// <summary>
        /// Resolved on first use only: the communication service is constructed with this LogMgr.
        /// </summary>
        private readonly Lazy<CareTouchCommunicationService> _commService;
        private readonly object _pendingLock = new object();
        /// <summary>
        /// The ids of the stored logs each request of this session carries, by request id, until the server answers.
        /// </summary>
        private readonly Dictionary<string, List<Guid>> _pendingRequests = new Dictionary<string, List<Guid>>();

        public LogMgr() : this(CareTouchProvider.Instance, ComponentResolver.ResolveInterface<ILogHelper>(),
            new Lazy<CareTouchCommunicationService>(() => CareTouchCommunicationService.Instance))
        {
        }

        public LogMgr(CareTouchProvider provider, ILogHelper logHelper, Lazy<CareTouchCommunicationService> commService)
        {
            _provider = provider;
            _logHelper = logHelper;
            _commService = commService;
        }

        /// <summary>
        /// Stores the log and sends it when the server is connected; a log not confirmed goes again with the next
        /// <see cref="SendAllStoredEntries"/>.
        /// </summary>
        public void LogToServer(string message, EventLogSeverities severity = EventLogSeverities.Information, EventLogTypes logType = EventLogTypes.Log)
        {
            var log = new EventLog(GetFormattedLog(message))
            {
                Severity = severity,
                LogType = logType
            };
            _provider.StoreLog(log);
            if (_commService.Value.IsConnected)
            {
                Send(new List<EventLog> { log });
            }
        }

        public void LogInternally(string message, EventLogSeverities severity = EventLogSeverities.Information)
        {
            _logHelper.LogInternally(message, severity);
        }

        public string GetFormattedLog(string message)
        {
            return _logHelper.GetFormattedLog(message);
        }

        public void ShowTextLog(string text)
        {
            _logHelper.ShowTextLog(text);
        }

        /// <summary>
        /// Sends every stored log, on a new session: requests of an earlier session get no answer.
        /// </summary>
        public void SendAllStoredEntries()
        {
            if (!_commService.Value.IsConnected)
            {
                return;
            }

            lock (_pendingLock)
            {
                _pendingRequests.Clear();
            }

            Send(_provider.GetLogs(DateTime.MinValue));
        }

        /// <summary>
        /// The server has the logs of the answered request: they leave the store.
        /// </summary>
        public void ProcessLogResponse(EventLogResponse logResponse)
        {
            List<Guid> logIds;
            lock (_pendingLock)
            {
                if (!_pendingRequests.TryGetValue(logResponse.RequestId, out logIds))
                {
                    return;
                }

                _pendingRequests.Remove(logResponse.RequestId);
            }

            foreach (var logId in logIds)
            {
                _provider.DeleteLog(logId);
            }
        }

        private void Send(IEnumerable<EventLog> logs)
        {
            var request = new EventLogRequest(Guid.NewGuid().ToString());
            request.Logs.AddRange(logs);
            if (request.Logs.Count == 0)
            {
                return;
            }

            lock (_pendingLock)
            {
                _pendingRequests[request.RequestId] = request.Logs.Select(x => x.Id).ToList();
            }

            _commService.Value.SendMessage(request);
        }
    }
}
