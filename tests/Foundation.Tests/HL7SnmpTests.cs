/*
 * Exercises the HL7 decoder and the SNMP value and client code. The HL7 tests feed text framed by
 * a start character and an end pair, then check message splitting, field access, escape handling
 * and error flags. The SNMP tests round-trip BER values, then start LoopbackAgent, which serves an
 * SnmpDataCache through the manager's own UDP handling. SnmpClientMgr then runs a get and table
 * walks against it. Replies arrive through the SnmpDataReceived event and go into a
 * BlockingCollection, so the test thread can wait for them with a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;
using Zentevik.Platform;

namespace Foundation.Tests
{
    public class HL7SnmpTests
    {
        /// <summary>
        /// The frame characters around each message: a vertical tab before it, and a file separator
        /// plus carriage return after it.
        /// </summary>
        private const string Start = "\v";
        private const string End = "\x1c\r";
        /// <summary>
        /// A header segment shared by most messages here; it carries the message type ORU^R01 that
        /// the first test reads back.
        /// </summary>
        private const string Msh = "MSH|^~\\&|ZENTEVIK^00147800FDCA^EUI-64|HOSP1||IXREPORT|20240102||ORU^R01|477157|P|2.3\r";

        [Fact]
        public void HL7Decode_SplitsBufferIntoMessagesAndKeepsPartialTail()
        {
            // Two complete messages, then a third with a start character but no end, which must
            // come back as the partial tail for the next read.
            string buffer = Start + Msh + "PID|||12345||Doe^John~Roe^Jane\r" + End
                          + Start + Msh + "OBX|1|NM|HR||72\r" + End
                          + Start + "MSH|^~\\&|PART";

            HL7MessageList messages = HL7Decoder.Decode(buffer, out string partial);

            Assert.Equal(2, messages.Count);
            Assert.Equal(Start + "MSH|^~\\&|PART", partial);
            HL7Message first = messages[0];
            Assert.False(first.HasErrors);
            Assert.Equal("ORU^R01", first.Type);
            // The sending application field splits on ^, so component index 1 is its second part.
            Assert.Equal("00147800FDCA", first.Header.SendingApplication.SubFields[0].Components[1].ToString());
            HL7Segment pid = first[HL7Message.Pid][0];
            // Fields is zero-based after the segment id, so in PID|||12345||Doe^John~Roe^Jane
            // index 4 is the name field. The ~ splits it into two repetitions and ^ into
            // components, which makes SubFields[1].Components[1] the value Jane.
            Assert.Equal("Jane", pid.Fields[4].SubFields[1].Components[1].ToString());
            // ToString rebuilds the segment from its fields without the trailing carriage return.
            Assert.Equal("PID|||12345||Doe^John~Roe^Jane", pid.ToString());
            Assert.Equal("72", messages[1][HL7Message.Obx][0].Fields[4].ToString());
        }

        [Fact]
        public void HL7Decode_UndoesEscapesAfterSplitting()
        {
            // Escapes are undone only after splitting, so \F\, \S\, \T\, \R\ and \E\ become
            // literal |, ^, &, ~ and \ inside the first component, while \H\ and \N\ drop out. The
            // raw ^ and & after them still split, giving a second component with x and y.
            HL7Message msg = HL7Decoder.Decode(Start + Msh + "NTE|1||a\\F\\b\\S\\c\\T\\d\\R\\e\\E\\f\\H\\g\\N\\^x&y\r" + End);

            HL7SubField text = msg["NTE"][0].Fields[2].SubFields[0];
            Assert.Equal(2, text.Components.Count);
            Assert.Equal("a|b^c&d~e\\fg", text.Components[0].SubComponents[0]);
            Assert.Equal(new[] { "x", "y" }, text.Components[1].SubComponents);
        }

        /// <summary>
        /// Errors combine as flags, so missing start and end together give both bits. A PID ahead
        /// of the MSH still counts as a missing header. A bare MSH reports UnknownError alone.
        /// </summary>
        [Theory]
        [InlineData(Start + Msh + End, HL7DecoderErrors.Success)]
        [InlineData(Msh + End, HL7DecoderErrors.MissingStartChar)]
        [InlineData(Start + Msh, HL7DecoderErrors.MissingEndChars)]
        [InlineData(Msh, HL7DecoderErrors.MissingStartChar | HL7DecoderErrors.MissingEndChars)]
        [InlineData(Start + "PID|1\r" + End, HL7DecoderErrors.MissingHeader)]
        [InlineData(Start + "PID|1\r" + Msh + End, HL7DecoderErrors.MissingHeader)]
        [InlineData("MSH" + End, HL7DecoderErrors.UnknownError)]
        public void HL7Decode_ReportsFramingAndHeaderErrorsAsFlags(string raw, HL7DecoderErrors errors)
        {
            HL7Message msg = HL7Decoder.Decode(raw);

            Assert.Equal(errors, msg.Errors);
            // HasErrors must be true exactly when Errors is anything other than Success.
            Assert.Equal(errors != HL7DecoderErrors.Success, msg.HasErrors);
        }

        /// <summary>
        /// Each case is a tag, a length and content bytes. Integers use the fewest two's-complement
        /// bytes: 128 needs 00 80 because 80 alone has the sign bit set and would read as -128, and
        /// FF 7F is -129. For the application types at 0x40 and above, a leading 00 keeps an
        /// all-ones counter unsigned. The final case has no content and prints as ?.
        /// </summary>
        [Theory]
        [InlineData("02 01 00", "0")]
        [InlineData("02 01 7F", "127")]
        [InlineData("02 02 00 80", "128")]
        [InlineData("02 01 FF", "-1")]
        [InlineData("02 02 FF 7F", "-129")]
        [InlineData("02 04 80 00 00 00", "-2147483648")]
        [InlineData("04 05 68 6F 73 74 31", "host1")]
        [InlineData("05 00", "")]
        [InlineData("06 07 2B 06 01 04 01 82 2C", "1.3.6.1.4.1.300")]
        [InlineData("40 04 7F 00 00 01", "127.0.0.1")]
        [InlineData("41 05 00 FF FF FF FF", "4294967295")]
        [InlineData("42 01 2A", "42")]
        [InlineData("43 03 01 86 A0", "100000")]
        [InlineData("46 09 00 FF FF FF FF FF FF FF FF", "18446744073709551615")]
        [InlineData("82 00", "?")]
        public void SnmpValue_BerValuesRoundTrip(string hex, string text)
        {
            byte[] ber = Convert.FromHexString(hex.Replace(" ", ""));

            SnmpValue value = Ber(hex);

            Assert.Equal(ber[0], value.ValueType);
            Assert.Equal(text, value.ToString());
            // Copying through the SnmpValue constructor and encoding again must return the exact
            // bytes, including the minimal length and sign bytes.
            Assert.Equal(ber, new SnmpValue(value).Encode());
            if (ber[0] == SnmpDefinitions.SnmpIntegerType)
            {
                // Building a value from the parsed integer must choose the same minimal encoding
                // that was decoded.
                Assert.Equal(ber, new SnmpValue(int.Parse(text)).Encode());
            }
        }

        [Fact]
        public void SnmpValue_LongContentUsesLongFormLength()
        {
            // 0x82 says two length bytes follow, and 0x01 0x2C is 300, more than the short form's
            // limit of 127.
            byte[] ber = new byte[] { 0x04, 0x82, 0x01, 0x2C }.Concat(Enumerable.Repeat((byte)'a', 300)).ToArray();
            SnmpValue value = new SnmpValue();
            value.Decode(ber);

            Assert.Equal(300, value.RawValue.Length);
            Assert.Equal(ber, value.Encode());
            // 200 fits in one length byte but is above 127, so it takes the long form: 0x81, then
            // 0xC8.
            Assert.Equal(new byte[] { 0x81, 0xC8 }, value.EncodeValueLength(200));
        }

        /// <summary>
        /// Zentevik.Platform has the manager side only; this agent answers get and get-next from
        /// an SnmpDataCache over the manager's own UDP loop.
        /// </summary>
        private sealed class LoopbackAgent : SnmpMgr
        {
            private readonly SnmpDataCache _cache;

            public LoopbackAgent(int port, SnmpDataCache cache) : base(IPAddress.Loopback, port)
            {
                _cache = cache;
            }

            /// <summary>
            /// Answers the request's varbinds in order and sends a single GetResponse to the
            /// sender, reusing its version, community and request id so the client can match the
            /// reply.
            /// </summary>
            protected override void ProcessMessage(SnmpGetMessageParser msg, IPEndPoint ep)
            {
                List<SnmpVarBind> reply = new List<SnmpVarBind>();
                foreach (SnmpVarBind vb in msg.SnmpVarBinds)
                {
                    SnmpVarBind answer;
                    if (msg.PduType == SnmpDefinitions.SnmpGetNextRequest)
                    {
                        // Past the last node an agent answers endOfMibView at the requested OID.
                        if (!_cache.GetNextSnmpVarBind(vb.Oid, out answer))
                        {
                            answer = new SnmpVarBind(vb.OidString, Ber("82 00"));
                        }
                    }
                    else
                    {
                        // A plain get looks up the exact OID in the cache.
                        answer = _cache.GetSnmpVarBind(vb.Oid);
                    }
                    reply.Add(answer);
                }
                int length = 0;
                // length receives how many bytes of data the encoder used, and only those bytes
                // are sent.
                byte[] data = new SnmpGetMessageParser(msg.Version, msg.Community).Encode(SnmpDefinitions.SnmpGetResponse, msg.RequestId, reply, ref length);
                SendMessage(data, length, ep);
            }
        }

        [Fact]
        public void SnmpClient_GetsAndWalksTableFromLoopbackAgent()
        {
            SnmpDataCache cache = new SnmpDataCache();
            // A scalar before the table, a table with an entry and two columns, then a scalar
            // after it. A walk of the table therefore has a later node it must not run into.
            cache.InitializeMibTree("1.3.6.1.2.1", new List<SnmpMibNode>
            {
                new SnmpMibNode("1.3.6.1.2.1.1.5.0", SnmpDefinitions.SnmpNodeTypeObject) { Data = Ber("04 05 68 6F 73 74 31") },
                new SnmpMibNode("1.3.6.1.2.1.2.2", SnmpDefinitions.SnmpNodeTypeTable),
                new SnmpMibNode("1.3.6.1.2.1.2.2.1", SnmpDefinitions.SnmpNodeTypeTableEntry),
                new SnmpMibNode("1.3.6.1.2.1.2.2.1.1", SnmpDefinitions.SnmpNodeTypeTableColumn),
                new SnmpMibNode("1.3.6.1.2.1.2.2.1.2", SnmpDefinitions.SnmpNodeTypeTableColumn),
                new SnmpMibNode("1.3.6.1.2.1.4.1.0", SnmpDefinitions.SnmpNodeTypeObject) { Data = new SnmpValue(2) },
            });
            // Each inner list is one row in column order. Rows are indexed by position starting at
            // 1, not by the first column's value: the second row holds 7 but is read at index 2.
            cache.UpdateData(new Dictionary<string, SnmpMibTableRowDataList>
            {
                ["1.3.6.1.2.1.2.2"] = new SnmpMibTableRowDataList
                {
                    new List<SnmpValue> { new SnmpValue(1), Ber("04 03 65 74 68") },
                    new List<SnmpValue> { new SnmpValue(7), Ber("04 02 6C 6F") },
                },
            });

            int port;
            // Binding a throwaway socket to port 0 borrows a free port number, which is released
            // when the socket closes so the agent can bind it.
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
            IPEndPoint agentEp = new IPEndPoint(IPAddress.Loopback, port);
            Guid deviceId = Guid.NewGuid();
            BlockingCollection<string> received = new BlockingCollection<string>();

            using (LoopbackAgent agent = new LoopbackAgent(port, cache))
            using (SnmpClientMgr client = new SnmpClientMgr(IPAddress.Loopback))
            {
                // Flattens each reply into one line of device id and OID=value pairs so it can be
                // compared as a single string.
                client.SnmpDataReceived += (s, e) => received.Add(e.DeviceId + " " + string.Join(" ", e.SnmpVarBinds.Select(vb => vb.OidString + "=" + vb.Value)));
                Assert.True(agent.Start());
                Assert.True(client.Start());

                // One get carries two varbinds, a scalar and a single table cell, and both answers
                // must come back in one event.
                Assert.True(client.GetSnmpData(agentEp, deviceId, new List<SnmpVarBind> { new SnmpVarBind("1.3.6.1.2.1.1.5.0"), new SnmpVarBind("1.3.6.1.2.1.2.2.1.1.2") }, 5000));
                Assert.True(received.TryTake(out string get, 5000));
                Assert.Equal(deviceId + " 1.3.6.1.2.1.1.5.0=host1 1.3.6.1.2.1.2.2.1.1.2=7", get);

                // Walking column 2 must return just that column's two cells, without column 1 or
                // the scalar that follows the table.
                Assert.True(client.GetSnmpTableData(agentEp, deviceId, new SnmpVarBind("1.3.6.1.2.1.2.2.1.2")));
                Assert.True(received.TryTake(out string walk, 5000));
                Assert.Equal(deviceId + " 1.3.6.1.2.1.2.2.1.2.1=eth 1.3.6.1.2.1.2.2.1.2.2=lo", walk);
            }
        }

        [Fact]
        public void SnmpClient_WalkOfTheLastTableEndsAtEndOfMib()
        {
            SnmpDataCache cache = new SnmpDataCache();
            // Here the table is the last thing in the tree, so get-next after its final cell finds
            // nothing and the agent answers at the requested OID.
            cache.InitializeMibTree("1.3.6.1.2.1", new List<SnmpMibNode>
            {
                new SnmpMibNode("1.3.6.1.2.1.2.2", SnmpDefinitions.SnmpNodeTypeTable),
                new SnmpMibNode("1.3.6.1.2.1.2.2.1", SnmpDefinitions.SnmpNodeTypeTableEntry),
                new SnmpMibNode("1.3.6.1.2.1.2.2.1.1", SnmpDefinitions.SnmpNodeTypeTableColumn),
            });
            cache.UpdateData(new Dictionary<string, SnmpMibTableRowDataList>
            {
                ["1.3.6.1.2.1.2.2"] = new SnmpMibTableRowDataList { new List<SnmpValue> { new SnmpValue(1) }, new List<SnmpValue> { new SnmpValue(7) } },
            });

            int port;
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
            Guid deviceId = Guid.NewGuid();
            BlockingCollection<string> received = new BlockingCollection<string>();

            using (LoopbackAgent agent = new LoopbackAgent(port, cache))
            using (SnmpClientMgr client = new SnmpClientMgr(IPAddress.Loopback))
            {
                client.SnmpDataReceived += (s, e) => received.Add(string.Join(" ", e.SnmpVarBinds.Select(vb => vb.OidString + "=" + vb.Value)));
                Assert.True(agent.Start());
                Assert.True(client.Start());

                Assert.True(client.GetSnmpTableData(new IPEndPoint(IPAddress.Loopback, port), deviceId, new SnmpVarBind("1.3.6.1.2.1.2.2.1.1")));
                Assert.True(received.TryTake(out string walk, 5000));
                // The walk still reports exactly the two cells, with the end-of-view answer left
                // out.
                Assert.Equal("1.3.6.1.2.1.2.2.1.1.1=1 1.3.6.1.2.1.2.2.1.1.2=7", walk);
            }
        }

        /// <summary>
        /// Decodes spaced hex into an SnmpValue, for building test values and the agent's
        /// end-of-view reply.
        /// </summary>
        private static SnmpValue Ber(string hex)
        {
            SnmpValue value = new SnmpValue();
            value.Decode(Convert.FromHexString(hex.Replace(" ", "")));
            return value;
        }
    }
}
