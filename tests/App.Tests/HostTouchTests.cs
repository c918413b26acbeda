using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CareEventServer;
using SkiaSharp;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The user's long presses, spinner choices, popups and checkboxes on the host, and the views the app
    /// draws, from the app's start.
    /// </summary>
    public class HostTouchTests
    {
        private static EventServer StartServer()
        {
            var server = new EventServer(ServerData.Load(Path.Combine(AppContext.BaseDirectory, "data.json")), Program.DefaultKey);
            server.Start("127.0.0.1", 0);
            return server;
        }

        private static string Commands(params string[] lines) => string.Join("\n", lines) + "\n";

        private static string Login(string host, int port, string user, string password) => Commands(
            "wait screen: UserLoginActivity",
            "menu loginMenu_config",
            "tap OK",
            "wait screen: ConfigurationActivity",
            "type hostname_edit_text " + host,
            "type port_edit_text " + port,
            "tap connect_button",
            "wait screen: UserLoginActivity",
            "type usernameEditText " + user,
            "type passwordEditText " + password,
            "tap loginButton");

        [Fact]
        public void LongPressOnAnEventSelectsItAndTheActionBarDeletesIt()
        {
            using (var server = StartServer())
            {
                server.RaiseEvent("ICU-1, High, Tachy 162>140");
                var output = AppStartTests.RunHost(Login("127.0.0.1", server.Port, "casey", "casey123") + Commands(
                    "wait ST Multi V3, V4",
                    "longitem events_recycler_view 0",
                    "show",
                    "menu Delete",
                    "show",
                    "quit"));

                Assert.Contains("cbxSelect CheckBox [x]", output);
                var afterDelete = output.Substring(output.IndexOf("> menu Delete"));
                Assert.DoesNotContain("Tachy 162>140", afterDelete);
                Assert.Contains("ST Multi V3, V4", afterDelete);
            }
        }

        [Fact]
        public async Task AProviderNotesLocationFromItsSpinnerFillsThePatientAndTheNoteIsSent()
        {
            using (var server = StartServer())
            {
                // The recipient is logged in on a second device, so that the note is delivered.
                var recipient = Task.Run(() => AppStartTests.RunHost(Login("127.0.0.1", server.Port, "casey", "casey123") + Commands(
                    "wait screen: CareTouchMainActivity",
                    "menu Messages",
                    "wait Chats",
                    "tap @5",
                    "wait New provider note",
                    "quit")));
                var output = AppStartTests.RunHost(Login("127.0.0.1", server.Port, "evan", "evan123") + Commands(
                    "wait screen: CareTouchMainActivity",
                    "menu Messages",
                    "wait Adams, Casey",
                    "tap Adams, Casey",
                    "tap ProviderNoteButton",
                    "wait SpinnerLocationProviderNote",
                    "item SpinnerLocationProviderNote 2",
                    "show",
                    "type EditTextNotesProviderNote Seen, stable",
                    "tap ButtonSubmitProviderNote",
                    "wait compose_message_edit_text",
                    "quit"));

                Assert.Contains("EditTextPatientNameProviderNote EditText \"Collins, Christopher\"", output);
                Assert.Contains("seen \"compose_message_edit_text\"", output);
                Assert.Contains("seen \"New provider note\"", await recipient);
            }
        }

        [Fact]
        public void CloseClosesTheEventPopupAndOneDismissedWhileHiddenStaysClosed()
        {
            using (var server = StartServer())
            {
                server.RaiseEvent("ICU-1, High, Tachy 162>140");
                var output = AppStartTests.RunHost(Login("127.0.0.1", server.Port, "casey", "casey123") + Commands(
                    "wait Tachy 162>140",
                    "item events_recycler_view 0",
                    "wait buttonClose",
                    "tap buttonClose",
                    "show",
                    "item events_recycler_view 0",
                    "tap bedLabel",
                    "menu Messages",
                    "wait screen: CareTouchMainActivity \"Messages\"",
                    "show",
                    "quit"));

                int closed = output.IndexOf("> tap buttonClose");
                Assert.True(closed > 0, output);
                Assert.DoesNotContain("dialog:", output.Substring(closed, output.IndexOf("> item", closed) - closed));
                Assert.DoesNotContain("dialog:", output.Substring(output.IndexOf("> menu Messages")));
            }
        }

        [Fact]
        public void AnOpenBedsNumericAndWaveViewsDrawIntoPngFiles()
        {
            var folder = Path.Combine(Path.GetTempPath(), "caretouch-png-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var output = AppStartTests.RunHost(Login("mcgdemo", 5280, "demo", string.Empty) + Commands(
                    "wait screen: MobileCaregiverMainActivity",
                    "tap locationAssignmentsLayout",
                    "wait singleWaveView",
                    "sleep 2",
                    "png single_numeric_view " + Path.Combine(folder, "numeric.png"),
                    "png singleWaveView " + Path.Combine(folder, "wave.png"),
                    "quit"));

                foreach (var name in new[] { "numeric.png", "wave.png" })
                {
                    using (var bitmap = SKBitmap.Decode(Path.Combine(folder, name)))
                    {
                        Assert.True(bitmap != null, output);
                        Assert.Contains(bitmap.Pixels, pixel => pixel.Alpha > 0);
                    }
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void TappingACheckboxTicksItAndTakesTheTap()
        {
            var output = AppStartTests.RunHost(Commands(
                "wait screen: UserLoginActivity",
                "menu loginMenu_eula",
                "wait chkBoxAgree",
                "tap chkBoxAgree",
                "show",
                "quit"));

            Assert.Contains("chkBoxAgree CheckBox [x]", output);
            Assert.DoesNotContain("nothing took the tap", output);
        }
    }
}
