/*
 * Keeps the signed-in user's identity, status, permissions, delegation details and excluded
 * features as reactive properties that views can observe. The constructor seeds them from stored
 * credentials and application settings, and each command then changes them in memory at once and
 * queues the matching settings writes on one scheduler. The default scheduler is an
 * EventLoopScheduler, a single dedicated thread, so queued writes run one at a time in the order
 * they were queued. A shared instance is resolved lazily through the component resolver, and any
 * change to ShouldPasswordScreenDisplay is persisted by a subscription set up in the constructor.
 */
using System;
using System.Globalization;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.iX.DependencyInjection;
using Zentevik.Platform;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// Each [Reactive] property raises change notifications when set, and all but
    /// ShouldPasswordScreenDisplay can only be changed by the constructor and the command
    /// implementations below.
    /// </summary>
    public class AuthenticationMgr : ReactiveObject, IComponentResolvable
    {
        [Reactive]
        public virtual Guid UserId { get; private set; }
        [Reactive]
        public string Username { get; private set; }
        [Reactive]
        public string DisplayName { get; private set; }
        [Reactive]
        public virtual UserStatuses UserStatus { get; private set; }
        [Reactive]
        public virtual UserPermissions Permissions { get; private set; }
        [Reactive]
        public virtual ExcludedFeatures DisabledFeatures { get; private set; }
        [Reactive]
        public long InitialSequenceId { get; private set; }
        [Reactive]
        public virtual Guid DelegateId { get; private set; }
        [Reactive]
        public virtual string DelegateName { get; private set; }
        [Reactive]
        public virtual DelegationStatuses DelegateStatus { get; private set; }
        [Reactive]
        public Guid DelegatorId { get; private set; }
        [Reactive]
        public string DelegatorName { get; private set; }
        [Reactive]
        public DelegationStatuses DelegatorStatus { get; private set; }
        /// <summary>
        /// The only publicly settable property; the constructor's subscription writes every new
        /// value to the PasswordScreenDisplay setting.
        /// </summary>
        [Reactive]
        public bool ShouldPasswordScreenDisplay { get; set; }
        public ReactiveCommand<EventAuthenticationResponse, System.Reactive.Unit> ProcessAuthenticationResponseCommand { get; }
        public ReactiveCommand<EventUserSettingsResponse, System.Reactive.Unit> SetUserSettingsCommand { get; }
        public ReactiveCommand<UserCredentials, UserCredentials> SetUserCredentialsCommand { get; }
        public ReactiveCommand<UserStatuses, System.Reactive.Unit> SetUserStatusCommand { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> LogOffCommand { get; }
        /// <summary>
        /// Resolved through ComponentResolver on first access; Lazy&lt;T&gt; built from a factory
        /// runs it at most once, even across threads.
        /// </summary>
        public static AuthenticationMgr Instance => _lazy.Value;

        /// <summary>
        /// Every settings write made by this class is queued here, so a later write to the same
        /// setting lands after an earlier one.
        /// </summary>
        private readonly IScheduler _orderedScheduler;
        private readonly CareTouchProvider _provider;

        static readonly Lazy<AuthenticationMgr> _lazy = new Lazy<AuthenticationMgr>(
            () => ComponentResolver.Resolve<AuthenticationMgr>());

        /// <summary>
        /// Each instance made this way gets its own EventLoopScheduler and therefore its own write
        /// thread.
        /// </summary>
        public AuthenticationMgr()
            : this(new EventLoopScheduler(), CareTouchProvider.Instance)
        {

        }

        public AuthenticationMgr(IScheduler orderedTaskScheduler, CareTouchProvider provider)
        {
            _orderedScheduler = orderedTaskScheduler;
            _provider = provider;

            // Retrieve initial known settings
            UserCredentials userCredentials = GetCredentials();
            // The username comes from the stored credentials, not from the application settings
            // read below.
            Username = userCredentials.Username;

            var settings = _provider.GetAppStringSettings(
                ApplicationSettingType.LogOnUserId,
                ApplicationSettingType.LogInDisplayName,
                ApplicationSettingType.UserStatus,
                ApplicationSettingType.UserPermissions,
                ApplicationSettingType.DelegateId,
                ApplicationSettingType.DelegateDisplayName,
                ApplicationSettingType.DelegateStatus,
                ApplicationSettingType.DelegatorId,
                ApplicationSettingType.DelegatorDisplayName,
                ApplicationSettingType.DelegatorStatus,
                ApplicationSettingType.InitialSequenceId,
                ApplicationSettingType.DisabledFeatures,
                ApplicationSettingType.PasswordScreenDisplay);

            // A missing or unreadable id falls back to Guid.Empty, the same value LogOffImpl
            // stores when no user is signed in.
            UserId = Guid.TryParse(settings[ApplicationSettingType.LogOnUserId], out Guid retrievedUserId) ? retrievedUserId : Guid.Empty;
            DisplayName = settings[ApplicationSettingType.LogInDisplayName];
            UserStatus = settings.TryGetEnum(ApplicationSettingType.UserStatus, UserStatuses.LoggedOff);
            Permissions = settings.TryGetEnum(ApplicationSettingType.UserPermissions, UserPermissions.None);
            // NumberStyles.None accepts digits only, so "1200" yields 1200 while "-5", " 42" or a
            // missing value yields -1.
            InitialSequenceId = long.TryParse(settings[ApplicationSettingType.InitialSequenceId], NumberStyles.None, CultureInfo.InvariantCulture, out long retrievedInitialSequence) ? retrievedInitialSequence : -1;
            DelegateId = Guid.TryParse(settings[ApplicationSettingType.DelegateId], out Guid retrievedDelegateId) ? retrievedDelegateId : Guid.Empty;
            DelegateName = settings[ApplicationSettingType.DelegateDisplayName];
            DelegateStatus = settings.TryGetEnum(ApplicationSettingType.DelegateStatus, DelegationStatuses.Unknown);
            DelegatorId = Guid.TryParse(settings[ApplicationSettingType.DelegatorId], out Guid retrievedDelegatorId) ? retrievedDelegatorId : Guid.Empty;
            DelegatorName = settings[ApplicationSettingType.DelegatorDisplayName];
            DelegatorStatus = settings.TryGetEnum(ApplicationSettingType.DelegatorStatus, DelegationStatuses.Unknown);
            DisabledFeatures = settings.TryGetEnum(ApplicationSettingType.DisabledFeatures, ExcludedFeatures.None);
            ShouldPasswordScreenDisplay = settings.TryGetBool(ApplicationSettingType.PasswordScreenDisplay, true);

            // WhenAnyValue emits the current value on subscription, so the value just loaded is
            // written back once at startup, and every later change, including the one made by
            // LogOffImpl, is written as well.
            this.WhenAnyValue(x => x.ShouldPasswordScreenDisplay)
                .ObserveOn(_orderedScheduler)
                .Subscribe(x => _provider.StoreAppSetting(ApplicationSettingType.PasswordScreenDisplay, x));

            // The commands wrap the Impl methods below; each changes properties on the executing
            // thread and only defers the storage work.
            ProcessAuthenticationResponseCommand = ReactiveCommand.Create<EventAuthenticationResponse>(x => ProcessAuthenticationResponseImpl(x));
            SetUserSettingsCommand = ReactiveCommand.Create<EventUserSettingsResponse>(x => SetUserSettingsImpl(x));
            SetUserCredentialsCommand = ReactiveCommand.Create<UserCredentials, UserCredentials>(x => SetUserCredentialsImpl(x));
            SetUserStatusCommand = ReactiveCommand.Create<UserStatuses, System.Reactive.Unit>(x => SetUserStatusImpl(x));
            LogOffCommand = ReactiveCommand.Create<System.Reactive.Unit>(() => LogOffImpl());
        }
        /// <summary>
        /// Gets the user's credentials from the database
        /// </summary>
        public UserCredentials GetCredentials()
        {
            // Called by the constructor before any settings are read, so the provider must be
            // usable at that point.
            return _provider.GetUserCredentials();
        }

        System.Reactive.Unit ProcessAuthenticationResponseImpl(EventAuthenticationResponse response)
        {
            // Collects only the settings this response changes, so a single batch write stores
            // them together.
            var settings = new System.Collections.Generic.Dictionary<ApplicationSettingType, object>();

            UserId = response.UserId;
            DisplayName = response.UserDisplayName;
            DisabledFeatures = response.ExcludedFeatures;
            InitialSequenceId = response.CurrentNumericId;

            // Only a logged-off user is moved to Available; any other current status is kept and
            // is not rewritten to storage.
            if (UserStatus == UserStatuses.LoggedOff)
            {
                UserStatus = UserStatuses.Available;
                settings[ApplicationSettingType.UserStatus] = UserStatuses.Available;
            }

            settings[ApplicationSettingType.LogOnUserId] = response.UserId;
            settings[ApplicationSettingType.LogInDisplayName] = response.UserDisplayName;
            settings[ApplicationSettingType.DisabledFeatures] = response.ExcludedFeatures;
            settings[ApplicationSettingType.InitialSequenceId] = response.CurrentNumericId;

            // Observable.Start begins the work as soon as it is called, so the write is queued
            // even though the returned observable is not subscribed to.
            Observable.Start(() =>
            {
                _provider.StoreAppSettings(settings);
            }, _orderedScheduler);

            return System.Reactive.Unit.Default;
        }

        System.Reactive.Unit SetUserSettingsImpl(EventUserSettingsResponse settingsResponse)
        {
            UserStatus = settingsResponse.UserStatus;
            Permissions = settingsResponse.UserPermissions;

            // With no delegate in the response, the id and name are cleared to Guid.Empty and an
            // empty string, while DelegateStatus is still taken from the response.
            if (settingsResponse.Delegate == null)
            {
                DelegateId = Guid.Empty;
                DelegateName = string.Empty;
            }
            else
            {
                DelegateId = settingsResponse.Delegate.Id;
                DelegateName = settingsResponse.Delegate.DisplayName;
            }

            DelegateStatus = settingsResponse.DelegateStatus;

            if (settingsResponse.Delegator == null)
            {
                DelegatorId = Guid.Empty;
                DelegatorName = string.Empty;
            }
            else
            {
                DelegatorId = settingsResponse.Delegator.Id;
                DelegatorName = settingsResponse.Delegator.DisplayName;
            }

            DelegatorStatus = settingsResponse.DelegatorStatus;

            // Stores the resolved property values rather than the response objects, so cleared
            // delegate or delegator entries are persisted as empty values.
            var settings = new System.Collections.Generic.Dictionary<ApplicationSettingType, object>
            {
                [ApplicationSettingType.UserStatus] = settingsResponse.UserStatus,
                [ApplicationSettingType.UserPermissions] = settingsResponse.UserPermissions,
                [ApplicationSettingType.DelegateId] = DelegateId,
                [ApplicationSettingType.DelegateDisplayName] = DelegateName,
                [ApplicationSettingType.DelegateStatus] = DelegateStatus,
                [ApplicationSettingType.DelegatorId] = DelegatorId,
                [ApplicationSettingType.DelegatorDisplayName] = DelegatorName,
                [ApplicationSettingType.DelegatorStatus] = DelegatorStatus
            };

            Observable.Start(() =>
            {
                _provider.StoreAppSettings(settings);
            }, _orderedScheduler);

            return System.Reactive.Unit.Default;
        }

        UserCredentials SetUserCredentialsImpl(UserCredentials newCredentials)
        {
            // A different username, as judged by StringHelper.IsEqual, clears the previous user's
            // settings on the calling thread before the new credentials are queued.
            if (!StringHelper.IsEqual(Username, newCredentials.Username))
            {
                _provider.ClearSettingsForNewUser();
            }
            Username = newCredentials.Username;
            // The display name stays blank, both in memory and in storage, until a later
            // authentication response sets it again.
            DisplayName = string.Empty;

            // The two writes are queued separately on the same scheduler, with the credentials
            // ahead of the blank display name.
            Observable.Start(() => _provider.StoreUserCredentialsAsync(newCredentials), _orderedScheduler);
            Observable.Start(() => _provider.StoreAppSetting(ApplicationSettingType.LogInDisplayName, string.Empty), _orderedScheduler);

            // Returning the input makes the credentials the command's output, so its observers
            // receive what was stored.
            return newCredentials;
        }

        System.Reactive.Unit SetUserStatusImpl(UserStatuses userStatus)
        {
            // Changes only the status; the permissions and delegation values are left as they are.
            UserStatus = userStatus;
            Observable.Start(() => _provider.StoreAppSetting(ApplicationSettingType.UserStatus, userStatus), _orderedScheduler);

            return System.Reactive.Unit.Default;
        }

        System.Reactive.Unit LogOffImpl()
        {
            // Log off resets identity, status and permissions, but DisabledFeatures,
            // InitialSequenceId and the delegate and delegator values are left as they were in
            // memory and in storage.
            UserStatus = UserStatuses.LoggedOff;
            UserId = Guid.Empty;
            DisplayName = string.Empty;
            Permissions = UserPermissions.None;

            // Password is required after logoff
            ShouldPasswordScreenDisplay = true;

            // Built after the properties are reset, so it records the cleared values;
            // PasswordScreenDisplay is also written by the constructor's subscription, so it is
            // stored twice.
            var settings = new System.Collections.Generic.Dictionary<ApplicationSettingType, object>
            {
                [ApplicationSettingType.UserStatus] = this.UserStatus,
                [ApplicationSettingType.LogOnUserId] = this.UserId,
                [ApplicationSettingType.LogInDisplayName] = this.DisplayName,
                [ApplicationSettingType.UserPermissions] = this.Permissions,
                [ApplicationSettingType.PasswordScreenDisplay] = this.ShouldPasswordScreenDisplay
            };


            Observable.Start(() =>
            {
                _provider.StoreAppSettings(settings);
            }, _orderedScheduler);

            return System.Reactive.Unit.Default;
        }
    }
}
