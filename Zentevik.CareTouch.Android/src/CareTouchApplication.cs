/*
 * Application object that registers platform implementations with the component resolver,
 * initializes the current-activity plugin and the Imprivata API, and probes the GL maximum texture
 * size. It watches process-wide foreground and background transitions through
 * ProcessLifecycleOwner. Both unhandled-exception hooks lead into LogException, which reports only
 * the first exception per process to the server and then calls QueueStartService. The animation
 * duration read in the constructor is exposed so fragments can size their transitions and disposal
 * delays.
 */
using Android.Runtime;
using Zentevik.CareTouch.Business;
using System;
using Android.App;
using System.Security;
using Plugin.CurrentActivity;
using DynamicData;
using Android.Widget;
using Android.Content;
using AndroidX.AppCompat.App;
using Zentevik.CareTouch.InfoObjects;
using CareEvent.EventCommunication.Model;
using Zentevik.iX.DependencyInjection;
using Zentevik.Platform.Android;
using AndroidX.Lifecycle;
using Zentevik.CareTouch.Android.Imprivata;
using Java.Interop;

namespace Zentevik.CareTouch.Android
{
    [Application]
    public class CareTouchApplication : Application, ILifecycleObserver
    {
        private readonly int _fragmentAnimationDuration;
        private int _maxTextureSize;
        /// <summary>
        /// Static, so the once-only guard covers both exception hooks. After the first report,
        /// every later exception is skipped.
        /// </summary>
        private static bool _isExceptionLogged;

        private void LogException(Exception exception)
        {
            if (!_isExceptionLogged)
            {
                _isExceptionLogged = true;

                // Log the exception to the event log on the Server.
                LogMgr.Instance.LogToServer(
                    exception.Message + " - " + exception.StackTrace,
                    EventLogSeverities.CRITICAL, EventLogTypes.Log);

                // Runs only alongside the first report, after the server log call, with this
                // context and 15000 as arguments.
                DeviceRestartedReceiver.QueueStartService(this, 15000);
            }
        }
        private void InitializeDependencyComponents()
        {
            ComponentResolver.RegisterSubclass<AndroidLocalNotificationMgr, BaseLocalNotificationManager>();
            ComponentResolver.Register<Localize, ILocalize>();
            ComponentResolver.Register<LogHelper, ILogHelper>();
            ComponentResolver.Register<DeviceInfoHelper, IDeviceInfoHelper>();
            ComponentResolver.Register<RingtoneMgr, IRingtoneMgr>();
        }

        public CareTouchApplication(System.IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
            // Read once from the long_anim_time integer resource. CareTouchFragment uses it for
            // exit animations and to compute its disposal delay.
            _fragmentAnimationDuration = Application.Context.Resources.GetInteger(Resource.Integer.long_anim_time);
        }

        [SecuritySafeCritical]
        public override void OnCreate()
        {
            base.OnCreate();

            // Registrations come first so that code run later in startup can resolve these
            // interfaces.
            InitializeDependencyComponents();

            CrossCurrentActivity.Current.Init(this);

            ImprivataApi.Instance.Init();

            // A failure comes back through the out parameter instead of being thrown, so startup
            // continues. The error is only logged at ERROR severity, and _maxTextureSize keeps
            // whatever the helper returned.
            _maxTextureSize = HardwareHelper.GlMaximumTextureSize(out Exception exception);
            if (exception != null)
            {
                string errorMessage = $"Unable to retreive max texture size : {exception.Message} - {exception.StackTrace}";
                LogMgr.Instance.LogToServer(errorMessage, EventLogSeverities.ERROR, EventLogTypes.Log);
            }

            // Listen to when the app is in the foreground or background
            ProcessLifecycleOwner.Get().Lifecycle.AddObserver(this);

            AndroidEnvironment.UnhandledExceptionRaiser += OnUnhandledExceptionRaised;
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        }

        public int MaximumTextureSize => _maxTextureSize;
        public int DefaultFragmentAnimationDuration => _fragmentAnimationDuration;

        private void OnUnhandledExceptionRaised(object sender, RaiseThrowableEventArgs args)
        {
            // Exceptions already marked handled by another subscriber are not logged.
            if (!args.Handled)
            {
                LogException(args.Exception);
            }
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // Only terminating exceptions are logged, and an exception object that is not an
            // Exception is ignored.
            if (args.IsTerminating && args.ExceptionObject is Exception exception)
            {
                LogException(exception);
            }
        }

        /// <summary>
        /// Runs when the whole process moves to the background, not when a single activity stops.
        /// Export lets the Java lifecycle machinery call it, and each call resets
        /// ExternalLaunchString to empty.
        /// </summary>
        [Lifecycle.Event.OnStop]
        [Export]
        public void OnAppInBackground()
        {
            ApplicationState.Instance.ExternalLaunchString = string.Empty;
        }

        [Lifecycle.Event.OnStart]
        [Export]
        public void OnAppInForeground()
        {
        }
    }
}
