/*
 * Drives jobs that start outside the app through host commands: notifications, zentevikcareassist
 * links, intents handed to the dialer and browser, broadcasts, Wi-Fi changes, NFC tags and
 * restrictions. Each test runs one script, against its own event server or the demo hosts, then
 * looks for the host's report lines in the printed output. Several assertions cut the output at a
 * command's echo so that only text printed after that command counts.
 */
using System;
using System.Linq;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The jobs that start from the phone's OS, driven through the host as a user would: notifications,
    /// links into the app, the dialer and browser it hands to, broadcasts, NFC tags and app restrictions.
    /// </summary>
    public class HostOsJobsTests
    {
        /// <summary>
        /// The wait makes sure the lab notification exists before notifications lists them; the
        /// listing line starts with the id, so 5 in the assertion is the same summary that
        /// notification 5 taps.
        /// </summary>
        [Fact]
        public void TappedLabNotificationOpensTheLabResults()
        {
            using (var server = AppStartTests.StartEventServer())
            {
                // data.json hands casey a lab result; its group's summary (id 5) is tapped.
                var output = AppStartTests.RunHost(AppStartTests.Login("127.0.0.1", server.Port, "casey", "casey123",
                    "wait screen: CareTouchMainActivity", "wait Avery, Nora: Chemistry", "notifications", "notification 5", "wait Lab results"));

                Assert.Contains("5 ICU-1: Avery, Nora: Chemistry", output);
                Assert.Contains("seen \"Lab results\"", output);
            }
        }

        [Fact]
        public void LinksOpenTheEventAndThePatientAlsoAfterALogin()
        {
            // Events from data.json are cleared so the raised event is the only one; the second
            // space-separated word of RaiseEvent's result is taken as the id the alarmsnippet link
            // carries.
            using (var server = AppStartTests.StartEventServer(data => data.Events.Clear()))
            {
                var eventId = server.RaiseEvent("ICU-1, High, Tachy 162>140").Split(' ')[1];
                var output = AppStartTests.RunHost(AppStartTests.LoginAsCaseyAndCloseThePopup(server.Port, new[]
                {
                    "open zentevikcareassist://alarmsnippet?eventid=" + eventId,
                    "wait buttonClose",
                    "tap buttonClose",
                    "open zentevikcareassist://patientwindow?institution=General+Hospital&unit=ICU&bed=ICU-1",
                    "wait ICU-1 Avery, Nora"
                }.Concat(AppStartTests.LinkAfterTheLogOffThenTheLogin).ToArray()));

                // The search starts at the alarmsnippet command because the login script already
                // saw buttonClose when closing the first popup; only a popup opened by the link
                // counts here.
                Assert.Contains("seen \"buttonClose\"", output.Substring(output.IndexOf("> open zentevikcareassist://alarmsnippet")));
                Assert.Contains("seen \"ICU-1 Avery, Nora\"", output);
                Assert.Contains("seen \"ICU-2 Brook, Elliot\"", output);
            }
        }

        [Fact]
        public void CallBackAndNeolookVideoReachTheDialerAndBrowser()
        {
            // The video tab needs a server of version 7.2.
            using (var server = AppStartTests.StartEventServer(data => data.Server.Version = 7.2))
            {
                // No wait can follow the launch, so the fixed sleep is what gives the browser
                // intent time to be printed before quit.
                var output = AppStartTests.RunHost(AppStartTests.Login("127.0.0.1", server.Port, "casey", "casey123",
                    "wait screen: CareTouchMainActivity",
                    "wait buttonCallback",
                    "tap buttonCallback",
                    "open zentevikcareassist://patientwindow?institution=General+Hospital&unit=ICU&bed=ICU-1",
                    "wait ICU-1 Avery, Nora",
                    // The video tab, the fourth, comes with the answer to the bed's location settings.
                    "wait @12 - FrameLayout tab",
                    "tap @12",
                    "wait Open camera",
                    "tap neolook_launch_button",
                    // The browser opens with the server's answer; nothing on the app's screen changes.
                    "sleep 3"));

                // The host prints each intent handed to another app with its action and URI; the
                // neolook URL names ICU-1 on the loopback server address.
                Assert.Contains("-- dialer: android.intent.action.CALL tel:10002", output);
                Assert.Contains("-- browser: android.intent.action.VIEW http://127.0.0.1/neolook/ICU-1", output);
            }
        }

        [Fact]
        public void EulaPrivacyLinkReachesTheBrowser()
        {
            // No server is needed: the privacy link on the EULA screen is reached straight from
            // the login screen's menu.
            var output = AppStartTests.RunHost(AppStartTests.Commands(
                "wait screen: UserLoginActivity", "menu loginMenu_eula", "wait screen: EulaActivity", "tap txtPrivacyPolicyLink"));

            Assert.Contains("-- browser: android.intent.action.VIEW http://www.vendor.example/privacypolicy", output);
        }

        [Fact]
        public void BootRestartAndWifiBroadcastsReachTheReceivers()
        {
            // Runs against the demo host; wifi off and on, the boot broadcast and the swipe are
            // host commands that play the OS's part, and the service's notification must show
            // again after the swipe.
            var output = AppStartTests.RunHost(AppStartTests.Login("demo", 5280, "demo", "cedemo",
                // The service's notification shows once it has started and listens to Wi-Fi changes.
                "wait Running in demo mode",
                "wifi off",
                "wifi on",
                "broadcast android.intent.action.BOOT_COMPLETED",
                "swipe",
                "wait Running in demo mode"));

            Assert.Contains("Wi-Fi scan failed to start while disconnected", output);
            var boot = output.Substring(output.IndexOf("> broadcast"));
            // Skipping the echoed broadcast command line, the very next output line must be the
            // service start, so the boot receiver starts the service before anything else is
            // printed.
            Assert.StartsWith("-- start service: AndroidForegroundService", boot.Substring(boot.IndexOf('\n') + 1));
            Assert.Contains("seen \"Running in demo mode\"", output.Substring(output.IndexOf("> swipe")));
        }

        [Fact]
        public void NfcTagWrittenOnTheConfigurationScreenConfiguresTheLoggedOffApp()
        {
            // A tag is written while the configuration points at demo, the host is then changed to
            // mcgdemo, and reading the tag while logged off must bring demo back in the
            // configuration dump; read again after login, the tag is refused.
            var output = AppStartTests.RunHost(AppStartTests.Commands(
                "wait screen: UserLoginActivity",
                "menu loginMenu_config",
                "tap OK",
                "type hostname_edit_text demo",
                "tap connect_button",
                "wait screen: UserLoginActivity",
                "menu nfcSettings",
                "nfc new",
                "menu ConfigureDeployButton",
                "back",
                "menu loginMenu_config",
                "tap OK",
                "type hostname_edit_text mcgdemo",
                "tap connect_button",
                "wait screen: UserLoginActivity",
                "nfc",
                "menu loginMenu_config",
                "tap OK",
                "wait screen: ConfigurationActivity",
                "show",
                "tap connect_button",
                "wait screen: UserLoginActivity",
                "type usernameEditText demo",
                "type passwordEditText cedemo",
                "tap loginButton",
                "wait screen: CareTouchMainActivity",
                "nfc"));

            Assert.Contains("-- message: Configuration saved to the tag", output);
            Assert.Contains("-- message: Configuration loaded", output);
            Assert.Contains("hostname_edit_text EditText \"demo\"", output);
            Assert.Contains("-- message: Log off before loading a configuration.", output);
        }

        [Fact]
        public void RestrictionsFillTheConfigurationAndSettingsScreens()
        {
            // Restrictions are set on the login screen; the configuration screen is opened and
            // left once before the checked visit, and the asserts look for the managed values,
            // disabled, anywhere in the output.
            var output = AppStartTests.RunHost(AppStartTests.Commands(
                "wait screen: UserLoginActivity",
                "restrict ServerHostname 127.0.0.1",
                "restrict ServerPort 5290",
                "restrict PatientMonitoringHostname 127.0.0.1",
                "restrict PatientMonitoringPort 9101",
                "menu loginMenu_config",
                "tap OK",
                "back",
                "menu loginMenu_config",
                "tap OK",
                "wait screen: ConfigurationActivity",
                "show",
                "back",
                "menu loginMenu_settings",
                "wait screen: SettingsActivity",
                "show"));

            Assert.Contains("hostname_edit_text EditText \"127.0.0.1\" hint \"Host name\" (disabled)", output);
            Assert.Contains("port_edit_text EditText \"5290\" hint \"Port\" (disabled)", output);
            Assert.Contains("mdm_warning_text TextView \"These settings are managed by your organization.\"", output);
            // The newline sits inside the expected text because the entry's title and managed note
            // are printed as one quoted text over two lines.
            Assert.Contains("Patient monitoring\nThese settings are managed by your organization.\" (disabled)", output);
            Assert.Contains("TextView \"9101\"", output);
        }
    }
}
