// Stands in for the Android host (the phone's OS that runs the app): its main thread, package and
// activity manager, and the phone's own dialer and browser. It installs the app from its manifest
// (the intent filters of its activities and receivers), creates the app's Application and calls
// OnCreate, starts the launcher activity, carries out what the app asks (activity starts with their
// launch modes and flags, finishes, recreates, service starts and stops), delivers links and NFC
// tags, removes the app's task when it is swiped away, runs the activities' lifecycles (the fragments
// follow them), lays the screen out and builds its options menu.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Nfc;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;

namespace AndroidHost
{
    /// <summary>The app's main thread: a queue of work that the host's loop runs.</summary>
    internal sealed class MainLooper : SynchronizationContext
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        public int ThreadId { get; } = Environment.CurrentManagedThreadId;

        public void Enqueue(Action action) => _queue.Add(action);

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == ThreadId)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() =>
                {
                    try
                    {
                        d(state);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs the next piece of work, waiting up to the timeout for one; false when none came.</summary>
        public bool RunOne(int timeoutMillis)
        {
            if (!_queue.TryTake(out var action, timeoutMillis))
            {
                return false;
            }
            action();
            return true;
        }
    }

    internal sealed class Device
    {
        private enum State
        {
            Created,
            Started,
            Resumed,
            Stopped,
        }

        private readonly Assembly _app;
        private readonly List<Activity> _task = new List<Activity>();
        private readonly Dictionary<Activity, State> _states = new Dictionary<Activity, State>();
        private readonly Dictionary<Activity, KeyValuePair<Activity, int>> _resultTo = new Dictionary<Activity, KeyValuePair<Activity, int>>();
        private readonly Dictionary<Type, Service> _services = new Dictionary<Type, Service>();
        private readonly Dictionary<Activity, string> _menuFragments = new Dictionary<Activity, string>();
        private int _startId;
        private int _startedCount;

        public Device(Assembly app) { _app = app; }

        /// <summary>The activity on screen, or null when the app shows none.</summary>
        public Activity Top => _task.LastOrDefault();

        /// <summary>
        /// Installs the app: the intent filters of its manifest's activities and receivers (a component
        /// without one gets an empty filter), and beside it the phone's dialer and browser.
        /// </summary>
        public void Install(XDocument manifest)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            foreach (var component in manifest.Root.Element("application").Elements())
            {
                var declared = component.Name == "activity" ? PlatformHost.ManifestActivities : component.Name == "receiver" ? PlatformHost.ManifestReceivers : null;
                if (declared == null)
                {
                    continue;
                }
                var name = new ComponentName(PlatformHost.PackageName, _app.GetType((string)component.Attribute(android + "name"), true).AssemblyQualifiedName);
                foreach (var element in component.Elements("intent-filter").DefaultIfEmpty(new XElement("intent-filter")))
                {
                    var filter = new IntentFilter();
                    foreach (var value in element.Elements("action").Select(e => (string)e.Attribute(android + "name")))
                    {
                        filter.AddAction(value);
                    }
                    foreach (var value in element.Elements("category").Select(e => (string)e.Attribute(android + "name")))
                    {
                        filter.AddCategory(value);
                    }
                    foreach (var data in element.Elements("data"))
                    {
                        if (data.Attribute(android + "scheme") != null)
                        {
                            filter.AddDataScheme((string)data.Attribute(android + "scheme"));
                        }
                        if (data.Attribute(android + "host") != null)
                        {
                            filter.AddDataAuthority((string)data.Attribute(android + "host"), null);
                        }
                        if (data.Attribute(android + "mimeType") != null)
                        {
                            filter.AddDataType((string)data.Attribute(android + "mimeType"));
                        }
                    }
                    declared.Add(new KeyValuePair<ComponentName, IntentFilter>(name, filter));
                }
            }
            var call = new IntentFilter(Intent.ActionCall);
            call.AddCategory(Intent.CategoryDefault);
            call.AddDataScheme("tel");
            PlatformHost.ManifestActivities.Add(new KeyValuePair<ComponentName, IntentFilter>(new ComponentName("com.android.dialer", "dialer"), call));
            var view = new IntentFilter(Intent.ActionView);
            view.AddCategory(Intent.CategoryDefault);
            view.AddCategory(Intent.CategoryBrowsable);
            view.AddDataScheme("http");
            view.AddDataScheme("https");
            PlatformHost.ManifestActivities.Add(new KeyValuePair<ComponentName, IntentFilter>(new ComponentName("com.android.browser", "browser"), view));
        }

        /// <summary>A link opened in another app: a VIEW intent for it, to the activity that takes it.</summary>
        public string Open(string uri)
        {
            try
            {
                PlatformHost.Application.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri)).AddCategory(Intent.CategoryBrowsable).AddFlags(ActivityFlags.NewTask));
                return null;
            }
            catch (ActivityNotFoundException e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// A tag held to the device: the activity in front that asked for tags gets its pending intent,
        /// filled in with TAG_DISCOVERED, the tag and its message; else NDEF_DISCOVERED, typed by the
        /// message's first record, goes to the activity whose manifest filter takes it.
        /// </summary>
        public string PresentTag(Tag tag)
        {
            var adapter = NfcAdapter.GetDefaultAdapter(PlatformHost.Application);
            var found = new Intent(NfcAdapter.ActionTagDiscovered).PutExtra(NfcAdapter.ExtraTag, tag);
            if (tag.Message != null)
            {
                found.PutExtra(NfcAdapter.ExtraNdefMessages, new IParcelable[] { tag.Message });
            }
            if (adapter.ForegroundActivity != null && adapter.ForegroundActivity == Top
                && (adapter.ForegroundFilters == null || adapter.ForegroundFilters.Any(f => f.HasAction(NfcAdapter.ActionTagDiscovered))))
            {
                adapter.ForegroundIntent.Send(Top, 0, found);
                return null;
            }
            var type = tag.Message?.GetRecords().FirstOrDefault()?.ToMimeType();
            if (type == null)
            {
                return "no app takes the tag: it holds no typed message";
            }
            found.Action = NfcAdapter.ActionNdefDiscovered;
            try
            {
                PlatformHost.Application.StartActivity(found.SetType(type).AddFlags(ActivityFlags.NewTask));
                return null;
            }
            catch (ActivityNotFoundException e)
            {
                return "no app takes the tag: " + e.Message;
            }
        }

        /// <summary>Creates the [Application] class and calls OnCreate.</summary>
        public void StartApplication()
        {
            var type = _app.GetTypes().Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            var application = (Application)Activator.CreateInstance(type, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            PlatformHost.Application = application;
            application.OnCreate();
        }

        /// <summary>Starts the [Activity(MainLauncher = true)] activity, as the launcher does.</summary>
        public void Launch()
        {
            var launcher = _app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var intent = new Intent(PlatformHost.Application, launcher) { Action = "android.intent.action.MAIN" };
            intent.AddCategory("android.intent.category.LAUNCHER");
            intent.AddFlags(ActivityFlags.NewTask);
            StartActivity(new HostRequest(HostRequestKind.StartActivity, PlatformHost.Application, intent));
        }

        /// <summary>Carries out the requests the app has queued, in order.</summary>
        public void ProcessRequests()
        {
            while (PlatformHost.Requests.TryDequeue(out var request))
            {
                switch (request.Kind)
                {
                    case HostRequestKind.StartActivity:
                        StartActivity(request);
                        break;
                    case HostRequestKind.FinishActivity:
                        Finish(request.Activity);
                        break;
                    case HostRequestKind.RecreateActivity:
                        Recreate(request.Activity);
                        break;
                    case HostRequestKind.StartService:
                        StartService(request.Intent);
                        break;
                    case HostRequestKind.StopService:
                        StopService(request.Intent);
                        break;
                }
            }
        }

        /// <summary>The type a component names: an assembly-qualified name, or a class name in the app.</summary>
        private Type ComponentType(Intent intent)
        {
            var name = intent.Component.ClassName;
            return Type.GetType(name, false) ?? _app.GetType(name) ?? _app.GetTypes().FirstOrDefault(t => t.Name == name)
                ?? throw new ActivityNotFoundException("Unable to find explicit activity class {" + intent.Component.PackageName + "/" + name + "}");
        }

        private void StartActivity(HostRequest request)
        {
            var intent = request.Intent;
            if (intent.Component.PackageName != PlatformHost.PackageName)
            {
                // The phone's dialer or browser: it tells what it was handed, and the user comes back.
                Console.WriteLine("-- " + intent.Component.ClassName + ": " + intent.Action + " " + intent.DataString);
                return;
            }
            var type = ComponentType(intent);
            var attribute = type.GetCustomAttribute<ActivityAttribute>() ?? new ActivityAttribute();
            var previous = Top;

            // An instance kept by its launch mode (or found by ClearTop) gets the intent instead of a new instance.
            var existing = _task.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
            bool reuse = existing != null && (attribute.LaunchMode == LaunchMode.SingleTask || attribute.LaunchMode == LaunchMode.SingleInstance
                || (intent.Flags & ActivityFlags.ClearTop) != 0 || (existing == previous && ((intent.Flags & ActivityFlags.SingleTop) != 0 || attribute.LaunchMode == LaunchMode.SingleTop)));
            bool clearTask = (intent.Flags & (ActivityFlags.NewTask | ActivityFlags.ClearTask)) == (ActivityFlags.NewTask | ActivityFlags.ClearTask);
            if (clearTask)
            {
                reuse = false;
            }

            if (previous != null && _states[previous] == State.Resumed)
            {
                previous.PerformPause();
                _states[previous] = State.Started;
            }

            Activity shown;
            if (reuse)
            {
                // Started before those above it go, so the app stays in the foreground meanwhile.
                var cleared = _task.Skip(_task.IndexOf(existing) + 1).Reverse().ToList();
                if (_states[existing] == State.Stopped)
                {
                    existing.PerformStart();
                    CountStart();
                    _states[existing] = State.Started;
                }
                foreach (var above in cleared)
                {
                    Destroy(above);
                }
                existing.PerformNewIntent(intent);
                shown = existing;
            }
            else
            {
                Console.WriteLine("-- start: " + type.Name);
                shown = (Activity)Activator.CreateInstance(type);
                shown.Intent = intent;
                _task.Add(shown);
                _states[shown] = State.Created;
                if (request.RequestCode >= 0 && request.Source is Activity caller)
                {
                    _resultTo[shown] = new KeyValuePair<Activity, int>(caller, request.RequestCode);
                }
                shown.PerformCreate(null);
                shown.PerformStart();
                CountStart();
                _states[shown] = State.Started;
            }
            if (Top == shown && !shown.IsFinishing)
            {
                shown.PerformResume();
                _states[shown] = State.Resumed;
            }

            // The activities below stop once the new one is shown and the work it queued (services it
            // started, ...) is done, as on Android, where they stop when the new activity is idle.
            var below = _task.Where(a => a != shown).Reverse().ToList();
            PlatformHost.Post(() =>
            {
                foreach (var other in below.Where(a => _task.Contains(a) && a != Top))
                {
                    // ClearTask empties the task; an activity with NoHistory goes once another covers it.
                    if (clearTask || (other == previous && other.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true))
                    {
                        Destroy(other);
                    }
                    else
                    {
                        Stop(other);
                    }
                }
            });
        }

        private void Finish(Activity activity)
        {
            if (!_task.Contains(activity))
            {
                return;
            }
            bool wasTop = activity == Top;
            if (_states[activity] == State.Resumed)
            {
                activity.PerformPause();
                _states[activity] = State.Started;
            }
            _task.Remove(activity);
            if (_resultTo.TryGetValue(activity, out var caller) && _task.Contains(caller.Key))
            {
                caller.Key.PerformActivityResult(caller.Value, Result.Canceled, null);
            }
            if (wasTop && Top != null)
            {
                Resume(Top);
            }
            // Destroyed after the work queued so far, as the activities below a new one are stopped.
            PlatformHost.Post(() => Destroy(activity));
        }

        private void Recreate(Activity activity)
        {
            int index = _task.IndexOf(activity);
            if (index < 0)
            {
                return;
            }
            bool wasResumed = _states[activity] == State.Resumed;
            var type = activity.GetType();
            var intent = activity.Intent;
            var resultTo = _resultTo.TryGetValue(activity, out var caller) ? caller : (KeyValuePair<Activity, int>?)null;
            Destroy(activity);
            var created = (Activity)Activator.CreateInstance(type);
            created.Intent = intent;
            _task.Insert(index, created);
            _states[created] = State.Created;
            if (resultTo != null)
            {
                _resultTo[created] = resultTo.Value;
            }
            created.PerformCreate(null);
            created.PerformStart();
            CountStart();
            _states[created] = State.Started;
            if (wasResumed)
            {
                created.PerformResume();
                _states[created] = State.Resumed;
            }
            else
            {
                Stop(created);
            }
        }

        private void Resume(Activity activity)
        {
            if (_states[activity] == State.Stopped)
            {
                activity.PerformStart();
                CountStart();
            }
            if (_states[activity] != State.Resumed)
            {
                activity.PerformResume();
                _states[activity] = State.Resumed;
            }
        }

        private void Stop(Activity activity)
        {
            if (_states[activity] == State.Resumed)
            {
                activity.PerformPause();
                _states[activity] = State.Started;
            }
            if (_states[activity] == State.Started)
            {
                activity.PerformStop();
                _states[activity] = State.Stopped;
                if (--_startedCount == 0)
                {
                    ProcessLifecycleOwner.Get().DispatchStop();
                }
            }
        }

        private void Destroy(Activity activity)
        {
            Stop(activity);
            _task.Remove(activity);
            _states.Remove(activity);
            _resultTo.Remove(activity);
            _menuFragments.Remove(activity);
            activity.PerformDestroy();
        }

        private void CountStart()
        {
            if (_startedCount++ == 0)
            {
                ProcessLifecycleOwner.Get().DispatchStart();
            }
        }

        private void StartService(Intent intent)
        {
            var type = ComponentType(intent);
            Console.WriteLine("-- start service: " + type.Name);
            if (!_services.TryGetValue(type, out var service))
            {
                service = (Service)Activator.CreateInstance(type);
                _services[type] = service;
                service.OnCreate();
            }
            service.OnStartCommand(intent, StartCommandFlags.None, ++_startId);
        }

        /// <summary>
        /// The user swipes the app away from recents: its activities are destroyed, its services hear
        /// OnTaskRemoved, then the app's process is killed, as on the phones the app queues its
        /// restart for: its services stop (alarms, kept by the system, stay).
        /// </summary>
        public void RemoveTask()
        {
            var root = _task.FirstOrDefault()?.Intent;
            foreach (var activity in Enumerable.Reverse(_task).ToList())
            {
                Destroy(activity);
            }
            foreach (var service in _services.Values.ToList())
            {
                service.OnTaskRemoved(root);
                service.OnDestroy();
            }
            _services.Clear();
        }

        private void StopService(Intent intent)
        {
            var type = ComponentType(intent);
            if (_services.TryGetValue(type, out var service))
            {
                _services.Remove(type);
                service.OnDestroy();
            }
        }

        /// <summary>
        /// A layout pass over what is on screen: each view gets its place (its parent's box, or its own
        /// size; a TextureView that wraps its content gets a plain height), layout listeners hear of
        /// changed places, then the tree's global-layout and pre-draw listeners run. The options menu is
        /// (re)built when it is new, invalidated, or the fragments that add to it changed.
        /// </summary>
        public void LayoutScreen(IEnumerable<View> roots)
        {
            foreach (var root in roots)
            {
                Layout(root, Display.Width, Display.Height);
                foreach (var view in Screen.Views(root, false))
                {
                    view.ViewTreeObserver.DispatchOnGlobalLayout();
                    view.ViewTreeObserver.DispatchOnPreDraw();
                }
            }
            var top = Top;
            if (top != null && _states.TryGetValue(top, out var state) && state == State.Resumed)
            {
                var fragments = top is FragmentActivity fragmentActivity ? MenuFragments(fragmentActivity.SupportFragmentManager) : string.Empty;
                if (top.OptionsMenu == null || top.IsOptionsMenuInvalid || !_menuFragments.TryGetValue(top, out var known) || known != fragments)
                {
                    _menuFragments[top] = fragments;
                    top.PerformCreateOptionsMenu();
                }
            }
        }

        private static string MenuFragments(FragmentManager manager) =>
            string.Concat(manager.Fragments.Where(f => f.IsAdded && !f.IsHidden && f.View != null)
                .Select(f => (f.HasOptionsMenu ? System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(f) + ";" : string.Empty) + MenuFragments(f.ChildFragmentManager)));

        /// <summary>The height a TextureView gets when its layout leaves it to its content (it has none to measure).</summary>
        private const int TextureViewHeight = 200;

        private static void Layout(View view, int parentWidth, int parentHeight)
        {
            var layoutParams = view.LayoutParameters;
            int width = layoutParams != null && layoutParams.Width > 0 ? layoutParams.Width : parentWidth;
            int height = layoutParams != null && layoutParams.Height > 0 ? layoutParams.Height
                : view is TextureView && layoutParams?.Height == ViewGroup.LayoutParams.WrapContent ? TextureViewHeight : parentHeight;
            if (view.Width != width || view.Height != height)
            {
                view.Layout(0, 0, width, height);
            }
            if (view is ViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    Layout(group.GetChildAt(i), width, height);
                }
            }
        }
    }
}
