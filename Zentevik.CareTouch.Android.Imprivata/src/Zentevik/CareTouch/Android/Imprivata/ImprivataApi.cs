using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Android.App;
using Zentevik.iX.DependencyInjection;
using ReactiveUI;

namespace Zentevik.CareTouch.Android.Imprivata
{
    /// <summary>
    /// Events are re-emitted through subjects that live as long as this object, so subscriptions to
    /// UserChanged and ErrorDetected survive the manager being dropped and recreated by Init.
    /// </summary>
    public class ImprivataApi : IComponentResolvable, IDisposable
    {
        private readonly Subject<ImprivataUserCredentials> _userCredentialsSubject = new Subject<ImprivataUserCredentials>();
        private readonly Subject<string> _errorMsgSubject = new Subject<string>();
        private readonly object _lock = new object();
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        private ImprivataOsmManager _osmManager;

        /// <summary>
        /// Resolved on first access to Instance.
        /// </summary>
        private static readonly Lazy<ImprivataApi> _lazy = new Lazy<ImprivataApi>(() =>
        {
            return ComponentResolver.Resolve<ImprivataApi>();
        });

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposables.IsDisposed)
            {
                if (disposing)
                {
                    _disposables.Dispose();
                }
            }
        }

        /// Singleton instance
        public static ImprivataApi Instance => _lazy.Value;

        /// <summary>
        /// True if the OSM interface is available.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                lock (_lock)
                {
                    return _osmManager != null;
                }
            }
        }

        /// <summary>
        /// OSM service errors
        /// </summary>
        public IObservable<string> ErrorDetected
        {
            get { return _errorMsgSubject.AsObservable(); }
        }

        /// <summary>
        /// Notifies a user has changed
        /// </summary>
        public IObservable<ImprivataUserCredentials> UserChanged
        {
            get { return _userCredentialsSubject.AsObservable(); }
        }

        /// <summary>
        /// Create the OSM interface when the OSM app is installed and connect to it
        /// </summary>
        public void Init()
        {
            lock (_lock)
            {
                if (_osmManager == null)
                {
                    if (ImprivataUtil.IsOsmAppInstalled(Application.Context))
                    {
                        // Create the OSM manager
                        _osmManager = new ImprivataOsmManager(Application.Context);
                        _osmManager
                            .UserChanged.Subscribe(x => 
                                _userCredentialsSubject.OnNext(x))
                            .DisposeWith(_disposables);
                        _osmManager.ErrorDetected.Subscribe(x =>
                                _errorMsgSubject.OnNext(x))
                            .DisposeWith(_disposables);
                        
                        // The manager is owned by _disposables and is disposed with its
                        // subscriptions on Clear or Dispose.
                        _osmManager.DisposeWith(_disposables);
                    }
                }
                else if (!ImprivataUtil.IsOsmAppInstalled(Application.Context))
                {
                    _osmManager = null;
                    // Clear disposes both forwarding subscriptions and the manager but keeps the
                    // composite usable, so a later Init can register a new manager.
                    _disposables.Clear();
                }

                // This runs on every Init, also when the manager already exists, so repeated calls
                // reconnect. It is skipped when the helper app is not installed.
                _osmManager?.ConnectToOsm();
            }
        }

        /// <summary>
        /// Wait for the available OSM interface to reacquire the credentials of the current user. This method is useful, when the userChanged signal has been triggered with empty credentials.
        /// </summary>
        public async Task<ImprivataUserCredentials> GetCurrentUserInfo()
        {
            if (_osmManager == null)
            {
                // With no manager, the result is empty credentials rather than an exception. The
                // caller owns the returned object and disposes it.
                return new ImprivataUserCredentials();
            }

            return await _osmManager.GetCurrentUserInfo();
        }

        /// <summary>
        /// Request opening a notification session, which indicates that it can be handled while the physician is logged in. Relevant only for critical notifications.
        /// </summary>
        public void OpenCriticalNotificationSession()
        {
            // Without a manager these session calls do nothing.
            _osmManager?.OpenCriticalNotificationSession();
        }

        /// <summary>
        /// Start a critical alarm session. Used to to signal the start of a Critical RTLS Alarm flow.
        /// </summary>
        public void StartCriticalAlarmSession()
        {
            _osmManager?.StartCriticalAlarmSession();
        }

        /// <summary>
        /// Stop the critical alarm session. Used to to signal the end of a Critical RTLS Alarm flow.
        /// </summary>
        public void StopCriticalAlarmSession()
        {
            _osmManager?.StopCriticalAlarmSession();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
