/*
 * Tests CareTouch view models, the demo login and a few helpers. Real managers are wired to store
 * files named by a fresh GUID in the temp folder and to immediate schedulers, so reactive
 * notifications arrive synchronously on the test thread. The Test* classes at the end are small
 * doubles for the device, log, notification, ringtone and alert interfaces. Most of them do
 * nothing; TestDeviceInfoHelper and TestAlertHandler return or count values that the tests assert
 * on. The demo-mode test is different: it uses CareTouchProvider.Instance and the managers'
 * Instance properties, so it points the database path at a new file first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using CareEvent.EventCommunication.Model;
using ReactiveUI;
using Xunit;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.InfoObjects;

namespace Business.Tests
{
    public class ReactiveViewModelTests
    {
        [Fact]
        public void ReactiveChangeAndToPropertyExValueReachWhenAnyValue()
        {
            // Immediate schedulers on both sides make every notification arrive on this thread at
            // once, so the lists can be checked straight after the assignment.
            var viewModel = new ProgressDialogViewModel(5000, ImmediateScheduler.Instance, ImmediateScheduler.Instance);
            var texts = new List<string>();
            var visibilities = new List<bool>();
            // WhenAnyValue emits the current value when subscribed. That is why each expected list
            // starts with the initial empty text or false.
            viewModel.WhenAnyValue(x => x.CancelButtonText).Subscribe(texts.Add);
            viewModel.WhenAnyValue(x => x.IsCancelButtonVisible).Subscribe(visibilities.Add);

            viewModel.CancelButtonText = "Cancel";

            Assert.Equal(new[] { string.Empty, "Cancel" }, texts);
            // Setting a non-empty cancel text alone changes the visibility from false to true.
            Assert.Equal(new[] { false, true }, visibilities);
            Assert.True(viewModel.IsCancelButtonVisible);
        }

        [Fact]
        public void DisplaySettingsSaveWithAStoredColumnCountThisDeviceLacksStillDismisses()
        {
            var provider = new CareTouchProvider(Path.Combine(Path.GetTempPath(), $"caretouch-display-{Guid.NewGuid():N}.db"));
            // The stored count of 3 is the one that the default, non-large TestDeviceInfoHelper
            // device does not offer.
            var settingsMgr = new SettingsMgr(ImmediateScheduler.Instance, provider) { AssignmentScreenColumnCount = 3 };
            // The nested usings dispose the service first and the provider it is built on last.
            using (provider)
            using (var service = new MobilityConnectionService(new MobilityServerCommunicationMgrFactory(), provider,
                       new ConnectionConfigurationMgr(provider), new AuthenticationMgr(ImmediateScheduler.Instance, provider)))
            {
                var viewModel = new MyAssignmentsDisplaySettingsViewModel(ImmediateScheduler.Instance, settingsMgr, service, new TestDeviceInfoHelper());
                var dismissed = false;
                viewModel.DismissPopup.Subscribe(_ => dismissed = true);

                // The empty onError swallows any error from the command, so the test checks only
                // that the popup is dismissed.
                viewModel.SaveChangesCommand.Execute().Subscribe(_ => { }, _ => { });

                Assert.True(dismissed);
            }
        }

        [Fact]
        public void AUnitRolesAssignAllNamesItsUnit()
        {
            var commands = new RecordingAssignmentsCommands();
            using (var provider = new CareTouchProvider(Path.Combine(Path.GetTempPath(), $"caretouch-units-{Guid.NewGuid():N}.db")))
            {
                // One unit with a single role, so Single() below picks that role's item.
                var unit = new AssignmentUnit { Id = "unit-1", Name = "ICU", UnitRoles = { new AssignmentUnitRole { Id = "role-1", Name = "Nurse" } } };
                var viewModel = new UnitAssignmentItemViewModel(unit, "General", commands, new AuthenticationMgr(ImmediateScheduler.Instance, provider));

                viewModel.RoleItemsCollection.Single().AssignAllCommand.Execute().Subscribe();

                // A role's assign-all has to pass its own unit's id, which the recorder captures.
                Assert.Equal(new[] { "unit-1" }, commands.UnitIds);
            }
        }

        /// <summary>
        /// Records only the unit ids given to SetRoleAsAssigned. Every other command does nothing.
        /// </summary>
        private class RecordingAssignmentsCommands : IBaseStaffAssignmentsViewModelCommands
        {
            public List<string> UnitIds { get; } = new List<string>();

            public void SetRoleAsAssigned(string roleId, string unitId) => UnitIds.Add(unitId);

            public void ToggleUnitExpand(string unitId, bool requestLocations)
            {
            }

            public void ClearUnitAssignments(string unitId, string unitName)
            {
            }

            public void NavitateToUnitInfo(string unit, string institution)
            {
            }

            public void NavitateToBedInfo(SinglePatientViewArguments args)
            {
            }

            public void NavitateToMyStatus()
            {
            }

            public void FavoriteAllBedsInUnit(string unitId)
            {
            }
        }
    }

    public class DemoModeTests
    {
        [Fact]
        public async Task DemoLoginReachesAnAuthenticatedUserAndListsDemoEvents()
        {
            // Points the store at a new temp file before the provider instance is taken.
            CareTouchProvider.DatabasePath = Path.Combine(Path.GetTempPath(), $"caretouch-business-{Guid.NewGuid():N}.db");
            var provider = CareTouchProvider.Instance;
            CareTouchCommunicationService service = null;
            // LogMgr and the service each need the other. The Lazy delays reading service until
            // first use, and by then the next statement has assigned it.
            var logMgr = new LogMgr(provider, new TestLogHelper(), new Lazy<CareTouchCommunicationService>(() => service));
            service = new CareTouchCommunicationService(new CareTouchCommunicationMgrFactory(), ImmediateScheduler.Instance,
                new DbPurgeMgr(), AuthenticationMgr.Instance, logMgr, ConnectionConfigurationMgr.Instance, provider,
                SettingsMgr.Instance, new TestNotificationMgr(), new TestRingtoneMgr(), new TestDeviceInfoHelper());
            using (service)
            {
                // Subscribed before the connection attempt, so the lockdown reply cannot arrive
                // while nothing is listening.
                var lockdown = service.LockdownResponseReceived.FirstAsync().ToTask();
                service.AttemptPrimaryConnection("demo", 1);
                await lockdown.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.True(service.IsDemoMode);

                // Likewise subscribed before the authentication attempt, for the same reason.
                var authentication = service.UserSettingsResponseReceived.FirstAsync().ToTask();
                service.AttemptAuthentication(new UserCredentials { Username = "demo", Password = "cedemo" });
                await authentication.WaitAsync(TimeSpan.FromSeconds(10));

                var authMgr = AuthenticationMgr.Instance;
                Assert.Equal("demo", authMgr.Username);
                Assert.NotEqual(Guid.Empty, authMgr.UserId);
                Assert.Equal(UserStatuses.Available, authMgr.UserStatus);
                Assert.NotEmpty(provider.GetHistoryEvents(EventSortType.TimeDescending));
                // The login's log goes to the server, which confirms it, so it leaves the store.
                Assert.True(SpinWait.SpinUntil(() => provider.GetLogs(DateTime.MinValue).Count == 0, TimeSpan.FromSeconds(10)));
            }
        }
    }

    public class EventInfoComparerTests
    {
        [Fact]
        public void DistinctEventsNeverCompareEqualAndUnreadComesFirst()
        {
            var time = DateTimeOffset.Now;
            var first = new EventInfo(Guid.NewGuid()) { EventTime = time, IsRead = true };
            var second = new EventInfo(Guid.NewGuid()) { EventTime = time, IsRead = true };
            var unread = new EventInfo(Guid.NewGuid()) { EventTime = time.AddMinutes(-5) };
            var comparer = new EventInfoComparer(EventSortType.Unread);

            // Two read events with the same time but different ids must not tie, and swapping the
            // arguments must flip the sign. List.Sort relies on this consistency.
            Assert.NotEqual(0, comparer.Compare(first, second));
            Assert.Equal(-comparer.Compare(first, second), comparer.Compare(second, first));

            var events = new List<EventInfo> { first, unread, second };
            // Under Unread the unread event sorts first, even though it is five minutes older.
            events.Sort(comparer);
            Assert.Same(unread, events[0]);

            // The same comparer is reused after SortOrder changes. Under TimeAscending the unread
            // event is first again, this time because it is the oldest.
            comparer.SortOrder = EventSortType.TimeAscending;
            events.Sort(comparer);
            Assert.Same(unread, events[0]);
        }
    }

    public class ExternalLaunchTests
    {
        [Fact]
        public void UnknownLinkIsRefusedWithAnAlert()
        {
            var alertHandler = new TestAlertHandler();
            using (var launchMgr = new ApplicationExternalLaunchMgr(alertHandler, null))
            {
                // Both are refused: a well-formed link to an unknown screen, and a string that is
                // not a link at all.
                Assert.False(launchMgr.HandleUriRequest("zentevikcareassist://unknownscreen?bed=1"));
                Assert.False(launchMgr.HandleUriRequest("not a link"));
            }

            // The test expects one alert for each refused link, 2 in all.
            Assert.Equal(2, alertHandler.Alerts);
        }
    }

    internal class TestLogHelper : ILogHelper
    {
        public string GetFormattedLog(string message) => message;

        public void LogInternally(string msg, EventLogSeverities severity = EventLogSeverities.Information)
        {
        }

        public void ShowTextLog(string text)
        {
        }
    }

    /// <summary>
    /// Every override is empty, so tests show and filter no notifications.
    /// </summary>
    internal class TestNotificationMgr : BaseLocalNotificationManager
    {
        public override void UpdateDisplayedChatNotifications(List<MissedChatNotification> allMissedNotifications, List<MissedChatNotification> newNotifications)
        {
        }

        public override void UpdateDisplayedEventNotifications(List<MissedEventNotification> missedNotifications, List<MissedEventNotification> newNotifications)
        {
        }

        public override void UpdateDisplayedLabNotifications(List<MissedEventNotification> allMissedNotifications, List<MissedEventNotification> newNotifications)
        {
        }

        public override void DisplayEvent(EventInfo eventInfo)
        {
        }

        public override void FilterSyncedEvents(ref EventInfoList newSyncedEvents)
        {
        }

        public override void FilterSyncedChatMessages(ref ChatMessageList newSyncedMessages)
        {
        }
    }

    /// <summary>
    /// Every member is empty, so tests play no sound.
    /// </summary>
    internal class TestRingtoneMgr : IRingtoneMgr
    {
        public void EnqueueRingtone(EventInfo eventInfo)
        {
        }

        public void StopRingtone(Guid eventId)
        {
        }

        public void PlayDisconnectSound()
        {
        }

        public void PlaySyncedDataSound()
        {
        }

        public void DeleteAllCustomRingtones()
        {
        }
    }

    /// <summary>
    /// Gives fixed answers to device queries. GetPixelsPerInch's 160 feeds the expected pixel width
    /// in the sweep test, and setting IsLargeScreen makes the helper act as a tablet.
    /// </summary>
    internal class TestDeviceInfoHelper : IDeviceInfoHelper
    {
        public string GetDeviceUniqueId() => "business-tests";

        public string GetPhoneNumber() => string.Empty;

        public void TurnOnScreen()
        {
        }

        public string GetDeviceDisplayName() => "business-tests";

        public bool StartVoiceCall(string number) => false;

        public bool IsLargeScreen { get; set; }

        public bool IsLargeScreenDevice() => IsLargeScreen;

        public float GetPixelsPerInch() => 160;
    }

    internal class TestAlertHandler : IAlertHandler
    {
        /// <summary>
        /// Counts calls to either ShowAlert overload. Snackbars and dismissals are ignored.
        /// </summary>
        public int Alerts { get; private set; }

        public void ShowAlert(string title, string message, string buttonText = "", Action buttonHandler = null) => Alerts++;

        public void ShowAlert(AlertHandlerArguments alertDetails) => Alerts++;

        public void ShowSnackbar(string msg, int delayInMilliseconds = -1)
        {
        }

        public void DismissAlert()
        {
        }
    }
}
