/*
 * Integration tests that drive the client communication manager, through the TestClient helper,
 * against an in-process EventServer over loopback. Most tests share one server from ServerFixture
 * through an xUnit collection. Text built with a new Guid lets Expect filters pick out this test's
 * own event among traffic from other tests. Expect waits for an incoming message of the given type
 * that matches an optional predicate. The reconnect test starts and drops its own servers so the
 * shared one is never interrupted. Clients are disposed by using blocks, which closes their
 * sessions before the next test runs.
 */
using System;
using System.Linq;
using CareEvent.EventCommunication.Model;
using CareEventServer;
using Xunit;

namespace CareEvent.Tests
{
    /// <summary>
    /// CareEvent.EventCommunication's CareTouchCommunicationMgr against the CareEvent server stand-in over loopback.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class ClientServerTests
    {
        /// <summary>
        /// This is the same server instance for every test in the collection, so its users and
        /// events persist between tests.
        /// </summary>
        private readonly EventServer _server;

        /// <summary>
        /// xUnit supplies the fixture because the class belongs to the collection, and all tests in
        /// that collection run one at a time.
        /// </summary>
        public ClientServerTests(ServerFixture fixture)
        {
            _server = fixture.Server;
        }

        /// <summary>
        /// Returns a connected client whose login has already succeeded; the caller owns it and
        /// must dispose it.
        /// </summary>
        private TestClient LoggedIn(string username, string password)
        {
            var client = new TestClient(_server.Port);
            Assert.Equal(EventResults.Success, client.Login(username, password).Result.Result);
            return client;
        }

        [Fact]
        public void KeepsASessionWithLockdownSessionKeyAndPing()
        {
            // SSL is tried first; the plain-text server closes it and the client falls back.
            using (var client = new TestClient(_server.Port, isInitialAttemptSsl: true))
            {
                // The wait covers the failed SSL attempt and the plain fallback, so requests are
                // sent only once a session exists.
                client.WaitForStatus(ConnectionStatuses.Connected);
                // Requests carry the session key derived from the lockdown challenge.
                client.Mgr.SendMessage(new EventSettingsRequest("GlobalSettingsRequest"));
                // The response answers a request sent right after connecting, so the session key
                // must already be in place; the server reports KeepActiveTimer as "1".
                Assert.Equal("1", client.Expect<EventSettingsResponse>().Settings[EventManagementSettings.KeepActiveTimer]);
                client.WaitForPingResponse();
                // Ping and settings traffic must both parse on the client, or they would show up
                // in InvalidMessages.
                Assert.Empty(client.InvalidMessages);
            }
        }

        [Fact]
        public void ReconnectsAfterTheServerDropsTheConnection()
        {
            // Port 0 lets the OS pick a free port, and first.Port reads it back after Start.
            var first = new EventServer(new ServerData(), ServerFixture.Key);
            first.Start("127.0.0.1", 0);
            using (var client = new TestClient(first.Port))
            {
                // Disposing the server drops the live connection, so the client must report
                // Disconnected before a new server appears.
                first.Dispose();
                client.WaitForStatus(ConnectionStatuses.Disconnected);
                // A Connected subscriber may send at once: the session key is already set.
                client.Mgr.ConnectionStatusChanged += (sender, args) =>
                {
                    if (args.Status == ConnectionStatuses.Connected)
                    {
                        client.Mgr.SendMessage(new EventSettingsRequest("onConnected"));
                    }
                };

                using (var second = new EventServer(new ServerData(), ServerFixture.Key))
                {
                    // The second server binds the first one's port, so the client reconnects to
                    // the address it already has.
                    second.Start("127.0.0.1", first.Port);
                    // On reconnection the lockdown access response is expected before the answer
                    // to the onConnected request.
                    client.Expect<EventLockdownAccessResponse>();
                    client.Expect<EventSettingsResponse>(r => r.RequestId == "onConnected");
                    client.Mgr.SendMessage(new EventSettingsRequest("again"));
                    client.Expect<EventSettingsResponse>(r => r.RequestId == "again");
                }
            }
        }

        [Fact]
        public void LogsInAndRefusesAWrongPassword()
        {
            using (var client = new TestClient(_server.Port))
            {
                // A refused password leaves the connection usable: the next login on the same
                // client succeeds.
                Assert.Equal(EventResults.CredentialFailed, client.Login("dana", "not-her-password").Result.Result);

                var response = client.Login("casey", "casey123");
                Assert.Equal(EventResults.Success, response.Result.Result);
                Assert.Equal("Adams, Casey", response.UserDisplayName);
                // After a successful login the server pushes the user's settings without a
                // separate request.
                Assert.Equal(UserStatuses.Available, client.Expect<EventUserSettingsResponse>().UserStatus);
            }
        }

        [Fact]
        public void PushedEventArrivesParsed()
        {
            using (var fay = LoggedIn("fay", "fay123"))
            {
                var text = "Tachy 162>140 " + Guid.NewGuid();
                // The event is raised from a comma-separated line of location, severity and text.
                // Zone, patient and callback details are filled from the server's data for that
                // location.
                _server.RaiseEvent("Tele1, High, " + text);

                var received = fay.Expect<EventInfo>(e => e.Text == text);
                Assert.Equal(EventSeverities.High, received.Severity);
                Assert.Equal("Tele1", received.Location);
                Assert.Equal("Tele 3S", received.Zone);
                Assert.Equal("Doe, John", received.PatientDisplayName);
                Assert.Equal("10020", received.Actions[EventActions.Callback]);
            }
        }

        [Fact]
        public void EventStatusUpdateChangesTheEventForTheOtherClient()
        {
            using (var casey = LoggedIn("casey", "casey123"))
            using (var dana = LoggedIn("dana", "dana123"))
            {
                var text = "ST Multi " + Guid.NewGuid();
                _server.RaiseEvent("ICU-2, Medium, " + text);
                var raised = casey.Expect<EventInfo>(e => e.Text == text);
                // Both logged-in clients receive the same raised event; the second Expect just
                // drains it before the update is checked.
                dana.Expect<EventInfo>(e => e.Text == text);
                Assert.True(raised.CanEscalate);

                // The request id "accept" is what ties the status response to this request.
                casey.Mgr.SendMessage(new EventStatusUpdate("accept") { EventId = raised.EventId, Action = EventActions.Accept, Username = "casey" });
                Assert.Equal(EventResults.Success, casey.Expect<EventStatusResponse>(r => r.RequestId == "accept").Result.Result);

                Assert.Equal(EventActions.Accept, dana.Expect<EventStatusUpdate>(u => u.EventId == raised.EventId).Action);
                // Fetching the event again shows its state after the accept: it can no longer
                // escalate, and its update sequence has moved past the original one.
                dana.Mgr.SendMessage(new GenericRequest("details", GenericRequestTypes.EventRequest) { Id = raised.EventId });
                var changed = dana.Expect<EventInfo>(e => e.RequestId == "details");
                Assert.False(changed.CanEscalate);
                Assert.True(changed.LastUpdateSequenceId > raised.SequenceId);
            }
        }

        [Fact]
        public void ChatMessageReachesItsRecipientWithDeliveredAndReadBackToTheSender()
        {
            using (var evan = LoggedIn("evan", "evan123"))
            using (var glen = LoggedIn("glen", "glen123"))
            {
                var message = new ChatMessage { SenderId = evan.UserId, Message = "Tele3 needs a look" };
                message.Recipients.Add(glen.UserId);
                evan.Mgr.SendMessage(message);

                var received = glen.Expect<ChatMessage>(m => m.Id == message.Id);
                Assert.Equal("Tele3 needs a look", received.Message);
                Assert.Equal("Carter, Evan", received.SenderName);
                // In the Delivered update, SenderId is the recipient that got the message, and
                // GroupId carries the conversation id.
                var delivered = evan.Expect<ChatMessageUpdate>(u => u.Id == message.Id && u.UpdateType == MessageStatuses.Delivered);
                Assert.Equal(glen.UserId, delivered.SenderId);
                Assert.Equal(received.ConversationId, delivered.GroupId);

                // As the app answers a received message: read, from this user to the rest of the group.
                var read = new ChatMessageUpdate { Id = received.Id, UpdateType = MessageStatuses.Read, SenderId = glen.UserId, GroupId = received.ConversationId };
                // The read update is addressed back to the original sender, who receives it with
                // the reader as SenderId.
                read.RecipientIds.Add(evan.UserId);
                glen.Mgr.SendMessage(read);
                Assert.Equal(glen.UserId, evan.Expect<ChatMessageUpdate>(u => u.Id == message.Id && u.UpdateType == MessageStatuses.Read).SenderId);
            }
        }

        [Fact]
        public void TopologyUnitInfoAndBedInfoRequestsAreAnswered()
        {
            using (var hope = LoggedIn("hope", "hope123"))
            {
                hope.Mgr.SendMessage(new GenericRequest("topology", GenericRequestTypes.TopologyRequest));
                // This user's topology has one institution whose two zones carry per-zone
                // assignment flags: the first assigned, the second not.
                var institution = Assert.Single(hope.Expect<TopologyResponse>().InstitutionList);
                Assert.Equal(new[] { "ICU", "Tele 3S" }, institution.Zones.Select(z => z.Name));
                Assert.Equal(new[] { true, false }, institution.Zones.Select(z => z.IsAssigned));
                Assert.Equal(4, institution.Zones[0].Locations.Count);

                hope.Mgr.SendMessage(new GenericRequest("unit", GenericRequestTypes.UnitInfo) { Institution = "General Hospital", Zone = "ICU" });
                // The unit request is narrowed by institution and zone, so exactly one institution
                // and one zone come back.
                var unit = Assert.Single(Assert.Single(hope.Expect<UnitInfoResponse>().Institutions).Zones);
                Assert.Contains(unit.Roles, r => r.Name == "Charge Nurse" && r.UserList.Any(u => u.DisplayName == "Adams, Casey"));

                hope.Mgr.SendMessage(new GenericRequest("bed", GenericRequestTypes.BedInfo) { Institution = "General Hospital", Zone = "ICU", Location = "ICU-4" });
                var bed = Assert.Single(Assert.Single(Assert.Single(hope.Expect<BedInfoResponse>().Institutions).Zones).Locations);
                Assert.Equal("Dale, Ivy", bed.Patient.DisplayName);
                Assert.Equal(new DateTime(1990, 2, 1), bed.Patient.Dob);
                // The assigned nurse for the bed is reported as connected.
                Assert.True(Assert.Single(bed.Roles.Single(r => r.Name == "Nurse").UserList).IsConnected);
            }
        }

        [Fact]
        public void EncryptedAndJsonMessagesRoundTrip()
        {
            using (var glen = LoggedIn("glen", "glen123"))
            {
                // GetUsersRequest and its response travel encrypted.
                glen.Mgr.SendMessage(new GetUsersRequest { RequestId = "users", RequestType = UsersRequestTypes.AllUsers });
                var users = glen.Expect<GetUsersResponse>(r => r.RequestId == "users").Users;
                var self = users.Single(u => u.Id == glen.UserId);
                // The requesting user appears in the list as connected, with a single assignment
                // to one zone.
                Assert.True(self.IsConnected);
                Assert.Equal("Tele 3S", Assert.Single(Assert.Single(self.Assignments).Zones).Name);
                var ivy = users.Single(u => u.DisplayName == "Grant, Ivy");
                Assert.False(ivy.IsConnected);
                Assert.Equal(UserStatuses.Offline, ivy.UserStatus);

                // Staff assignments travel as JSON.
                var request = new StaffAssignmentsGetRequest { RequestId = "staff" };
                // Only one unit is requested. ICU still comes back in the response but without its
                // locations, so LocationsIncluded is false for it.
                request.RequestedUnitIds.Add("Tele 3S");
                glen.Mgr.SendMessage(request);
                var units = Assert.Single(glen.Expect<StaffAssignmentsResponse>(r => r.RequestId == "staff").Institutions).Units;
                var tele = units.Single(u => u.Name == "Tele 3S");
                Assert.True(tele.UnitRoles.Single(r => r.Name == "Charge Nurse").IsAssigned);
                Assert.Equal(new[] { "Nurse" }, tele.Locations.Single(l => l.Label == "Tele3").AssignedRoles);
                Assert.False(units.Single(u => u.Name == "ICU").LocationsIncluded);
            }
        }
    }
}
