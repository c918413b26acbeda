/*
 * Runs the app on the host against a MonitoringServer started on loopback from demo XML recordings
 * and a users file. Each test hands a login and a list of UI commands to AppStartTests.RunHost and
 * then searches the transcript it returns. Two tests also start an EventServer whose patient
 * monitoring port setting holds the monitoring server's port, so the app logs in through the event
 * server and gets bed data from the monitoring server. Nested using blocks dispose the event
 * server before the monitoring server it points at.
 */
using System;
using System.IO;
using System.Linq;
using CareEvent.EventCommunication.Model;
using CareEventServer;
using MobilityServer;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The app on the host against the Mobility server stand-in: alone, reached through the configuration screen's
    /// CareEvent probe, and alongside the CareEvent stand-in, whose settings point at it.
    /// </summary>
    public class MobilityServerAppTests
    {
        private static MonitoringServer StartMobilityServer()
        {
            // Both data files are read from the test output directory, so they have to be copied
            // there with the build.
            var server = new MonitoringServer(new Recordings(Path.Combine(AppContext.BaseDirectory, "DemoXMLFiles")),
                UserDirectory.Load(Path.Combine(AppContext.BaseDirectory, "users.json")));
            // Port 0 leaves the choice of a free port to the system, so callers read server.Port
            // after Start and pass that port to the app or to the event server settings.
            server.Start("127.0.0.1", 0);
            return server;
        }

        /// <summary>The event server stand-in, its patient monitoring pointed at this Mobility server.</summary>
        private static EventServer StartEventServerAlongside(MonitoringServer mobility) =>
            AppStartTests.StartEventServer(data => data.Server.Settings[EventManagementSettings.PatientMonitoringPort] = mobility.Port.ToString());

        [Fact]
        public void AloneTheServerIsFoundOnTheConfigurationScreenAndABedIsControlledFrozenAndSaved()
        {
            using (var server = StartMobilityServer())
            {
                // Each wait that succeeds leaves a seen line with its text in the output, which
                // the assertions below look for. The final sleep gives the save time to reach the
                // server before SavedWavestrips is read.
                var output = AppStartTests.RunHost(AppStartTests.Login("127.0.0.1", server.Port, "casey", "casey123",
                    "wait screen: MobileCaregiverMainActivity",
                    "wait Bed1 Avery, Nora",
                    "tap Bed1 Avery, Nora",
                    "wait singleWaveView",
                    "item list_view 3",
                    "wait Start NBP",
                    "tap Start NBP",
                    "wait Stop NBP",
                    // Freezing takes at least two seconds of waves: the double tap is tried until one holds.
                    "tap rv_waves", "tap rv_waves", "tap rv_waves", "tap rv_waves", "tap rv_waves", "tap rv_waves",
                    "wait frozenWaveView",
                    "menu action_save",
                    "wait saveWavestripButton",
                    "show",
                    "tap saveWavestripButton",
                    "sleep 2"));

                Assert.Contains("seen \"screen: MobileCaregiverMainActivity\"", output);
                Assert.Contains("seen \"Bed1 Avery, Nora\"", output);
                Assert.Contains("seen \"Stop NBP\"", output);
                Assert.Contains("seen \"frozenWaveView\"", output);
                Assert.Contains("saveWavestripPopupTitle TextView \"Save wave strip\"", output);
                // Exactly one strip must have been saved. Its record has to start with the
                // logged-in user's name and a title beginning with "Wave strip"; the rest of the
                // title is not checked.
                Assert.Contains("casey: wave strip \"Wave strip ", Assert.Single(server.SavedWavestrips));
            }
        }

        [Fact]
        public void SearchingAllBedsNarrowsTheListAndClearingItRestoresIt()
        {
            using (var server = StartMobilityServer())
            {
                var output = AppStartTests.RunHost(AppStartTests.Login("127.0.0.1", server.Port, "casey", "casey123",
                    "wait Bed1 Avery, Nora",
                    "menu findMoreBeds",
                    "wait All beds",
                    "type action_search Bed2",
                    "show",
                    "tap search_close_btn",
                    "show"));

                // ShownAfter gives the screen dumped after the given command line. The first check
                // therefore sees only the filtered list, and the second sees only the list after
                // the search is closed.
                var found = AppStartTests.ShownAfter(output, "> type action_search Bed2");
                Assert.Contains("\"Bed2:\"", found);
                Assert.DoesNotContain("\"Bed1:\"", found);
                Assert.Contains("\"Bed1:\"", AppStartTests.ShownAfter(output, "> tap search_close_btn"));
            }
        }

        [Fact]
        public void AloneAPatientLinkOpensTheLiveScreenAndAfterTheLogOffWaitsForTheLogin()
        {
            using (var server = StartMobilityServer())
            {
                // The same link is opened twice. While the user is logged in it goes straight to
                // the bed's live screen. After the log off the login screen comes first, and the
                // bed opens only once the login completes.
                var output = AppStartTests.RunHost(AppStartTests.Login("127.0.0.1", server.Port, "casey", "casey123",
                    "wait Bed2 Brook, Elliot",
                    "open zentevikcareassist://patientwindow?institution=My+Institution&unit=ICU&bed=Bed1",
                    "wait singleWaveView",
                    "show",
                    "menu logOffMenu",
                    "wait screen: UserLoginActivity",
                    "open zentevikcareassist://patientwindow?institution=My+Institution&unit=ICU&bed=Bed1",
                    "show",
                    "type usernameEditText casey",
                    "wait passwordEditText",
                    "type passwordEditText casey123",
                    "tap loginButton",
                    "wait singleWaveView",
                    "show"));

                var linked = AppStartTests.ShownAfter(output, "> wait singleWaveView");
                Assert.StartsWith("screen: MobileCaregiverMainActivity", linked);
                Assert.Contains("patientNameTextView TextView \"Bed1 Avery, Nora\"", linked);
                // After the log off the login screen must be showing. After the second login the
                // pending link opens Bed1 without being opened again.
                Assert.StartsWith("screen: UserLoginActivity", AppStartTests.ShownAfter(output, "> menu logOffMenu"));
                Assert.Contains("patientNameTextView TextView \"Bed1 Avery, Nora\"", AppStartTests.ShownAfter(output, "> tap loginButton"));
            }
        }

        [Fact]
        public void AlongsideCareEventABedsLiveDataComesFromTheServer()
        {
            using (var mobility = StartMobilityServer())
            {
                // The event server has to start after the monitoring server because its settings
                // need the monitoring server's port.
                using (var careEvent = StartEventServerAlongside(mobility))
                {
                    // The app is given only the event server's port; it reaches the monitoring
                    // server through the port written into the event server's settings.
                    var output = AppStartTests.RunHost(AppStartTests.LoginAsCaseyAndCloseThePopup(careEvent.Port,
                        "menu My assignments",
                        // The monitored patient's name comes with the bed's live data.
                        "wait ICU-1 Avery, Nora",
                        "tap ICU-1 Avery, Nora",
                        "wait singlePatientTabs",
                        "show",
                        "tap @8",
                        "wait singleWaveView"));

                    Assert.Contains("seen \"ICU-1 Avery, Nora\"", output);
                    Assert.Contains("seen \"singleWaveView\"", output);
                }
            }
        }

        [Fact]
        public void AlongsideCareEventAPatientLinkAfterTheLogOffWaitsForTheLogin()
        {
            using (var mobility = StartMobilityServer())
            {
                using (var careEvent = StartEventServerAlongside(mobility))
                {
                    // The Mobility login outlives the CareEvent log off; the link still waits for the CareEvent login.
                    var output = AppStartTests.RunHost(AppStartTests.LoginAsCaseyAndCloseThePopup(careEvent.Port,
                        new[] { "menu My assignments", "wait ICU-1 Avery, Nora" }.Concat(AppStartTests.LinkAfterTheLogOffThenTheLogin).ToArray()));

                    // "> open " matches the first link command in the shared sequence, and the
                    // screen dumped after it must be the login screen because the user has already
                    // logged off.
                    Assert.StartsWith("screen: UserLoginActivity", AppStartTests.ShownAfter(output, "> open "));
                    Assert.Contains("seen \"ICU-2 Brook, Elliot\"", output);
                }
            }
        }
    }
}
