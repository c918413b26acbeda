/*
 * Tests the Mobility client at three levels. First, the demo manager reached through
 * MobilityConnectionService with the host name mcgdemo. Second, the live manager against a
 * loopback TcpListener that plays the server and checks each framed request. Third, separate
 * rules: the formatter, the protocol-version retry, server settings, alert order, indented XML
 * replies and wave rendering. On the wire a frame is a four-byte length that counts itself, one
 * flags byte and the UTF-8 body; ReadFrame and WriteFrame read and build frames by hand.
 * RecordingCommunicationMgr keeps sent requests in memory, and MobilityTestSetup gives each test
 * its own store file and registers the device helper the demo manager resolves.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Xunit;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.iX.DependencyInjection;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;

namespace Business.Tests
{
    public class MobilityDemoTests
    {
        /// <summary>
        /// One generous wait shared by every step of the demo test, so a slow reply fails the test
        /// instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

        [Fact]
        public async Task DemoLoginWithHostMcgdemoListsTheDemoBedsAndStreamsABed()
        {
            MobilityTestSetup.RegisterDeviceInfo();
            var provider = new CareTouchProvider(Path.Combine(Path.GetTempPath(), $"caretouch-mobility-{Guid.NewGuid():N}.db"));
            var connectionConfig = new ConnectionConfigurationMgr(provider);
            using (var service = new MobilityConnectionService(new MobilityServerCommunicationMgrFactory(), provider,
                       connectionConfig, new AuthenticationMgr(ImmediateScheduler.Instance, provider)))
            {
                // As the configuration screen does: try the host, then log in as the login screen does.
                var lockdown = service.LockdownResponseReceived.FirstAsync().ToTask();
                service.AttemptPrimaryConnection("mcgdemo", 0);
                // Start comes after the attempt. The lockdown task was taken before both calls, so
                // the reply is not missed.
                service.Start();
                Assert.Equal(MobileResultCodes.Success, (await lockdown.WaitAsync(Timeout)).Result.ResultCode);
                // A successful lockdown leaves the tried host stored as the primary connection.
                Assert.Equal("mcgdemo", connectionConfig.PrimaryConnectionInfo.Hostname);

                // Subscribed before SetUserInfo, which triggers the bed list.
                var bedList = service.BedListReceivedSubject.FirstAsync().ToTask();
                service.SetUserInfo("nurse", string.Empty, true);
                await bedList.WaitAsync(Timeout);

                var beds = service.GetAvailableBedSectors().Cast<BedSectorItemViewModel>().ToList();
                // The demo beds come back in label order, Bed1 to Bed6.
                Assert.Equal(new[] { "Bed1", "Bed2", "Bed3", "Bed4", "Bed5", "Bed6" }, beds.Select(x => x.SubscriptionInfo.BedLabel));
                Assert.Equal("Avery, Nora", beds[0].Location.Patient.DisplayName);

                // A bed screen subscribes to the bed and gets its patient, configuration and vitals.
                var info = beds[0].SubscriptionInfo;
                // Asks for alerts and numerics only, so the first physio data carries the four
                // numerics asserted below.
                info.DataFormat = MobileDataFormats.AlertsAndNumerics;
                using (var handle = service.GetBedSubscriber(info))
                {
                    var physioData = handle.BedSubscriber.PhysioData.FirstAsync().ToTask();
                    // Called only after the PhysioData task is taken, so the first update cannot
                    // be missed.
                    handle.Subscribe();
                    Assert.Equal(4, (await physioData.WaitAsync(Timeout)).Numerics.Count);
                    Assert.Equal("Avery, Nora", handle.BedSubscriber.LastPatientUpdate.Patient.Info.DisplayName);
                    Assert.Equal(4, handle.BedSubscriber.NumberOfNumericsManaged);
                    Assert.False(handle.BedSubscriber.IsBedNotFound);
                }
            }
        }

        [Fact]
        public void ADemoSubscribeRepliesWithTheBedItStartsStreaming()
        {
            // Only the store is set up here, because this manager receives its device helper
            // through its constructor.
            MobilityTestSetup.UseTemporaryStore();
            using (var mgr = new MobilityServerDemoCommunicationMgr("nurse", string.Empty, new TestDeviceInfoHelper(), ImmediateScheduler.Instance))
            {
                var replies = new List<MobileSubscribeToBedsResponse>();
                // The assertion straight after SendMessage relies on the reply arriving
                // synchronously under the immediate scheduler.
                mgr.ResponseMessageReceived.OfType<MobileSubscribeToBedsResponse>().Subscribe(replies.Add);
                mgr.Start();
                var bed = new MobileSubscriptionInfo { BedId = "d4489686-9874-4393-a968-8e26d31a4454", DataTypes = MobileDataFormats.AlertsAndNumerics };

                Assert.True(mgr.SendMessage(new MobileSubscribeToBedsRequest { BedSubscriptions = { bed } }));
                // The reply's single result names the subscribed bed by its id.
                Assert.Equal(new[] { bed.BedId }, replies.Single().Results.Select(x => x.ResultSubject));
            }
        }
    }

    public class MobilityLiveConnectionTests
    {
        [Fact]
        public async Task LockdownExchangeIsFramedAndTheSessionKeyFollows()
        {
            MobilityTestSetup.UseTemporaryStore();
            // Port 0 lets the system pick a free port, which is then read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;

            // The peer answers the plain-text probe and the lockdown, then reads the next request.
            var peer = Task.Run(() =>
            {
                // Accepts one client and returns the three frames it read, for the assertions
                // below.
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var probe = ReadFrame(stream);
                    // Replies are written with flags 0, so neither the JSON bit nor the encryption
                    // bit is set.
                    WriteFrame(stream, Xml(new MobilePingResponse(string.Empty).ToXml));
                    var lockdownRequest = ReadFrame(stream);
                    // The reply reports success and server version 3.3. The manager then sends its
                    // next request, which the peer reads as the third frame.
                    WriteFrame(stream, Xml(new MobileLockdownAccessResponse(string.Empty, 3.3, new MobileResult(MobileResultCodes.Success), "00FF10EE").ToXml));
                    return new[] { probe, lockdownRequest, ReadFrame(stream) };
                }
            });

            try
            {
                // An EventLoopScheduler runs the manager's work on its own thread while the test
                // awaits.
                using (var mgr = new MobilityServerLiveCommunicationMgr("127.0.0.1", port, "nurse", string.Empty, false,
                           new TestDeviceInfoHelper(), new EventLoopScheduler()))
                {
                    var lockdown = mgr.ResponseMessageReceived.OfType<MobileLockdownAccessResponse>().FirstAsync().ToTask();
                    mgr.Start();

                    // Waits on the lockdown first and then on the peer, which finishes only after
                    // the third frame arrives.
                    Assert.Equal(3.3, (await lockdown.WaitAsync(TimeSpan.FromSeconds(15))).ServerVersion);
                    var frames = await peer.WaitAsync(TimeSpan.FromSeconds(15));

                    // Each frame reads as flags:body. Flags 0 with a body starting with "<" means
                    // the probe, the lockdown and the settings requests went out unencrypted and
                    // as XML.
                    Assert.StartsWith("0:<PingRequest", frames[0]);
                    Assert.StartsWith("0:<LockdownAccessRequest><RequestId /><VendorName>Zentevik.CareTouch</VendorName><ClientVersion>4.0</ClientVersion>", frames[1]);
                    Assert.NotEmpty(mgr.SessionKey);
                    Assert.StartsWith("0:<SettingsRequest", frames[2]);
                    // The settings request carries the session key the manager now holds.
                    Assert.Contains($"<SessionKey>{mgr.SessionKey}</SessionKey>", frames[2]);
                }
            }
            finally
            {
                // Stopped in finally so the port is released even when an assertion fails.
                listener.Stop();
            }
        }

        /// <summary> One message as "flags:body"; the length prefix counts itself. </summary>
        private static string ReadFrame(Stream stream)
        {
            // BitConverter reads the length in the machine's byte order, the same order WriteFrame
            // writes. For a 10-byte body the prefix is 15: the 4 length bytes, then 11 bytes read
            // below, which are the flags byte and the body.
            var length = BitConverter.ToInt32(ReadExactly(stream, 4), 0);
            var block = ReadExactly(stream, length - 4);
            // block[0] is the flags byte, printed as a number. The rest is decoded as UTF-8.
            return $"{block[0]}:{Encoding.UTF8.GetString(block, 1, block.Length - 1)}";
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            // Stream.ReadExactly blocks until count bytes arrive and throws if the stream ends
            // first, so a short frame fails the test.
            stream.ReadExactly(buffer, 0, count);
            return buffer;
        }

        private static void WriteFrame(Stream stream, byte[] body)
        {
            // The length covers the body plus the 4 prefix bytes and the 1 flags byte, written in
            // the order ReadFrame expects.
            stream.Write(BitConverter.GetBytes(body.Length + 5));
            stream.WriteByte(0);
            stream.Write(body);
        }

        /// <summary>
        /// Runs a message's ToXml against a writer with the interoperability settings. The writer
        /// is disposed before ToArray so its buffered output reaches the stream.
        /// </summary>
        internal static byte[] Xml(Func<XmlWriter, bool> toXml)
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(memoryStream, XmlHelper.InteroperabilityWriterSettings))
                {
                    toXml(writer);
                }

                return memoryStream.ToArray();
            }
        }
    }

    public class MobilityRulesTests
    {
        [Fact]
        public void MessagesAreFlaggedEncryptedAndTypedAsTheFormatterSays()
        {
            // With JSON on and encryption requested, byte 4, right after the length, carries both
            // flag bits.
            var formatter = new MobilityServerDataFormatter { UseJsonSerialization = true };
            var binary = formatter.GetMessageBinary(new MobileGetMyBedsRequest("request-1", "key"), true);

            // The first four bytes hold the whole message length, prefix included, as in the wire
            // frames.
            Assert.Equal(binary.Length, BitConverter.ToInt32(binary, 0));
            Assert.Equal((byte)(MobileMessagePropertyBits.Json | MobileMessagePropertyBits.Encryption), binary[4]);
            // The request id must not appear in clear text, which shows the body was encrypted.
            Assert.DoesNotContain("request-1", Encoding.UTF8.GetString(binary));

            // GetMessageBody takes the bytes from the flags byte onward, so the length prefix is
            // skipped first.
            var body = formatter.GetMessageBody(binary.Skip(4).ToArray(), out var isJson);
            Assert.True(isJson);
            Assert.Contains("\"RequestId\":\"request-1\"", Encoding.UTF8.GetString(body));
            // A body flagged as encrypted but only three bytes long comes back as null.
            Assert.Null(formatter.GetMessageBody(new byte[] { (byte)MobileMessagePropertyBits.Encryption, 1, 2, 3 }, out _));

            // JSON carries the type as a number or as the number's text; an unknown type is Unknown.
            Assert.Equal(MobileDeviceResponses.GetMyBedsResponse, MobilityServerDataFormatter.ExtractResponseType("{\"v\":\"3.3\",\"Type\":\"6\"}"));
            Assert.Equal(MobileDeviceResponses.AcknowledgeAlarmResponse, MobilityServerDataFormatter.ExtractResponseType("{\"Type\":16}"));
            Assert.Equal(MobileDeviceResponses.Unknown, MobilityServerDataFormatter.ExtractResponseType("{\"Type\":\"Nonsense\"}"));
        }

        [Fact]
        public void RejectedProtocolVersionIsRetriedOnceAsPre40()
        {
            // Runs the base class's reply handling without a socket.
            using (var mgr = new RecordingCommunicationMgr())
            {
                var errors = new List<MobileResultList>();
                mgr.ErrorsOccurred.Subscribe(errors.Add);
                // A lockdown reply rejecting the protocol version, fed in twice as if the server
                // refused both attempts.
                var rejection = new MobileLockdownAccessResponse(string.Empty, 3.4, new MobileResult(MobileResultCodes.UnsupportedProtocolVersion), string.Empty);

                mgr.Receive(rejection);
                mgr.Receive(rejection);

                // Only one new lockdown request goes out, with client version 3.6, so the second
                // rejection is not retried.
                Assert.Equal(new[] { 3.6 }, mgr.Sent.OfType<MobileLockdownAccessRequest>().Select(x => x.ClientVersion));
                // The rejection surfaces once, as one error list holding one
                // UnsupportedProtocolVersion result.
                Assert.Equal(MobileResultCodes.UnsupportedProtocolVersion, errors.Single().Single().ResultCode);
            }
        }

        [Fact]
        public void ServerSettingsAndAlertOrder()
        {
            var settings = new MobileSettingsResponse(string.Empty);
            // With no settings, no password is required and the timeout is 0.
            Assert.False(MobilityServerMessageHelper.IsPasswordRequired(settings));
            Assert.Equal(0, MobilityServerMessageHelper.GetTimeoutValue(settings));

            settings.Settings.Add(new MobileSetting(MobileSettingTypes.IsAuthenticationRequired, "1"));
            settings.Settings.Add(new MobileSetting(MobileSettingTypes.AuthenticationTimeout, "659"));
            Assert.True(MobilityServerMessageHelper.IsPasswordRequired(settings));
            // The timeout setting is not passed through as is: a setting of 659 yields 10.
            Assert.Equal(10, MobilityServerMessageHelper.GetTimeoutValue(settings));

            var now = DateTimeOffset.Now;
            var oldYellow = new MobileAlert { Severity = MobileAlertTypes.Yellow, OnsetTime = now.AddMinutes(-5) };
            var newYellow = new MobileAlert { Severity = MobileAlertTypes.Yellow, OnsetTime = now };
            var red = new MobileAlert { Severity = MobileAlertTypes.Red, OnsetTime = now.AddMinutes(-10) };
            var none = new MobileAlert { Severity = MobileAlertTypes.matNone, OnsetTime = now.AddMinutes(1) };
            var alerts = new List<MobileAlert> { none, oldYellow, red, newYellow };
            alerts.Sort(new MobileAlertComparer());
            // Red comes first even though it is the oldest. Between the yellows the newer one
            // leads, and the alert with no severity comes last despite the latest onset.
            Assert.Equal(new[] { red, newYellow, oldYellow, none }, alerts);
        }

        [Fact]
        public void IndentedRepliesKeepTheirResult()
        {
            // Builds a reply whose elements are separated by newlines and indentation, with result
            // code 1030. Each parser is expected to read that code as InvalidSesssionKey despite
            // the whitespace.
            XmlReader Indented(string root)
            {
                var xml = "<" + root + " v=\"1.0\">\n  <RequestId>1</RequestId>\n  <Result ResultCode=\"1030\"/>\n</" + root + ">";
                return XmlReader.Create(new StringReader(xml));
            }

            Assert.Equal(MobileResultCodes.InvalidSesssionKey, MobileRestoreSessionResponse.FromXml(Indented("RestoreSessionResponse")).Result.ResultCode);
            Assert.Equal(MobileResultCodes.InvalidSesssionKey, MobileAuthenticationResponse.FromXml(Indented("AuthenticationResponse")).Result.ResultCode);
            Assert.Equal(MobileResultCodes.InvalidSesssionKey, MobileAcknowledgeAlarmResponse.FromXml(Indented("AcknowledgeAlarmResponse")).Result.ResultCode);
            Assert.Equal(MobileResultCodes.InvalidSesssionKey, MobileIdentificationResponse.FromXml(Indented("IdentificationResponse")).Result.ResultCode);
        }

        [Fact]
        public void ATabletSweepsTwentyFiveMillimetresASecondInStepWithItsTrace()
        {
            // A large-screen device that reports 160 pixels per inch.
            var tablet = new TestDeviceInfoHelper { IsLargeScreen = true };
            var feed = new WaveFeed();
            var snippets = new BlockingCollection<WaveSnippetToRender>();
            using (var sync = new GlobalWaveSweepSync(tablet))
            using (var engine = new SweepPositionRenderingEngine(feed, sync, tablet))
            {
                engine.WaveSweepPositionUpdated.Subscribe(snippets.Add);
                engine.Activate();
                // One attribute and one segment of 250 zero samples. The same wave object is
                // listed twice as the managed waves.
                var wave = new MobileWave { WaveAttributes = { new MobileWaveAttribute() } };
                wave.WaveSegments.Add(new MobileWaveSegment { WaveSamples = new MobileUshortCollection(new ushort[250]) });
                feed.Updates.OnNext(new SingleWavePhysioDataUpdate { AllManagedWaves = new[] { wave, wave } });

                // The first snippet is drawn on activation, the next on the sweep's first tick.
                Assert.True(snippets.TryTake(out var first, TimeSpan.FromSeconds(5)));
                Assert.True(snippets.TryTake(out var next, TimeSpan.FromSeconds(5)));
                // 160 × 25 / 25.4 ≈ 157.48 pixels, the width of 25 mm at 160 pixels per inch,
                // compared to three decimals.
                Assert.Equal(160 * 25 / 25.4, next.PixelsPerSegment, 3);
                // The sweep moves by exactly the number of pixels the next snippet draws, which
                // keeps the trace in step with the sweep.
                Assert.Equal(next.PixelsToDraw, next.GlobalSweepPosition - first.GlobalSweepPosition, 3);
            }
        }

        [Fact]
        public void DownConversionTakesTheLookAheadPaceFlagsFromTheNextChunk()
        {
            // Two input samples per output; this chunk is paced at 0 and the next chunk is not.
            var wave = new MobileWave();
            // Sample period 2 and the four samples 100, 100, 120, 80, with a pace pulse only at
            // sample 0.
            wave.WaveSegments.Add(new MobileWaveSegment { SamplePeriod = 2, WaveSamples = new MobileUshortCollection(new ushort[] { 100, 100, 120, 80 }), PacePulseSamples = { 0 } });
            var result = new WaveFrequencyConversionResult();

            WaveFrequencyConverter.FrequencyDownConvert(wave, new Queue<ushort>(new ushort[] { 100, 100 }), new List<ushort>(), result, 4);

            // Although sample 0 is paced, the last accepted sample carries no pace flag.
            Assert.False(result.PreviouslyAcceptedSample.PacedPulse);
            // The segment is rewritten in place with the samples at positions 0 and 2, one for
            // each pair of inputs.
            Assert.Equal(new ushort[] { 100, 120 }, wave.WaveSegments[0].WaveSamples.Samples);
        }

        /// <summary>
        /// Lets the test push updates through a Subject. Its managed-wave list stays empty and
        /// Dispose does nothing.
        /// </summary>
        private class WaveFeed : ISingleWavePhysioDataMgr
        {
            public Subject<SingleWavePhysioDataUpdate> Updates { get; } = new Subject<SingleWavePhysioDataUpdate>();

            public IObservable<SingleWavePhysioDataUpdate> PhysioDataAvailable => Updates;

            public List<MobileWave> AllManagedWaves { get; } = new List<MobileWave>();

            public void Dispose()
            {
            }
        }

        /// <summary> A manager whose messages stay in memory, fed replies as the server writes them. </summary>
        private class RecordingCommunicationMgr : MobilityServerCommunicationMgr
        {
            /// <summary>
            /// The immediate scheduler makes replies get handled during Receive, before it returns.
            /// </summary>
            public RecordingCommunicationMgr() : base(new TestDeviceInfoHelper(), ImmediateScheduler.Instance)
            {
            }

            public List<IMobileDeviceRequest> Sent { get; } = new List<IMobileDeviceRequest>();

            public override string Hostname => "recording";

            public override int Port => 0;

            public override void Start()
            {
            }

            public override void Stop()
            {
            }

            public override void Restart()
            {
            }

            /// <summary>
            /// Records the request instead of writing it and reports success, so the base class
            /// carries on as after a real send.
            /// </summary>
            public override bool SendMessage(IMobileDeviceRequest message, bool isEncrypted = true)
            {
                Sent.Add(message);
                return true;
            }

            /// <summary>
            /// Serializes the reply with the same helper as the live test and hands the XML bytes
            /// to the base class's ProcessResponseMessage.
            /// </summary>
            public void Receive(IMobileDeviceResponse response) => ProcessResponseMessage(MobilityLiveConnectionTests.Xml(response.ToXml));
        }
    }

    internal static class MobilityTestSetup
    {
        /// <summary>
        /// Guards the check and the registration in RegisterDeviceInfo, so concurrent tests cannot
        /// both register the helper.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary> The demo manager resolves the device helper, as the app registers it at start. </summary>
        public static void RegisterDeviceInfo()
        {
            lock (_lock)
            {
                // Registers at most once, because ComponentResolver is static and keeps
                // registrations between tests.
                if (!ComponentResolver.IsResolvable<IDeviceInfoHelper>())
                {
                    // ResolvableDeviceInfoHelper adds IComponentResolvable, the marker the
                    // resolver requires before it registers a class.
                    ComponentResolver.Register<ResolvableDeviceInfoHelper, IDeviceInfoHelper>();
                }
            }

            UseTemporaryStore();
        }

        /// <summary> The lockdown reads the shared connection settings, which live in the store. </summary>
        public static void UseTemporaryStore()
        {
            // Each call makes a new file named by a fresh GUID, so tests do not share connection
            // settings or data.
            CareTouchProvider.DatabasePath = Path.Combine(Path.GetTempPath(), $"caretouch-business-{Guid.NewGuid():N}.db");
        }

        /// <summary>
        /// Just TestDeviceInfoHelper plus the resolver's marker interface.
        /// </summary>
        private class ResolvableDeviceInfoHelper : TestDeviceInfoHelper, IComponentResolvable
        {
        }
    }
}
