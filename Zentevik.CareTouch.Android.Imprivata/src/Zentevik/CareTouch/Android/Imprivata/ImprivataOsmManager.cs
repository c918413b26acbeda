/*
 * Works in steps: ConnectToOsm binds, then Android calls OnServiceConnected on the main thread,
 * which stores the service proxy, subscribes an EventCallback and publishes the current
 * credentials. Each identity event re-reads and republishes them, and a lost service publishes
 * empty ones. Every service call goes through Call, which takes the service under _lock, the lock
 * that also guards _service, _callback and _sessionUuid between binder callbacks and callers on
 * other threads. The critical-alarm methods do nothing until the service is connected.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Security;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Com.Imprivata.Imda.Sdk.Aidl;

namespace Zentevik.CareTouch.Android.Imprivata
{
    /// <summary>
    /// Connection to the identity service of the OSM app: it binds to the service, subscribes to its
    /// identity events, reads the signed-in user's credentials on each event and runs the critical
    /// alarm session. Failures are reported through ErrorDetected, not thrown.
    /// </summary>
    public class ImprivataOsmManager : Java.Lang.Object, IServiceConnection
    {
        private const string ServiceAction = "com.imprivata.imda.sdk.aidl.IMdaIdentityService";
        private const string UsernameField = "username";
        private const string PasswordField = "password";
        private const string SessionUuidKey = "sessionUuid";
        /// <summary>
        /// Every service method returns a long status, and only 0 counts as success.
        /// </summary>
        private const long ResultSuccess = 0;

        private readonly Context _context;
        private readonly Subject<ImprivataUserCredentials> _userChangedSubject = new Subject<ImprivataUserCredentials>();
        private readonly Subject<string> _errorDetectedSubject = new Subject<string>();
        private readonly object _lock = new object();
        private IMdaIdentityService _service;
        private EventCallback _callback;
        private string _sessionUuid;
        /// <summary>
        /// True only while BindService has succeeded, so Disconnect unbinds once; Android throws
        /// when unbinding a connection that is not registered.
        /// </summary>
        private bool _isBound;

        public ImprivataOsmManager(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// Subjects do not replay, so a subscriber sees only credentials published after it
        /// subscribes; empty credentials mean no user or no service.
        /// </summary>
        public IObservable<ImprivataUserCredentials> UserChanged => _userChangedSubject.AsObservable();

        public IObservable<string> ErrorDetected => _errorDetectedSubject.AsObservable();

        /// <summary>
        /// Binds to the identity service, dropping any earlier binding first.
        /// </summary>
        public void ConnectToOsm()
        {
            lock (_lock)
            {
                // Tearing down first means a second call does not leave two bindings or two event
                // subscriptions.
                Disconnect();
                var intent = new Intent(ServiceAction);
                intent.SetPackage(ImprivataUtil.OsmPackageName);
                // AutoCreate starts the service if it is not running; true only means the bind was
                // accepted, and OnServiceConnected arrives later.
                _isBound = _context.BindService(intent, this, Bind.AutoCreate);
            }
            // The error is raised outside the lock, so subscribers never run while it is held.
            if (!_isBound)
            {
                _errorDetectedSubject.OnNext("Unable to bind to the identity service");
            }
        }

        public Task<ImprivataUserCredentials> GetCurrentUserInfo()
        {
            // Runs on the thread pool because the binder call blocks; with no service connected
            // the task completes with empty credentials.
            return Task.Run(() => ReadCredentials());
        }

        public void OpenCriticalNotificationSession()
        {
            Call(service =>
            {
                var output = new Bundle();
                long result = service.OpenCriticalAlarmSession(output);
                // The UUID is read only on success; a failed open leaves any earlier _sessionUuid
                // as it was.
                if (result == ResultSuccess)
                {
                    _sessionUuid = output.GetString(SessionUuidKey);
                }
                return result;
            }, nameof(IMdaIdentityService.OpenCriticalAlarmSession));
        }

        /// <summary>
        /// Activates the open session, opening one first when there is none.
        /// </summary>
        public void StartCriticalAlarmSession()
        {
            if (_sessionUuid == null)
            {
                OpenCriticalNotificationSession();
            }
            // Call runs synchronously, so a session opened just above has its UUID stored before
            // this lambda reads _sessionUuid.
            Call(service => service.ActivateCriticalAlarmSession(_sessionUuid), nameof(IMdaIdentityService.ActivateCriticalAlarmSession));
        }

        public void StopCriticalAlarmSession()
        {
            Call(service =>
            {
                long result = service.CloseCriticalAlarmSession(_sessionUuid);
                // Cleared whatever code the close returns, so the next Start opens a new session;
                // if the close throws, the UUID is kept.
                _sessionUuid = null;
                return result;
            }, nameof(IMdaIdentityService.CloseCriticalAlarmSession));
        }

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            lock (_lock)
            {
                _service = IMdaIdentityServiceStub.AsInterface(service);
                _callback = new EventCallback(this);
            }
            // Subscribes first and then publishes a read, so listeners get the current user at
            // once instead of waiting for the next event.
            Call(identityService => identityService.SubscribeForMdaEvents(_callback), nameof(IMdaIdentityService.SubscribeForMdaEvents));
            _userChangedSubject.OnNext(ReadCredentials());
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            lock (_lock)
            {
                _service = null;
                _callback = null;
                _sessionUuid = null;
            }
            // Android keeps the binding after this callback and may connect again, which is why
            // _isBound is left set; the empty credentials tell listeners there is no user.
            _userChangedSubject.OnNext(new ImprivataUserCredentials());
        }

        private void OnIdentityEvent(int eventId)
        {
            // The event id is not used; any event triggers a full re-read.
            _userChangedSubject.OnNext(ReadCredentials());
        }

        /// <summary>
        /// The signed-in user's credentials; empty ones when there is no service or no user.
        /// </summary>
        private ImprivataUserCredentials ReadCredentials()
        {
            var credentials = new ImprivataUserCredentials();
            var fields = new JavaList { UsernameField, PasswordField };
            var values = new JavaDictionary();
            if (Call(service => service.GetUserCredentials(fields, values), nameof(IMdaIdentityService.GetUserCredentials)))
            {
                // as string gives null for a missing or non-string entry, and ToSecureString turns
                // null into an empty string.
                credentials.Username = ToSecureString(values[UsernameField] as string);
                credentials.Password = ToSecureString(values[PasswordField] as string);
            }
            return credentials;
        }

        private static SecureString ToSecureString(string value)
        {
            var secure = new SecureString();
            foreach (char c in value ?? string.Empty)
            {
                secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }

        /// <summary>
        /// Runs one service call; a missing service, a failure code or an exception is reported as
        /// an error and gives false.
        /// </summary>
        private bool Call(Func<IMdaIdentityService, long> call, string callName)
        {
            IMdaIdentityService service;
            lock (_lock)
            {
                // Only the reference is taken under the lock and the binder call runs outside it,
                // so a slow call does not block connecting or disconnecting; a service lost in
                // between makes the call throw, which the catch reports.
                service = _service;
            }
            if (service == null)
            {
                // No service gives false without any error message.
                return false;
            }
            try
            {
                long result = call(service);
                if (result != ResultSuccess)
                {
                    _errorDetectedSubject.OnNext($"{callName} failed with code {result}");
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                _errorDetectedSubject.OnNext($"{callName} failed: {e.Message}");
                return false;
            }
        }

        private void Disconnect()
        {
            // Both callers hold _lock. A failed unsubscribe is reported, but the unbind and the
            // field reset still run.
            if (_service != null && _callback != null)
            {
                try
                {
                    _service.UnsubscribeFromMdaEvents(_callback);
                }
                catch (Exception e)
                {
                    _errorDetectedSubject.OnNext($"{nameof(IMdaIdentityService.UnsubscribeFromMdaEvents)} failed: {e.Message}");
                }
            }
            if (_isBound)
            {
                _context.UnbindService(this);
                _isBound = false;
            }
            _service = null;
            _callback = null;
            _sessionUuid = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (_lock)
                {
                    Disconnect();
                }
                // Completing the subjects ends every subscription, and later OnNext calls on them
                // are ignored.
                _userChangedSubject.OnCompleted();
                _errorDetectedSubject.OnCompleted();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Receives the service's identity events in this process.
        /// </summary>
        private sealed class EventCallback : IMdaEventCallbackStub
        {
            private readonly ImprivataOsmManager _owner;

            public EventCallback(ImprivataOsmManager owner)
            {
                _owner = owner;
            }

            /// <summary>
            /// Runs on a binder thread, so UserChanged subscribers are called on that thread for
            /// identity events.
            /// </summary>
            public override void OnEvent(int eventId)
            {
                _owner.OnIdentityEvent(eventId);
            }
        }
    }
}
