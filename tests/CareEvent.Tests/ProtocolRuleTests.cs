/*
 * Tests for the event protocol: how message blocks are framed, how StreamedBlockParser rebuilds
 * blocks from a byte stream that arrives in pieces, how the session key is derived, and how the
 * parser reports blocks it cannot read. Further tests check that the parser skips empty and
 * unknown XML elements, and that every message type survives a write-and-read round trip. The
 * tests share one EventInfoParser built with ServerFixture.Key, so writer and reader hold the same
 * key. A parser built with a second key stands in for a peer with a different key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using CareEvent.EventCommunication.Client;
using CareEvent.EventCommunication.Model;
using Xunit;
using Zentevik.Platform;

namespace CareEvent.Tests
{
    /// <summary>
    /// The rules the client and server rest on: framing, the session key, and how the parser reads
    /// blocks.
    /// </summary>
    public class ProtocolRuleTests
    {
        /// <summary>
        /// A key that differs from ServerFixture.Key; it shows that the key changes the session key
        /// and that a block written under it can't be read by the shared parser.
        /// </summary>
        private const string OtherKey = "00112233445566778899AABBCCDDEEFF00112233445566778899AABBCCDDEEFF";
        private readonly EventInfoParser _parser = new EventInfoParser(ServerFixture.Key);

        [Fact]
        public void FramesCountLengthAndFlagAndSplitBackAtAnyCut()
        {
            // With true, GetEventObjectBinary writes the whole frame, including the 4-byte length
            // prefix.
            var ping = _parser.GetEventObjectBinary(new EventPingRequest("1"), true);
            var json = _parser.GetEventObjectBinary(new StaffAssignmentsGetRequest(), true);
            var secret = _parser.GetEventObjectBinary(new ChangePasswordRequest { NewPassword = "new" }, true);
            // The length counts its own four bytes, the flag byte and the body.
            Assert.Equal(ping.Length, BitConverter.ToInt32(ping, 0));
            // Without the prefix the output is exactly four bytes shorter, so a frame is the
            // prefix followed by the flag-and-body block.
            Assert.Equal(_parser.GetEventObjectBinary(new EventPingRequest("1"), false).Length + 4, ping.Length);
            // Byte 4 is the flag byte right after the prefix: the ping goes as plain XML (0), the
            // staff assignments request as JSON, and the password change as both JSON and
            // encrypted.
            Assert.Equal(new byte[] { 0, (byte)EventMessagePropertyBits.IsJson, (byte)(EventMessagePropertyBits.IsJson | EventMessagePropertyBits.IsEncrypted) },
                new[] { ping[4], json[4], secret[4] });

            // The three frames sit back to back, and the loop cuts at positions 1, 6, 11, and so
            // on, so over the passes the cut lands inside a prefix, on a flag byte and inside a
            // body.
            var stream = ping.Concat(json).Concat(secret).ToArray();
            for (var cut = 1; cut < stream.Length; cut += 5)
            {
                // Each pass uses a fresh parser with a 4-byte header, so no data is left over from
                // an earlier pass.
                var blocks = new StreamedBlockParser(4, EventDefinitions.MaxAcceptedMessageSize);
                var headers = new List<byte[]>();
                var payloads = new List<byte[]>();
                blocks.AddData(stream, 0, cut);
                // Partial input is not an error: Consume returns true and keeps the incomplete
                // block until the rest arrives through the second AddData.
                Assert.True(blocks.Consume(headers, payloads));
                blocks.AddData(stream, cut, stream.Length - cut);
                Assert.True(blocks.Consume(headers, payloads));
                // Payloads come out without the 4-byte header, so each starts at the flag byte
                // that GetEventObject expects; the types must match the order of the frames.
                Assert.Equal(new[] { EventMessages.PingRequest, EventMessages.StaffAssignmentsGetRequest, EventMessages.ChangePasswordRequest },
                    payloads.Select(p => _parser.GetEventObject(p, out _).Type));
            }
        }

        [Fact]
        public void BlockParserKeepsAnEmptyBlockAndRefusesANegativeLength()
        {
            var headers = new List<byte[]>();
            var payloads = new List<byte[]>();
            var empty = new StreamedBlockParser(4, 16);
            // A length of 4 counts only the header itself, so the block has an empty payload, and
            // that empty payload is still added to the list.
            empty.AddData(BitConverter.GetBytes(4), 0, 4);
            Assert.True(empty.Consume(headers, payloads));
            Assert.Empty(Assert.Single(payloads));

            var negative = new StreamedBlockParser(4, 16);
            // A length of 3 is smaller than the header, which leaves a negative body length, so
            // Consume returns false.
            negative.AddData(BitConverter.GetBytes(3), 0, 4);
            Assert.False(negative.Consume(headers, payloads));
        }

        [Fact]
        public void SessionKeyIsTheUppercaseSaltedSha256OfTheChallenge()
        {
            const string challenge = "0A1B2C3D4E5F60718293A4B5C6D7E8F9";
            // The expected value is computed independently: the challenge bytes followed by the
            // key bytes, hashed with SHA-256 and written as uppercase hex by Convert.ToHexString.
            var expected = Convert.ToHexString(SHA256.HashData(Convert.FromHexString(challenge).Concat(Convert.FromHexString(ServerFixture.Key)).ToArray()));

            Assert.Equal(expected, _parser.GetSessionKey(challenge));
            // Changing only the key, or only the last hex digit of the challenge, must change the
            // result.
            Assert.NotEqual(expected, new EventInfoParser(OtherKey).GetSessionKey(challenge));
            Assert.NotEqual(expected, _parser.GetSessionKey("0A1B2C3D4E5F60718293A4B5C6D7E8FA"));
        }

        [Fact]
        public void ParserReportsBlocksItCannotRead()
        {
            // Builds a block from a chosen flag byte and a UTF-8 body, with no length prefix,
            // which is the form GetEventObject reads.
            IEventMessage Read(byte flags, string body, out Exception exception) =>
                _parser.GetEventObject(new[] { flags }.Concat(Encoding.UTF8.GetBytes(body)).ToArray(), out exception);

            // An unknown root element and a truncated XML body each give null together with an
            // exception that names the cause.
            Assert.Null(Read(0, "<Hello/>", out var unknownRoot));
            Assert.NotNull(unknownRoot);
            Assert.Null(Read(0, "<PingRequest><RequestId>", out var cutShort));
            Assert.NotNull(cutShort);
            // JSON without a Type field can't be mapped to a message, so the result is null and an
            // exception is reported.
            Assert.Null(Read((byte)EventMessagePropertyBits.IsJson, "{\"RequestId\":\"1\"}", out var noType));
            Assert.NotNull(noType);
            // A known message that is not sent as JSON has no JSON parser: null without a cause.
            Assert.Null(Read((byte)EventMessagePropertyBits.IsJson, "{\"Type\":1}", out var xmlOnly));
            Assert.Null(xmlOnly);

            // The block is written by a parser holding the other key; the shared parser can't read
            // it and returns null with an exception.
            var foreign = new EventInfoParser(OtherKey).GetEventObjectBinary(new GetUsersRequest { RequestId = "1" }, false);
            Assert.Null(_parser.GetEventObject(foreign, out var wrongKey));
            Assert.NotNull(wrongKey);
        }

        [Fact]
        public void ParserReadsPastEmptyAndUnknownElements()
        {
            IEventMessage Read(string body)
            {
                // The read runs on a task with a 5-second limit, so a parser that never gets past
                // an empty or unknown element fails the test instead of hanging it; the body
                // becomes the failure message.
                var read = Task.Run(() => _parser.GetEventObject(new byte[] { 0 }.Concat(Encoding.UTF8.GetBytes(body)).ToArray(), out _));
                Assert.True(read.Wait(5000), body);
                return read.Result;
            }

            Assert.IsType<EventPingRequest>(Read("<PingRequest v=\"1.0\"/>"));
            // The Type attribute value 1 must read as SettingsRequestType.Write.
            Assert.Equal(SettingsRequestType.Write, ((EventSettingsRequest)Read("<SettingsRequest v=\"1.0\" Type=\"1\"/>")).RequestType);

            var delegator = Guid.NewGuid();
            // A Delegate whose Id is Guid.Empty must mark the delegate as removed; the Delegator
            // element has a child element, and UserStatus 2 must read as Busy.
            var update = (EventUserSettingsUpdate)Read("<UserSettingsUpdate v=\"1.0\"><Settings><Delegate Id=\"" + Guid.Empty +
                "\"/><Delegator Id=\"" + delegator + "\"><DisplayName>Dana</DisplayName></Delegator><UserStatus>2</UserStatus></Settings></UserSettingsUpdate>");
            Assert.True(update.IsDelegateRemoved);
            Assert.Equal(delegator, update.Delegator.Id);
            Assert.Equal(UserStatuses.Busy, update.UserStatus);

            var recipient = Guid.NewGuid();
            // The unknown, empty Note element comes before the RecipientId and must be skipped,
            // not end the list.
            var chat = (ChatMessage)Read("<Message v=\"1.0\"><RecipientIds><Note/><RecipientId>" + recipient + "</RecipientId></RecipientIds></Message>");
            Assert.Equal(new[] { recipient }, chat.Recipients);
            // The same Guid is used here as a message id, to check the MessageIds list the same
            // way.
            var statusUpdate = (ChatMessageUpdate)Read("<MessageStatusUpdate v=\"1.0\"><MessageIds><Note/><MessageId>" + recipient + "</MessageId></MessageIds></MessageStatusUpdate>");
            Assert.Equal(new[] { recipient }, statusUpdate.MessageIds);

            // Alias elements placed among the zones and beds must be skipped, while the empty Zone
            // and Institution elements must still appear in the result.
            var topology = (TopologyResponse)Read("<TopologyResponse v=\"1.2\" RequestId=\"1\"><Institution Name=\"North\"><Alias Name=\"N\"/>" +
                "<Zone Name=\"ICU\"><Bed Label=\"ICU-1\"/><Alias Name=\"I\"/><Bed Label=\"ICU-2\"/></Zone><Zone Name=\"Ward\"/></Institution>" +
                "<Institution Name=\"South\"/></TopologyResponse>");
            Assert.Equal(new[] { "North", "South" }, topology.InstitutionList.Select(i => i.Name));
            Assert.Equal(new[] { "ICU", "Ward" }, topology.InstitutionList[0].Zones.Select(z => z.Name));
            Assert.Equal(new[] { "ICU-1", "ICU-2" }, topology.InstitutionList[0].Zones[0].Locations.Select(l => l.Label));
        }

        [Fact]
        public void EveryMessageReadsBackAsItsOwnType()
        {
            // One instance of each message type, built with its constructor defaults or minimal
            // arguments.
            var messages = new IEventMessage[]
            {
                new EventPingRequest("1"), new EventPingResponse("1"), new EventLockdownAccessRequest("1", "vendor", 7.2),
                new EventLockdownAccessResponse("1", 7.0, "0A1B", new EventResult()), new EventSettingsRequest("1"), new EventSettingsResponse(),
                new EventAuthenticationRequest("1"), new EventAuthenticationResponse("1", new EventResult()), new EventUserSettingsUpdate("1"),
                new EventUserSettingsResponse("1", new EventResult()), new EventInfo(), new EventStatusUpdate("1"), new EventStatusResponse(),
                new GenericRequest("1", GenericRequestTypes.TopologyRequest), new TopologyResponse("1"), new UnitInfoResponse("1"),
                new BedInfoResponse("1"), new GroupDetailsResponse("1"), new SyncEventsResponse(), new SyncMessagesResponse("1"),
                new GetMyAssignmentsRequest("1"), new GetMyAssignmentsResponse("1"), new GetAvailableDelegatesRequest("1"),
                new GetAvailableDelegatesResponse("1"), new GetUsersRequest(), new GetUsersResponse(), new GetProviderNoteLocationsRequest("1"),
                new GetProviderNoteLocationsResponse("1"), new PatientEventsRequest(), new PatientEventsResponse(), new ChatMessage(),
                new ChatMessageUpdate(), new EventErrorResponse(), new AudioSyncRequest("1"), new AudioSyncResponse("1"),
                new GetAudioFileRequest("1"), new GetAudioFileResponse("1"), new EventLogRequest("1"), new EventLogResponse("1"),
                new StaffAssignmentsGetRequest(), new StaffAssignmentsUpdateRequest(), new StaffAssignmentsClearRequest(),
                new StaffAssignmentsResponse(), new LocationSettingsGetRequest(), new LocationSettingsResponse(),
                new NeolookVideoGetRequest(), new NeolookVideoResponse(), new ChangePasswordRequest(), new ChangePasswordResponse()
            };

            // Each message is written without a prefix and read back; the names of types that come
            // back null or as another type are collected, so a failure lists them all at once.
            var unreadable = messages.Where(m => _parser.GetEventObject(_parser.GetEventObjectBinary(m, false), out _)?.GetType() != m.GetType())
                .Select(m => m.GetType().Name);
            Assert.Empty(unreadable);
        }

        [Fact]
        public void InstitutionListsReadBackEveryInstitution()
        {
            // Builds an institution with one zone, one bed, one role and one user, each labelled
            // from the name, so the data read back can be told apart.
            EventInstitution Institution(string name)
            {
                var bed = new EventLocation("Bed " + name);
                var role = new EventRole("Nurse");
                role.UserList.Add(new EventUser { Id = Guid.NewGuid(), DisplayName = "Nurse " + name });
                bed.Roles.Add(role);
                var zone = new EventZone("Unit " + name);
                zone.Locations.Add(bed);
                var institution = new EventInstitution(name);
                institution.Zones.Add(zone);
                return institution;
            }

            // An institution with nothing in it is written as an empty element.
            var bedInfo = new BedInfoResponse("1") { Institutions = { Institution("North"), new EventInstitution("East"), Institution("South") } };
            // Only institutions with content, to compare against the list that has the empty one
            // in the middle.
            var unitInfo = new UnitInfoResponse("1") { Institutions = { Institution("North"), Institution("South") } };

            var bedInfoRead = (BedInfoResponse)_parser.GetEventObject(_parser.GetEventObjectBinary(bedInfo, false), out _);
            var unitInfoRead = (UnitInfoResponse)_parser.GetEventObject(_parser.GetEventObjectBinary(unitInfo, false), out _);
            Assert.Equal(new[] { "North", "East", "South" }, bedInfoRead.Institutions.Select(i => i.Name));
            Assert.Equal(new[] { "North", "South" }, unitInfoRead.Institutions.Select(i => i.Name));
            // Index 2 is the institution after the empty one; its nested user must survive, which
            // shows reading resumes correctly after the empty element.
            Assert.Equal("Nurse South", bedInfoRead.Institutions[2].Zones.Single().Locations.Single().Roles.Single().UserList.Single().DisplayName);
        }
    }
}
