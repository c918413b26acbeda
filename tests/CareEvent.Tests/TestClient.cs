using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using CareEvent.EventCommunication.Client;
using CareEvent.EventCommunication.Model;
using CareEventServer;
using Xunit;

namespace CareEvent.Tests
{
    /// <summary>
    /// One server stand-in, loaded from its shipped data file, for the tests of the collection.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// The server and every client parser use this same key, so each side can read what the
        /// other sends.
        /// </summary>
        public const string Key = Program.DefaultKey;

        public ServerFixture()
        {
            var data = ServerData.Load(Path.Combine(AppContext.BaseDirectory, "data.json"));
            // A ping every second keeps the session tests short.
            data.Server.Settings[EventManagementSettings.KeepActiveTimer] = "1";
            Server = new EventServer(data, Key);
            Server.Start("127.0.0.1", 0);
        }

        public EventServer Server { get; }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    /// <summary>
    /// xUnit builds one ServerFixture for all test classes marked with this collection name and
    /// disposes it after the last of them.
    /// </summary>
    [CollectionDefinition(Name)]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
        public const string Name = "CareEvent server stand-in";
    }

    /// <summary>
    /// A CareTouchCommunicationMgr connected to the server stand-in, keeping what it receives so a
    /// test can wait for a message.
    /// </summary>
    internal sealed class TestClient : IDisposable
    {
        private const int TimeoutMs = 5000;
        /// <summary>
        /// The _messages list is also the lock object and monitor for _statuses, _pingResponses and
        /// InvalidMessages. Every change goes through Add, and every check goes through WaitUntil.
        /// </summary>
        private readonly List<IEventMessage> _messages = new List<IEventMessage>();
        private readonly List<ConnectionStatuses> _statuses = new List<ConnectionStatuses>();
        private int _pingResponses;

        public TestClient(int port, bool isInitialAttemptSsl = false)
        {
            var settings = new EventSettingsResponse();
            settings.Settings[EventManagementSettings.KeepActiveTimer] = "1";
            // The client's own KeepActiveTimer matches the fixture's one-second setting.
            Mgr = new CareTouchCommunicationMgr("127.0.0.1", port, isInitialAttemptSsl, new EventInfoParser(ServerFixture.Key), settings);
            Mgr.MessageReceived += (sender, args) => Add(() => _messages.Add(args.Object));
            Mgr.ConnectionStatusChanged += (sender, args) => Add(() => _statuses.Add(args.Status));
            Mgr.PingResponseReceived += (sender, args) => Add(() => _pingResponses++);
            Mgr.InvalidMessageReceived += (sender, args) => Add(() => InvalidMessages.Add(args.Message));
            Mgr.Start();
            // The session key is set before the lockdown response is handed on.
            Expect<EventLockdownAccessResponse>();
        }

        public CareTouchCommunicationMgr Mgr { get; }

        public List<string> InvalidMessages { get; } = new List<string>();

        public Guid UserId { get; private set; }

        public EventAuthenticationResponse Login(string username, string password)
        {
            Mgr.SendMessage(new EventAuthenticationRequest { Username = username, Password = password, IsManualLogin = true });
            var response = Expect<EventAuthenticationResponse>();
            UserId = response.UserId;
            return response;
        }

        /// <summary>
        /// Takes the first received message of type T that matches, waiting for it if need be.
        /// </summary>
        public T Expect<T>(Func<T, bool> match = null) where T : class, IEventMessage
        {
            T found = null;
            WaitUntil(() =>
            {
                found = _messages.OfType<T>().FirstOrDefault(m => match == null || match(m));
                // Removing the match means a later Expect never returns the same message twice.
                // Messages that arrived earlier but did not match stay queued for later calls.
                return found != null && _messages.Remove(found);
            }, typeof(T).Name);
            return found;
        }

        public void WaitForStatus(ConnectionStatuses status)
        {
            // Removes one occurrence of the status, so waiting twice for the same status needs two
            // reports of it.
            WaitUntil(() => _statuses.Remove(status), status.ToString());
        }

        public void WaitForPingResponse()
        {
            // The count is never reset, so any ping response since construction satisfies this.
            WaitUntil(() => _pingResponses > 0, "ping response");
        }

        private void Add(Action add)
        {
            lock (_messages)
            {
                add();
                // PulseAll wakes every thread blocked in WaitUntil so it can test its condition
                // again.
                Monitor.PulseAll(_messages);
            }
        }

        private void WaitUntil(Func<bool> condition, string what)
        {
            var stopwatch = Stopwatch.StartNew();
            lock (_messages)
            {
                while (!condition())
                {
                    // The budget is counted from the first check, not per wakeup. For example,
                    // after 4,200 ms it waits at most 800 ms more; at 5,000 ms or later the
                    // assertion fails with "no <what> within 5000 ms".
                    var left = TimeoutMs - (int)stopwatch.ElapsedMilliseconds;
                    Assert.True(left > 0, string.Format(CultureInfo.InvariantCulture, "no {0} within {1} ms", what, TimeoutMs));
                    // Monitor.Wait releases the lock while it sleeps, which lets Add record the
                    // next message, and takes the lock back before the condition is tested again.
                    Monitor.Wait(_messages, left);
                }
            }
        }

        public void Dispose()
        {
            Mgr.Dispose();
        }
    }
}
