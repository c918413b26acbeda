/*
 * Tests for platform helpers, in three groups. The first group covers function queues, the
 * parallel worker, result aggregation, timers and delayed callbacks. Timing-dependent checks poll
 * with WaitFor, which has a 5-second limit, rather than relying on one fixed sleep. Sleeps are
 * added only where a test must show that something does not happen. The network tests connect
 * sockets over loopback on ports that the system picks. The data tests run CSV export,
 * compression, deep copy, the ordered dictionary, the comparer, the fixed-size queue, zip
 * packaging and known-type calculation against small inputs with known results.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel.Description;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using Zentevik.Platform;

namespace Foundation.Tests
{
    public class PlatformQueueAndTimerTests
    {
        /// <summary>
        /// Polls the condition every 5 ms and fails the test with "timed out" once 5 seconds have
        /// passed, so a condition that never holds can't hang the run.
        /// </summary>
        internal static void WaitFor(Func<bool> condition)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(stopwatch.ElapsedMilliseconds < 5000, "timed out");
                Thread.Sleep(5);
            }
        }

        [Fact]
        public void ThreadPoolQueueRunsInOrderAndSurvivesAThrowingFunction()
        {
            var queue = new ThreadPoolFunctionQueue();
            var ran = new ConcurrentQueue<int>();
            // The first function throws; all 50 after it must still run, in the order they were
            // queued.
            queue.Enqueue(() => throw new InvalidOperationException("boom"));
            for (var i = 0; i < 50; i++)
            {
                // Copied into a local so each closure captures its own value rather than the
                // shared loop variable.
                var value = i;
                queue.Enqueue(() => ran.Enqueue(value));
            }

            WaitFor(() => ran.Count == 50);
            Assert.Equal(Enumerable.Range(0, 50), ran);
        }

        [Fact]
        public void LastWinsQueueDropsActionsThatHaveNotStarted()
        {
            var queue = new LastWinsFunctionQueue();
            var gate = new ManualResetEventSlim();
            var started = new ManualResetEventSlim();
            var ran = new ConcurrentQueue<string>();
            // This action signals that it has started and then blocks on the gate, so "a", "b" and
            // "last" are queued while it is still running.
            queue.Enqueue(() => { started.Set(); gate.Wait(); ran.Enqueue("running"); });
            Assert.True(started.Wait(5000));

            queue.Enqueue(() => ran.Enqueue("a"));
            queue.Enqueue(() => ran.Enqueue("b"));
            queue.Enqueue(() => ran.Enqueue("last"));
            gate.Set();

            // Once the gate opens, only "last" should run; the extra 50 ms sleep gives the dropped
            // actions time to show up if they ran.
            WaitFor(() => ran.Count == 2);
            Thread.Sleep(50);
            Assert.Equal(new[] { "running", "last" }, ran);
        }

        [Fact]
        public void DedicatedQueueRunsOnItsOwnThreadUntilDisposed()
        {
            // The name passed in is the name of the queue's thread, as checked below.
            var queue = new DedicatedFunctionQueue("PlatformTestsQueue");
            var threadNames = new ConcurrentQueue<string>();
            var ran = new ConcurrentQueue<int>();
            for (var i = 0; i < 5; i++)
            {
                var value = i;
                queue.Enqueue(() => { threadNames.Enqueue(Thread.CurrentThread.Name); ran.Enqueue(value); });
            }

            WaitFor(() => ran.Count == 5);
            Assert.Equal(Enumerable.Range(0, 5), ran);
            Assert.All(threadNames, name => Assert.Equal("PlatformTestsQueue", name));

            queue.Dispose();
            // After Dispose, Enqueue throws InvalidOperationException rather than accepting work.
            Assert.Throws<InvalidOperationException>(() => queue.Enqueue(() => { }));
        }

        [Fact]
        public void SynchronousQueueHoldsActionsUntilRunOrRunsThemAtOnce()
        {
            var ran = new List<int>();
            // The default constructor holds actions, and QueuedItems counts them until Run
            // executes them in order; with true, as below, each action runs at once.
            var held = new SynchronousFunctionQueue();
            held.Enqueue(() => ran.Add(1));
            held.Enqueue(() => ran.Add(2));
            Assert.Empty(ran);
            Assert.Equal(2, held.QueuedItems);

            held.Run();
            Assert.Equal(new[] { 1, 2 }, ran);

            var immediate = new SynchronousFunctionQueue(true);
            immediate.Enqueue(() => ran.Add(3));
            Assert.Equal(new[] { 1, 2, 3 }, ran);
        }

        [Fact]
        public void MultiThreadPoolQueueKeepsTheOrderOfEachId()
        {
            // Sixty actions are spread round-robin over the ids a, b and c, 20 each; the test
            // checks only the order within each id, not across ids.
            var queue = new MultiThreadPoolFunctionQueue(3);
            var perId = new Dictionary<string, List<int>> { ["a"] = new List<int>(), ["b"] = new List<int>(), ["c"] = new List<int>() };
            var count = 0;
            for (var i = 0; i < 60; i++)
            {
                var value = i;
                var id = perId.Keys.ElementAt(i % 3);
                // The lock is needed because actions of different ids may run at the same time.
                queue.Enqueue(() => { lock (perId) perId[id].Add(value); Interlocked.Increment(ref count); }, id);
            }

            WaitFor(() => Volatile.Read(ref count) == 60);
            foreach (var list in perId.Values)
            {
                Assert.Equal(20, list.Count);
                Assert.Equal(list.OrderBy(x => x), list);
            }
        }

        [Fact]
        public void ParallelWorkerRunsEveryItemAndReportsTheFailures()
        {
            var ran = new ConcurrentBag<int>();
            var helper = new ParallelWorkerHelper();

            // Item 2 throws, yet items 1 and 3 must still run, and DoWork then throws one
            // AggregateException that holds the single failure.
            var ex = Assert.Throws<AggregateException>(() => helper.DoWork<int>(i =>
            {
                ran.Add(i);
                if (i == 2)
                    throw new InvalidOperationException("boom");
            }, new List<int> { 1, 2, 3 }, 5000));

            Assert.IsType<InvalidOperationException>(Assert.Single(ex.InnerExceptions));
            // Sorted before comparing, because the items may run in any order.
            Assert.Equal(new[] { 1, 2, 3 }, ran.OrderBy(x => x));
        }

        [Fact]
        public void ResultsAggregateToTheWorstStatus()
        {
            var ok = new ResultInfo { Status = ResultStatus.Success, Details = "ok" };
            var failed = new ResultInfo { Status = ResultStatus.Failure, Details = "failed" };

            Assert.Equal(ResultStatus.Success, ResultInfo.Aggregate(new[] { ok, ok }).Status);
            // The format string and its arguments make the first line of Details, followed by each
            // result's Details in order, for example "3 results", "ok", "failed", "ok" joined by
            // newlines.
            var aggregate = ResultInfo.Aggregate(new[] { ok, failed, ok }, "{0} results", 3);
            Assert.Equal(ResultStatus.Failure, aggregate.Status);
            Assert.Equal(string.Join(Environment.NewLine, "3 results", "ok", "failed", "ok"), aggregate.Details);
            // A default ResultInfo makes the aggregate Unknown even next to a success.
            Assert.Equal(ResultStatus.Unknown, ResultInfo.Aggregate(new[] { ok, new ResultInfo() }).Status);
        }

        [Fact]
        public void ManualTimerTicksOnceEachTimeItIsArmed()
        {
            var ticks = 0;
            // The callback counts ticks, and 30 is the interval in milliseconds.
            using (var timer = new ManualTimer((sender, args) => Interlocked.Increment(ref ticks), 30))
            {
                timer.Start();
                WaitFor(() => Volatile.Read(ref ticks) == 1);
                // Waiting 100 ms after the first tick shows that no second tick follows unless the
                // timer is armed again, while IsRunning stays true.
                Thread.Sleep(100);
                Assert.Equal(1, Volatile.Read(ref ticks));
                Assert.True(timer.IsRunning);

                timer.Rearm();
                WaitFor(() => Volatile.Read(ref ticks) == 2);

                // Rearm(150) followed by Stop before 150 ms have passed; the 250 ms wait shows
                // that the pending tick never fires.
                timer.Rearm(150);
                timer.Stop();
                Assert.False(timer.IsRunning);
                Thread.Sleep(250);
                Assert.Equal(2, Volatile.Read(ref ticks));
            }
        }

        [Fact]
        public void PeriodicTimerTicksWithItsDataUntilStopped()
        {
            var data = new object();
            var ticks = 0;
            // The callback counts a tick only when args.Object is the same data object passed to
            // the constructor.
            using (var timer = new TimerEx((sender, args) => { if (args.Object == data) Interlocked.Increment(ref ticks); }, data, 20))
            {
                // Constructing the timer does not start it: no ticks arrive in 60 ms.
                Thread.Sleep(60);
                Assert.Equal(0, Volatile.Read(ref ticks));

                timer.Start();
                WaitFor(() => Volatile.Read(ref ticks) >= 3);
                timer.Stop();
                var stoppedAt = Volatile.Read(ref ticks);
                Thread.Sleep(100);
                // One tick may already be in flight when Stop is called, so at most one more is
                // allowed.
                Assert.True(Volatile.Read(ref ticks) <= stoppedAt + 1);
            }
        }

        [Fact]
        public void DelayedCallbacksFireInTheOrderOfTheirDelays()
        {
            var order = new ConcurrentQueue<string>();
            var stopwatch = Stopwatch.StartNew();
            // The callbacks are registered with the longer delay first; they must still fire
            // shortest delay first.
            DelayedCallbackMgr.Callback(200, (sender, args) => order.Enqueue("late"));
            DelayedCallbackMgr.Callback(30, (sender, args) => order.Enqueue("early"));

            WaitFor(() => order.Count == 2);
            Assert.Equal(new[] { "early", "late" }, order);
            // 190 rather than 200 leaves room for small timer slack.
            Assert.True(stopwatch.ElapsedMilliseconds >= 190);
        }
    }

    public class PlatformNetworkTests
    {
        /// <summary>
        /// Port 0 lets the system choose a free port; the listener stops after accepting one
        /// connection, while both ends of the pair stay open.
        /// </summary>
        private static (TcpClient client, TcpClient server) ConnectLoopback()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new TcpClient();
            client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            var server = listener.AcceptTcpClient();
            listener.Stop();
            return (client, server);
        }

        /// <summary>
        /// The length prefix counts its own four bytes: "hello" is 5 bytes, so its prefix is 9.
        /// </summary>
        private static byte[] Frame(string text)
        {
            var payload = Encoding.ASCII.GetBytes(text);
            return BitConverter.GetBytes(payload.Length + 4).Concat(payload).ToArray();
        }

        [Fact]
        public void BlockReceiverRaisesEachLengthPrefixedBlock()
        {
            var (client, server) = ConnectLoopback();
            using (client)
            using (var receiver = new AsyncTcpBlockReceiver(server, 1024))
            {
                var blocks = new BlockingCollection<AsyncTcpMessageBlockReceivedEventArgs>();
                receiver.MsgBlockReceived += (sender, args) => blocks.Add(args);
                receiver.Start();

                var first = Frame("hello");
                var stream = client.GetStream();
                // Three bytes are written, then a pause, then the rest together with a second
                // frame; the receiver must join a block split inside its prefix and then split two
                // frames out of one read.
                stream.Write(first, 0, 3);
                stream.Flush();
                Thread.Sleep(50);
                stream.Write(first.Skip(3).Concat(Frame("world!")).ToArray());

                Assert.True(blocks.TryTake(out var block, 5000));
                Assert.Equal("hello", Encoding.ASCII.GetString(block.Payload));
                // Header holds the prefix: 9 = 5 payload bytes + 4.
                Assert.Equal(9, BitConverter.ToInt32(block.Header, 0));
                Assert.True(blocks.TryTake(out block, 5000));
                Assert.Equal("world!", Encoding.ASCII.GetString(block.Payload));
            }
        }

        [Fact]
        public void BlockOverTheAcceptedSizeClosesTheConnection()
        {
            var (client, server) = ConnectLoopback();
            using (client)
            using (var receiver = new AsyncTcpBlockReceiver(server, 8))
            {
                var closed = new BlockingCollection<AsyncTcpConnectionClosedEventArgs>();
                var received = 0;
                receiver.ConnectionClosed += (sender, args) => closed.Add(args);
                receiver.MsgBlockReceived += (sender, args) => received++;
                receiver.Start();

                client.GetStream().Write(Frame("far too long"));

                Assert.True(closed.TryTake(out var args, 5000));
                // The close is forceful, and no block is raised for the oversized frame.
                Assert.Equal(TcpDisconnectModes.Forceful, args.DisconnectMode);
                Assert.Equal(0, received);
            }
        }

        [Fact]
        public void TextReceiverDecodesTextAndReportsAPeerClose()
        {
            var (client, server) = ConnectLoopback();
            using (var receiver = new AsyncTcpTextReceiver(server))
            {
                var texts = new BlockingCollection<string>();
                var closed = new BlockingCollection<AsyncTcpConnectionClosedEventArgs>();
                receiver.TextMsgReceived += (sender, args) => texts.Add(args.Message);
                receiver.ConnectionClosed += (sender, args) => closed.Add(args);
                receiver.Start();

                // This receiver takes raw bytes with no length framing and raises them as text.
                client.GetStream().Write(Encoding.ASCII.GetBytes("PING"));
                Assert.True(texts.TryTake(out var text, 5000));
                Assert.Equal("PING", text);

                // When the peer closes its end, the receiver reports a Normal disconnect.
                client.Close();
                Assert.True(closed.TryTake(out var args, 5000));
                Assert.Equal(TcpDisconnectModes.Normal, args.DisconnectMode);
            }
        }

        [Fact]
        public void TcpSenderDeliversToTheListener()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            using (var sender = new TcpSender("127.0.0.1", port))
            using (var server = listener.AcceptTcpClient())
            {
                listener.Stop();
                var results = new BlockingCollection<bool>();
                // The callback reports whether the send succeeded, so the test waits for it before
                // reading.
                sender.Send(Encoding.ASCII.GetBytes("alarm"), ok => results.Add(ok));

                Assert.True(results.TryTake(out var ok, 5000));
                Assert.True(ok);
                var buffer = new byte[5];
                // The timeout makes a missing message fail the test; the loop keeps reading
                // because Read may return fewer bytes than asked for.
                server.GetStream().ReadTimeout = 5000;
                var read = 0;
                while (read < buffer.Length)
                    read += server.GetStream().Read(buffer, read, buffer.Length - read);
                Assert.Equal("alarm", Encoding.ASCII.GetString(buffer));
            }
        }

        [Fact]
        public void UdpSenderDeliversADatagram()
        {
            using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var sender = new UdpSender())
            {
                receiver.Client.ReceiveTimeout = 5000;
                var data = Encoding.ASCII.GetBytes("trap");
                // The datagram goes to the endpoint the receiver bound on loopback.
                sender.Send(data, data.Length, (IPEndPoint)receiver.Client.LocalEndPoint);

                var from = new IPEndPoint(IPAddress.Any, 0);
                Assert.Equal("trap", Encoding.ASCII.GetString(receiver.Receive(ref from)));
            }
        }
    }

    public class PlatformDataTests
    {
        [Fact]
        public void CsvWriterQuotesOnlyTheCellsThatNeedIt()
        {
            var table = new DataTable();
            // The header row uses the column's Caption when one is set, and the column name
            // otherwise.
            table.Columns.Add("Name").Caption = "Full name";
            table.Columns.Add("Note");
            table.Rows.Add("Doe, John", "said \"hi\"");
            table.Rows.Add("Roe", DBNull.Value);

            var writer = new StringWriter();
            new CsvWriter().Export(table, writer);

            var lines = writer.ToString().Split(Environment.NewLine);
            // A cell with a comma is quoted; a cell with quotes has them doubled and is quoted;
            // DBNull becomes an empty cell; the final newline leaves an empty last element after
            // the split.
            Assert.Equal(new[] { "Full name,Note", "\"Doe, John\",\"said \"\"hi\"\"\"", "Roe,", "" }, lines);
            // Exporting to a path inside a folder that doesn't exist returns false instead of
            // throwing.
            Assert.False(new CsvWriter().Export(table, Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "x.csv")));
        }

        [Fact]
        public void CompressionRoundTripsAndRejectsForeignData()
        {
            // Five thousand repeated characters make sure the packed form is smaller than the
            // input.
            var data = Encoding.UTF8.GetBytes(new string('a', 5000) + "tail");

            var packed = CompressionHelper.CompressBytes(data);
            Assert.True(packed.Length < data.Length);
            Assert.Equal(data, CompressionHelper.UncompressBytes(packed));
            // Bytes that didn't come from CompressBytes unpack to an empty array rather than
            // throwing.
            Assert.Empty(CompressionHelper.UncompressBytes(new byte[] { 1, 2, 3 }));

            // Compress puts the uncompressed length in the first four bytes of its output.
            var framed = CompressionHelper.Compress(new MemoryStream(data));
            Assert.Equal(data.Length, BitConverter.ToInt32(framed, 0));
            Assert.Equal(data, CompressionHelper.Uncompress(framed).ToArray());
        }

        [Fact]
        public void DeepCopyCopiesTheWholeGraph()
        {
            // Data holds a StringList, so the copy must have its own list instance as well as its
            // own ResultInfo.
            var original = new ResultInfo { Status = ResultStatus.Failure, Details = "details", Data = new StringList { "a", "b" } };

            var copy = CopyHelper.DeepCopy(original);

            Assert.NotSame(original, copy);
            Assert.NotSame(original.Data, copy.Data);
            Assert.Equal(ResultStatus.Failure, copy.Status);
            Assert.Equal("details", copy.Details);
            Assert.Equal(new[] { "a", "b" }, (StringList)copy.Data);
            Assert.Null(CopyHelper.DeepCopy<ResultInfo>(null));
        }

        [Fact]
        public void OrderedDictionaryKeepsInsertionOrder()
        {
            // Insert at 0 puts "z" first, and removing "a" closes the gap, so the order is z, c,
            // b. The int indexer gives the pair at a position, and the string indexer gives the
            // value.
            var dictionary = new Zentevik.Platform.OrderedDictionary<string, int> { { "c", 3 }, { "a", 1 }, { "b", 2 } };
            dictionary.Insert(0, "z", 26);
            dictionary.Remove("a");

            var keys = new List<string>();
            foreach (var item in dictionary)
                keys.Add(item.Key);
            Assert.Equal(new[] { "z", "c", "b" }, keys);
            Assert.Equal("c", dictionary[1].Key);
            Assert.Equal(2, dictionary.FindIndexOf("b"));
            Assert.Equal(2, dictionary["b"]);
        }

        [Fact]
        public void AlphaNumericComparerSortsNumbersByValue()
        {
            // Numbers inside labels compare by value, and letter case is ignored, so "bed 9" sorts
            // between "Bed 1" and "Bed 10"; null sorts first.
            var labels = new List<string> { "Bed 10", "bed 9", "Bed 10a", null, "Bed 1" };

            labels.Sort(new AlphaNumericComparer<string>());
            Assert.Equal(new[] { null, "Bed 1", "bed 9", "Bed 10", "Bed 10a" }, labels);

            // With false the order reverses, and null moves to the end.
            labels.Sort(new AlphaNumericComparer<string>(false));
            Assert.Equal(new[] { "Bed 10a", "Bed 10", "bed 9", "Bed 1", null }, labels);
        }

        [Fact]
        public void FixedSizeQueueEvictsTheOldest()
        {
            // With a capacity of 2, Enqueue returns how many items it evicted: 0 and 0, then 1
            // when 3 pushes out 1.
            var queue = new FixedSizeQueue<int>(2);
            Assert.Equal(0, queue.Enqueue(1));
            Assert.Equal(0, queue.Enqueue(2));
            Assert.Equal(1, queue.Enqueue(3));
            Assert.Equal(new[] { 2, 3 }, queue);
        }

        [Fact]
        public void CompressingAFolderAgainReplacesItsParts()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var logs = Directory.CreateDirectory(Path.Combine(dir, "logs")).FullName;
            var zip = Path.Combine(dir, "logs.zip");
            File.WriteAllText(Path.Combine(logs, "a.txt"), "long content");
            PackageHelper.Compress(new[] { logs }, zip);
            File.WriteAllText(Path.Combine(logs, "a.txt"), "short");
            // The second pass writes the shorter content into the same zip. Reading it back must
            // give only "short", with nothing left of the longer content, which shows the part was
            // replaced. The entry name is the folder name plus the file name.
            PackageHelper.Compress(new[] { logs }, zip);

            using (var streams = PackageHelper.GetDataStreams(zip, new StringList { "logs/a.txt" }))
                Assert.Equal("short", Encoding.ASCII.GetString(((MemoryStream)streams["logs/a.txt"]).ToArray()));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void DerivedKnownTypesIncludeNestedSubclassesAndStayOutOfTheCache()
        {
            // Circle is both nested in Shape and derived from it, and the calculation must find
            // it.
            var known = DerivedDataContractHelper.CalculateReferencedTypes(typeof(Shape));
            Assert.Contains(typeof(Shape.Circle), known);

            var behavior = new DerivedDataContractSerializerOperationBehavior(new OperationDescription("Draw", new ContractDescription("Canvas")));
            // Guid is passed as an extra known type. Recalculating for Shape afterwards must not
            // include it, so known types passed to CreateSerializer don't leak into the cached
            // result.
            behavior.CreateSerializer(typeof(Shape), "Shape", "urn:test", new List<Type> { typeof(Guid) });
            Assert.DoesNotContain(typeof(Guid), DerivedDataContractHelper.CalculateReferencedTypes(typeof(Shape)));
        }
    }

    /// <summary> A serializable type that nests a type derived from itself. </summary>
    [Serializable]
    public class Shape
    {
        [Serializable]
        public class Circle : Shape
        {
        }
    }
}
