// Stands in for the Android host (the phone's OS that runs the app): a console program that loads
// the app as Android would and takes the user's touches from standard input (or a file).
//
//   dotnet run --project stubs/AndroidHost -- --data <folder> [--commands <file>]
//
// Commands: show | tap <view> | type <view> <text> | item <list> <n> | menu | menu <item> | menu home
//           | back | wait <text> | quit      (<view>: an id name, @n from the last show, or its text)
//           | long <view> | longitem <list> <n>  (long press) | png <view> <file>  (what a drawn view last showed)
//           | sleep <seconds>  (lets time pass before the next command)
//           | notifications | notification <id> | open <uri> | broadcast <action> | wifi on|off
//           | nfc new | nfc | restrict <key> <value> | swipe      (wait also sees the notifications)
using System;
using System.Collections.Concurrent;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Runtime;
using ReactiveUI;

namespace AndroidHost
{
    internal static class Program
    {
        private const int SettleMillis = 100;
        private const int WaitSeconds = 60;

        private static int Main(string[] args)
        {
            string data = Path.Combine(Path.GetTempPath(), "android-host");
            TextReader input = Console.In;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--data":
                        data = Path.GetFullPath(args[i + 1]);
                        break;
                    case "--commands":
                        input = new StreamReader(args[i + 1]);
                        break;
                    default:
                        Console.Error.WriteLine("usage: AndroidHost --data <folder> [--commands <file>]");
                        return 2;
                }
            }
            bool echo = input != Console.In || Console.IsInputRedirected;
            return Run(data, input, echo);
        }

        /// <summary>
        /// The app's data lives in its folder as on the device: files and cache under it, and the .NET
        /// special folders (personal, documents, local data) in its files folder.
        /// </summary>
        private static void SetDataDirectory(string data)
        {
            PlatformHost.DataDirectory = data;
            var files = PlatformHost.GetDirectory("files").AbsolutePath;
            Environment.SetEnvironmentVariable("HOME", files);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", files);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(files, ".local", "share"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(files, ".config"));
            Directory.CreateDirectory(Path.Combine(files, ".local", "share"));
            Directory.CreateDirectory(Path.Combine(files, ".config"));
        }

        private static int Run(string data, TextReader input, bool echo)
        {
            SetDataDirectory(data);
            var baseDir = AppContext.BaseDirectory;
            PlatformHost.PackageName = (string)XDocument.Load(Path.Combine(baseDir, "Properties", "AndroidManifest.xml")).Root.Attribute("package");
            ResourceIdManager.ApplicationResource = typeof(Zentevik.CareTouch.Android.Resource);
            var resources = new AppResources(typeof(Zentevik.CareTouch.Android.Resource), Path.Combine(baseDir, "Assets"),
                Path.Combine(baseDir, "Resources"), Path.Combine(baseDir, "lib", "Zentevik.Platform.Android", "Resources"));
            PlatformHost.Resources = resources;

            var looper = new MainLooper();
            SynchronizationContext.SetSynchronizationContext(looper);
            PlatformHost.MainThreadId = looper.ThreadId;
            PlatformHost.MainThreadPoster = looper.Enqueue;
            RxApp.MainThreadScheduler = new SynchronizationContextScheduler(looper);

            var device = new Device(typeof(Zentevik.CareTouch.Android.Resource).Assembly);
            device.Install(XDocument.Load(Path.Combine(baseDir, "Properties", "AndroidManifest.xml")));
            Android.Nfc.Tag tag = null;
            var screen = new Screen(device, resources);
            PlatformHost.RequestQueued += (sender, e) => looper.Enqueue(device.ProcessRequests);
            looper.Enqueue(() =>
            {
                PlatformHost.RunPending();
                device.StartApplication();
                device.Launch();
            });

            var commands = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    commands.Add(line);
                }
                commands.CompleteAdding();
            }) { IsBackground = true, Name = "input" }.Start();

            var lastWork = Stopwatch.StartNew();
            bool dirty = true;
            string waitText = null;
            var waitDeadline = DateTime.MinValue;
            var sleepUntil = DateTime.MinValue;
            var report = new Report(device);
            while (true)
            {
                try
                {
                    if (looper.RunOne(10))
                    {
                        lastWork.Restart();
                        dirty = true;
                        continue;
                    }
                    // Layout runs only after the main queue has run dry, and then once for the
                    // whole burst of work. A device lays out on each display frame, so here code
                    // that keeps posting work to the main thread is never laid out or reported.
                    if (dirty)
                    {
                        dirty = false;
                        device.LayoutScreen(screen.Roots().ToList());
                        report.Changes();
                        continue;
                    }
                    // A command is taken only after layout and 100 ms with no main-thread work, so
                    // each touch lands on a settled screen. On a device the user can touch while
                    // work is still queued, and those races never happen here.
                    if (lastWork.ElapsedMilliseconds < SettleMillis)
                    {
                        continue;
                    }
                    foreach (var alarm in PlatformHost.Alarms.Where(a => a.Value <= DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()).ToList())
                    {
                        if (PlatformHost.Alarms.TryRemove(alarm.Key, out _))
                        {
                            // The alarm's pending intent is sent from this loop as soon as its
                            // time has passed, whatever kind of alarm it was, because no alarm
                            // type is kept. Nothing here defers inexact alarms or batches them the
                            // way a device's alarm service may.
                            alarm.Key.Send();
                            dirty = true;
                        }
                    }
                    if (waitText != null)
                    {
                        if (screen.Describe().Contains(waitText) || ListNotifications().Contains(waitText))
                        {
                            Console.WriteLine("seen \"" + waitText + "\"");
                            waitText = null;
                        }
                        else if (DateTime.UtcNow > waitDeadline)
                        {
                            Console.WriteLine("wait: \"" + waitText + "\" did not appear in " + WaitSeconds + " s");
                            waitText = null;
                        }
                        continue;
                    }
                    if (DateTime.UtcNow < sleepUntil)
                    {
                        continue;
                    }
                    if (!commands.TryTake(out var line, 10))
                    {
                        if (commands.IsCompleted)
                        {
                            break;
                        }
                        continue;
                    }
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#"))
                    {
                        continue;
                    }
                    if (echo)
                    {
                        Console.WriteLine("> " + line);
                    }
                    var parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                    string error = null;
                    switch (parts[0])
                    {
                        case "show":
                            Console.Write(screen.Describe());
                            break;
                        case "tap" when parts.Length > 1:
                            error = screen.Tap(line.Substring(4).Trim());
                            break;
                        case "type" when parts.Length > 1:
                            error = screen.Type(parts[1], parts.Length > 2 ? parts[2] : string.Empty);
                            break;
                        case "item" when parts.Length == 3 && int.TryParse(parts[2], out int n):
                            error = screen.Item(parts[1], n);
                            break;
                        case "long" when parts.Length > 1:
                            error = screen.Tap(line.Substring(5).Trim(), true);
                            break;
                        case "longitem" when parts.Length == 3 && int.TryParse(parts[2], out int row):
                            error = screen.Item(parts[1], row, true);
                            break;
                        case "png" when parts.Length == 3:
                            error = screen.Png(parts[1], parts[2]);
                            break;
                        case "sleep" when parts.Length == 2 && int.TryParse(parts[1], out int seconds):
                            sleepUntil = DateTime.UtcNow.AddSeconds(seconds);
                            break;
                        case "menu":
                            if (parts.Length == 1)
                            {
                                Console.Write(screen.ListMenus());
                            }
                            else
                            {
                                error = screen.SelectMenuItem(line.Substring(5).Trim());
                            }
                            break;
                        case "back":
                            screen.Back();
                            break;
                        case "wait" when parts.Length > 1:
                            waitText = line.Substring(5).Trim();
                            waitDeadline = DateTime.UtcNow.AddSeconds(WaitSeconds);
                            break;
                        case "notifications":
                            Console.Write(ListNotifications());
                            break;
                        case "notification" when parts.Length == 2 && int.TryParse(parts[1], out int id):
                            if (PlatformHost.Notifications.TryGetValue(id, out var notification))
                            {
                                notification.ContentIntent?.Send();
                            }
                            else
                            {
                                error = "no notification " + id;
                            }
                            break;
                        case "open" when parts.Length == 2:
                            error = device.Open(parts[1]);
                            break;
                        case "broadcast" when parts.Length == 2:
                            PlatformHost.Application.SendBroadcast(new Android.Content.Intent(parts[1]));
                            break;
                        case "wifi" when parts.Length == 2 && (parts[1] == "on" || parts[1] == "off"):
                            PlatformHost.IsWifiConnected = parts[1] == "on";
                            PlatformHost.Application.SendBroadcast(new Android.Content.Intent(Android.Net.ConnectivityManager.ConnectivityAction));
                            break;
                        case "nfc" when parts.Length == 1 || parts[1] == "new":
                            // A new tag is empty, NDEF-formatted and writable; "nfc" alone presents the last one again.
                            tag = parts.Length == 1 && tag != null ? tag : new Android.Nfc.Tag(true, true, 888);
                            error = device.PresentTag(tag);
                            break;
                        case "restrict" when parts.Length == 3:
                            PlatformHost.ApplicationRestrictions.PutString(parts[1], parts[2]);
                            break;
                        case "swipe":
                            device.RemoveTask();
                            break;
                        case "quit":
                            Console.Out.Flush();
                            Environment.Exit(0);
                            break;
                        default:
                            error = "commands: show | tap <view> | type <view> <text> | item <list> <n> | menu [<item>|home] | back | wait <text> | quit"
                                + " | long <view> | longitem <list> <n> | png <view> <file> | sleep <seconds>"
                                + " | notifications | notification <id> | open <uri> | broadcast <action> | wifi on|off | nfc [new] | restrict <key> <value> | swipe";
                            break;
                    }
                    if (error != null)
                    {
                        Console.WriteLine(error);
                    }
                    dirty = true;
                    lastWork.Restart();
                }
                catch (Exception e)
                {
                    // An exception the app left unhandled on its main thread ends the app, as on the device.
                    AndroidEnvironment.RaiseThrowable(e);
                    Console.Out.Flush();
                    Console.Error.WriteLine("FATAL EXCEPTION: main\n" + e);
                    Console.WriteLine("the app crashed: " + e.GetType().Name + ": " + e.Message);
                    Console.Out.Flush();
                    Environment.Exit(1);
                }
            }
            Console.Out.Flush();
            Environment.Exit(0);
            return 0;
        }

        /// <summary>The posted notifications, one a line: id, title and text.</summary>
        private static string ListNotifications() =>
            string.Concat(PlatformHost.Notifications.OrderBy(n => n.Key).Select(n => n.Key + " " + n.Value.Title + ": " + n.Value.Text + "\n"));

        /// <summary>Tells of what the user would notice: a new screen, dialog or message.</summary>
        private sealed class Report
        {
            private readonly Device _device;
            private Activity _top;
            private Dialog[] _dialogs = new Dialog[0];
            private int _messages;

            public Report(Device device) { _device = device; }

            public void Changes()
            {
                if (_device.Top != _top)
                {
                    _top = _device.Top;
                    Console.WriteLine("-- screen: " + (_top?.GetType().Name ?? "none"));
                }
                Dialog[] dialogs;
                lock (PlatformHost.ShowingDialogs)
                {
                    dialogs = PlatformHost.ShowingDialogs.ToArray();
                }
                foreach (var dialog in dialogs.Except(_dialogs))
                {
                    Console.WriteLine("-- dialog: " + dialog.Title);
                }
                _dialogs = dialogs;
                lock (PlatformHost.Messages)
                {
                    for (; _messages < PlatformHost.Messages.Count; _messages++)
                    {
                        Console.WriteLine("-- message: " + PlatformHost.Messages[_messages]);
                    }
                }
            }
        }
    }
}
