/*
 * Each test starts a MonitoringServer on a free loopback port, connects a
 * MobilityConnectionService to it the way the app's screens do, and then works through logins, bed
 * lists, bed streams, alarms, numeric controls and wave strips. Every step follows one pattern:
 * the awaited observable is turned into a task before the action that makes the server answer, and
 * the task is then awaited with a bounded wait. Subscribing first means a fast reply cannot slip
 * past. Each test owns its server and a fresh database file. The only shared state is the device
 * helper registration and the store path that MobilityTestSetup sets.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using MobilityServer;
using ReactiveUI;
using Xunit;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;

namespace Business.Tests
{
    /// <summary>
    /// The app's Mobility client (MobilityConnectionService with its live manager, as the app joins them) against
    /// the Mobility server stand-in on a free loopback port.
    /// </summary>
    public class MobilityServerTests
    {
        /// <summary>
        /// Applies to every awaited reply: a reply that never comes makes WaitAsync throw a
        /// TimeoutException, so the test fails instead of hanging.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        [Fact]
        public async Task LogInRefusesAWrongPasswordAndTakesTheRightOneOrTheNameAlone()
        {
            using (var server = StartServer())
            using (var service = await Connect(server))
            {
                // A wrong password is refused with InvalidCredentials and a fixed text, and the
                // server settings held by the service still say a password is required.
                var refused = await LogIn(service, "casey", "wrong");
                Assert.Equal(MobileResultCodes.InvalidCredentials, refused.ResultCode);
                Assert.Equal("Wrong user name or password", refused.ResultText);
                Assert.True(MobilityServerMessageHelper.IsPasswordRequired(service.CurrentSettings));
                Assert.Equal(MobileResultCodes.Success, (await LogIn(service, "casey", "casey123")).ResultCode);

                // Without a required password the app identifies with the name alone.
                server.Users.PasswordRequired = false;
                // After the server flag is turned off, an empty password succeeds. By the time
                // that result arrives, CurrentSettings already reports no password required and a
                // timeout value of 10.
                Assert.Equal(MobileResultCodes.Success, (await LogIn(service, "dana", string.Empty)).ResultCode);
                Assert.False(MobilityServerMessageHelper.IsPasswordRequired(service.CurrentSettings));
                Assert.Equal(10, MobilityServerMessageHelper.GetTimeoutValue(service.CurrentSettings));
            }
        }

        [Fact]
        public async Task ARequiredPasswordChangeIsAnsweredAndTheNewPasswordLogsIn()
        {
            using (var server = StartServer())
            using (var service = await Connect(server))
            {
                // This account cannot log in normally until its password is changed, so the answer
                // is PasswordChangeRequired rather than Success.
                Assert.Equal(MobileResultCodes.PasswordChangeRequired, (await LogIn(service, "newhire", "welcome1")).ResultCode);

                // As the change-password screen sends it.
                var changed = service.PasswordUpdateResponseReceived.FirstAsync().ToTask();
                // The reply arrives on PasswordUpdateResponseReceived, which was turned into a
                // task one line earlier, so the result of this call itself is not awaited.
                service.SendMessageAsync(new MobileChangePasswordRequest { UserName = "newhire", OldPassword = "welcome1", NewPassword = "welcome22" });
                Assert.Equal(MobilePasswordChangeResultCode.Success, (await changed.WaitAsync(Timeout)).ResultCode);
                // The old password is no longer the one that logs in; the new one returns Success.
                Assert.Equal(MobileResultCodes.Success, (await LogIn(service, "newhire", "welcome22")).ResultCode);
            }
        }

        [Fact]
        public async Task MyBedsListTheAssignedBedsAndAssigningChangesThem()
        {
            using (var server = StartServer())
            using (var service = await Connect(server))
            {
                // The bed list is pushed as part of logging in, so the task must exist before
                // LogIn runs.
                var allBeds = service.BedListReceivedSubject.FirstAsync().ToTask();
                await LogIn(service, "casey", "casey123");
                // The server has exactly one unit with six patients; Single throws if the list has
                // any other number of units.
                var unit = (await allBeds.WaitAsync(Timeout)).UnitToPatients.Single();
                Assert.Equal("ICU", unit.Key.Name);
                Assert.Equal(6, unit.Value.Count);
                Assert.Equal(new[] { "Bed1", "Bed2", "Bed3", "Bed4", "Bed5", "Bed6" }, MyBedLabels(service));

                // As the all-beds screen does: the new assigned set goes out, and the app asks for the beds again.
                var bed3 = unit.Value.Single(x => x.Bed.Label == "Bed3").Bed.Id;
                // The subject can emit more than one list. Filtering on five assigned beds skips
                // any list that still has all six, so the wait ends only once the removal is
                // reflected.
                var unassigned = service.BedListReceivedSubject.Where(x => x.AssignedBeds.Count == 5).FirstAsync().ToTask();
                // The new assigned set is every bed id in the unit except the third bed's id.
                service.SetNewAssignedBeds(new StringList(unit.Value.Select(x => x.Bed.Id).Where(x => x != bed3)));
                await unassigned.WaitAsync(Timeout);
                Assert.Equal(new[] { "Bed1", "Bed2", "Bed4", "Bed5", "Bed6" }, MyBedLabels(service));

                // Sending the full set restores all six beds; the filter waits for a list with six
                // assigned beds.
                var assigned = service.BedListReceivedSubject.Where(x => x.AssignedBeds.Count == 6).FirstAsync().ToTask();
                service.SetNewAssignedBeds(new StringList(unit.Value.Select(x => x.Bed.Id)));
                await assigned.WaitAsync(Timeout);
                Assert.Equal(6, MyBedLabels(service).Length);
            }
        }

        [Fact]
        public async Task OpenedBedsStreamTheirPatientNumericsAndWavesAtOnce()
        {
            using (var server = StartServer())
            using (var service = await Connect(server))
            {
                await LogInToMyBeds(service);
                // Two beds are open at once, each with its own handle; disposing a handle at the
                // end of its using block closes that bed.
                using (var bed1 = OpenBed(service, "Bed1"))
                using (var bed2 = OpenBed(service, "Bed2"))
                {
                    // The first PhysioData item may carry no waves, so each task waits for the
                    // first item that has any waves.
                    var waves1 = bed1.BedSubscriber.PhysioData.Where(x => x.Waves.Count > 0).FirstAsync().ToTask();
                    var waves2 = bed2.BedSubscriber.PhysioData.Where(x => x.Waves.Count > 0).FirstAsync().ToTask();
                    // Subscribe is what starts a bed's stream, which is why it is called only
                    // after both tasks exist.
                    bed1.Subscribe();
                    bed2.Subscribe();

                    // Wave names come from the first WaveAttributes entry of each wave, in the
                    // order the server sends them.
                    Assert.Equal(new[] { "II", "Pleth" }, (await waves1.WaitAsync(Timeout)).Waves.Select(x => x.WaveAttributes[0].Label));
                    await waves2.WaitAsync(Timeout);
                    Assert.Equal("Avery, Nora", bed1.BedSubscriber.LastPatientUpdate.Patient.Info.DisplayName);
                    Assert.Equal("Brook, Elliot", bed2.BedSubscriber.LastPatientUpdate.Patient.Info.DisplayName);
                    // The first bed manages four numerics, the same count its numerics-only stream
                    // shows in the demo test.
                    Assert.Equal(4, bed1.BedSubscriber.NumberOfNumericsManaged);
                }
            }
        }

        [Fact]
        public async Task AnAcknowledgedAlarmComesBackSilenced()
        {
            using (var server = StartServer())
            using (var service = await Connect(server))
            {
                await LogInToMyBeds(service);
                using (var bed = OpenBed(service, "Bed2"))
                {
                    var subscriber = bed.BedSubscriber;
                    // WhenAnyValue first emits the current value, and Where keeps only true, so
                    // the task ends at the first moment the bed has an active alarm.
                    var alarming = subscriber.WhenAnyValue(x => x.HasActiveAlarms).Where(x => x).FirstAsync().ToTask();
                    bed.Subscribe();
                    await alarming.WaitAsync(Timeout);
                    // The label is compared exactly as the server sends it, leading asterisks
                    // included.
                    Assert.Equal("**HR High", subscriber.CurrentAlerts.Single().Label);

                    var acknowledged = subscriber.AcknowledgeResponseReceived.FirstAsync().ToTask();
                    // This task is created before the acknowledgement so that the change back to
                    // false cannot be missed.
                    var silenced = subscriber.WhenAnyValue(x => x.HasActiveAlarms).Where(x => !x).FirstAsync().ToTask();
                    subscriber.AcknowledgeAlarms();
                    Assert.Equal(MobileResultCodes.Success, (await acknowledged.WaitAsync(Timeout)).Result.ResultCode);
                    await silenced.WaitAsync(Timeout);
                    // After the acknowledgement the alert stays listed; it is only marked as
                    // silenced.
                    Assert.True(subscriber.CurrentAlerts.Single().IsSilenced);
                }
            }
        }

        [Fact]
        public async Task NumericControlsAreListedAndInvoked()
        {
            using (var server = StartServer())
            using (var service = await Connect(server))
            {
                await LogInToMyBeds(service);
                using (var bed = OpenBed(service, "Bed1"))
                {
                    var subscriber = bed.BedSubscriber;
                    var data = subscriber.PhysioData.FirstAsync().ToTask();
                    bed.Subscribe();
                    await data.WaitAsync(Timeout);
                    // The physio configuration is filled in by the time the first data arrives.
                    // Its NBP numeric id, as text, is the key for the control requests.
                    var nbp = subscriber.PhysioConfig.Numerics.Single(x => x.NumericAttributes[0].Label == "NBP").Id.ToString();

                    var listed = subscriber.NumericControlsResponseReceived.FirstAsync().ToTask();
                    // The answer comes on NumericControlsResponseReceived and lists a single
                    // control, which starts NBP.
                    subscriber.GetAvailableNumericControls(nbp);
                    var control = (await listed.WaitAsync(Timeout)).Controls.Single();
                    Assert.Equal("Start NBP", control.Label);

                    // A new task is needed because the previous one has already completed; the
                    // invoke answer arrives on the same subject.
                    var invoked = subscriber.NumericControlsResponseReceived.FirstAsync().ToTask();
                    subscriber.InvokeNumericControl(nbp, new System.Collections.Generic.List<MobileNumericAction> { new MobileNumericAction { ControlId = control.ControlId } });
                    // Invoking the start control flips the offered control to stop.
                    Assert.Equal("Stop NBP", (await invoked.WaitAsync(Timeout)).Controls.Single().Label);
                }
            }
        }

        [Fact]
        public async Task AWaveStripOfTheOpenBedIsSaved()
        {
            using (var server = StartServer())
            using (var service = await Connect(server))
            {
                await LogInToMyBeds(service);
                using (var bed = OpenBed(service, "Bed1"))
                {
                    var data = bed.BedSubscriber.PhysioData.FirstAsync().ToTask();
                    bed.Subscribe();
                    // The sequence number of the first data item marks the point in the stream
                    // where the strip is taken.
                    var sequence = (await data.WaitAsync(Timeout)).Sequence;

                    var saved = service.SaveWavestripResponseReceived.FirstAsync().ToTask();
                    var arguments = new SaveWavestripArguments { PatientId = bed.BedSubscriber.PatientId, Sequence = sequence };
                    // The description and the request id are both sent. The id comes back in the
                    // response, and the description ends up in the text the server saves.
                    service.SendSaveWavestripRequest(arguments, "Strip A", "strip-1");
                    var response = await saved.WaitAsync(Timeout);
                    Assert.Equal("strip-1", response.RequestId);
                    Assert.Equal(MobileResultCodes.Success, response.Result.ResultCode);
                    // The server records one saved strip. Its text holds the description, the
                    // bed's patient and bed label, and the sequence, formatted as shown.
                    Assert.Contains($"\"Strip A\" of Avery, Nora (Bed1) at sequence {sequence}", server.SavedWavestrips.Single());
                }
            }
        }

        private static MonitoringServer StartServer()
        {
            // Recordings and users are read from the DemoXMLFiles folder and the users.json file
            // that sit next to the test binaries.
            var server = new MonitoringServer(new Recordings(Path.Combine(AppContext.BaseDirectory, "DemoXMLFiles")),
                UserDirectory.Load(Path.Combine(AppContext.BaseDirectory, "users.json")));
            // Port 0 lets the operating system choose a free port; Connect reads the chosen port
            // back through server.Port.
            server.Start("127.0.0.1", 0);
            return server;
        }

        /// <summary> As the configuration screen does: the host is tried, and becomes the Mobility connection. </summary>
        private static async Task<MobilityConnectionService> Connect(MonitoringServer server)
        {
            MobilityTestSetup.RegisterDeviceInfo();
            // A new database file per connection means no test sees settings stored by another.
            var provider = new CareTouchProvider(Path.Combine(Path.GetTempPath(), $"caretouch-mobility-{Guid.NewGuid():N}.db"));
            var service = new MobilityConnectionService(new MobilityServerCommunicationMgrFactory(), provider,
                new ConnectionConfigurationMgr(provider), new AuthenticationMgr(ImmediateScheduler.Instance, provider));
            // The lockdown answer is what proves the connection works, so it is subscribed before
            // the connection starts.
            var lockdown = service.LockdownResponseReceived.FirstAsync().ToTask();
            // The host is set as the primary connection before Start, which then connects to it.
            service.AttemptPrimaryConnection("127.0.0.1", server.Port);
            service.Start();
            Assert.Equal(MobileResultCodes.Success, (await lockdown.WaitAsync(Timeout)).Result.ResultCode);
            return service;
        }

        /// <summary> As the login screen does. </summary>
        private static async Task<MobileResult> LogIn(MobilityConnectionService service, string username, string password)
        {
            // WhenAnyValue emits the current AuthenticationResult immediately. Skip(1) drops it so
            // the task ends with this login's result; otherwise a second login in the same test
            // would return the previous login's result.
            var result = service.WhenAnyValue(x => x.AuthenticationResult).Skip(1).FirstAsync().ToTask();
            service.SetUserInfo(username, password, true);
            return await result.WaitAsync(Timeout);
        }

        private static async Task LogInToMyBeds(MobilityConnectionService service)
        {
            // The bed list arrives as part of logging in, so it is subscribed before the login.
            var beds = service.BedListReceivedSubject.FirstAsync().ToTask();
            Assert.Equal(MobileResultCodes.Success, (await LogIn(service, "casey", "casey123")).ResultCode);
            await beds.WaitAsync(Timeout);
        }

        private static string[] MyBedLabels(MobilityConnectionService service) =>
            service.GetAvailableBedSectors().Cast<BedSectorItemViewModel>().Select(x => x.SubscriptionInfo.BedLabel).ToArray();

        /// <summary> As a bed screen does, for all the bed's data. </summary>
        private static ISingleBedSubscriberHandle OpenBed(MobilityConnectionService service, string label)
        {
            // Single throws unless exactly one listed bed has the label.
            var info = service.GetAvailableBedSectors().Cast<BedSectorItemViewModel>().Single(x => x.SubscriptionInfo.BedLabel == label).SubscriptionInfo;
            // The data format is set on the subscription info before the subscriber is requested,
            // so the bed's stream carries waves, alerts and numerics.
            info.DataFormat = MobileDataFormats.All;
            return service.GetBedSubscriber(info);
        }
    }
}
