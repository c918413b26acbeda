using System;
using System.IO;
using System.Threading.Tasks;
using CareEventServer;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// CareEvent jobs run on the host against the event server stand-in: the drawer's screens, the
    /// phone number setting, provider notes and a password change required at login.
    /// </summary>
    public class CareEventJobsTests
    {
        private static EventServer StartServer()
        {
            var server = new EventServer(ServerData.Load(Path.Combine(AppContext.BaseDirectory, "data.json")), Program.DefaultKey);
            server.Start("127.0.0.1", 0);
            return server;
        }

        private static string Login(EventServer server, string username, string password, params string[] then)
        {
            return string.Join("\n", new[]
            {
                "wait screen: UserLoginActivity",
                "menu loginMenu_config",
                "tap OK",
                "wait screen: ConfigurationActivity",
                "type hostname_edit_text 127.0.0.1",
                "type port_edit_text " + server.Port,
                "tap connect_button",
                "wait screen: UserLoginActivity",
                "type usernameEditText " + username,
                "type passwordEditText " + password,
                "tap loginButton"
            }) + "\n" + string.Join("\n", then) + "\nquit\n";
        }

        /// <summary>What the first `show` after the marker printed.</summary>
        private static string ShownAfter(string output, string marker)
        {
            var start = output.IndexOf(marker, StringComparison.Ordinal);
            Assert.True(start >= 0, "not in the output: " + marker);
            start = output.IndexOf("> show\n", start, StringComparison.Ordinal) + 7;
            var end = output.IndexOf("\n> ", start, StringComparison.Ordinal);
            return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
        }

        [Fact]
        public void TheDrawerOpensEventHistoryLabResultsAndCensus()
        {
            using (var server = StartServer())
            {
                server.RaiseEvent("ICU-2, Low, Potassium 5.9, 1, Lab");
                var output = AppStartTests.RunHost(Login(server, "casey", "casey123",
                    "wait screen: CareTouchMainActivity", "wait ST Multi", "tap buttonAccept",
                    "menu 10", "wait Event history", "show",
                    "menu 4", "wait Potassium 5.9", "show",
                    "menu 11", "wait Tele 3S", "item bedsExpandableList 0", "show"));

                var history = ShownAfter(output, "seen \"Event history\"");
                Assert.StartsWith("screen: CareTouchMainActivity \"Event history\"", history);
                Assert.Contains("txtListRowMainText TextView \"** ST Multi V3, V4\"", history);
                var labs = ShownAfter(output, "seen \"Potassium 5.9\"");
                Assert.StartsWith("screen: CareTouchMainActivity \"Lab results\"", labs);
                Assert.Contains("txtListRowMainText TextView \"Potassium 5.9\"", labs);
                var census = ShownAfter(output, "seen \"Tele 3S\"");
                Assert.StartsWith("screen: CareTouchMainActivity \"Census\"", census);
                Assert.Contains("child_bedLabel TextView \"ICU-4:\"", census);
            }
        }

        [Fact]
        public void APhoneNumberSavedInSettingsIsTheConfirmedOneAndStays()
        {
            using (var server = StartServer())
            {
                var output = AppStartTests.RunHost(Login(server, "casey", "casey123",
                    "wait screen: CareTouchMainActivity", "menu 7", "wait screen: SettingsActivity",
                    "tap Phone number", "show", "type @11 5551234", "tap OK",
                    "back", "wait screen: CareTouchMainActivity", "menu 7", "wait screen: SettingsActivity",
                    "tap Phone number", "wait 5551234", "show"));

                Assert.Contains("seen \"5551234\"", output);
                Assert.Contains("EditText \"5551234\"", ShownAfter(output, "seen \"5551234\""));
            }
        }

        [Fact]
        public async Task AProviderNoteShowsOnBothSidesOfTheConversation()
        {
            using (var server = StartServer())
            {
                var recipient = Task.Run(() => AppStartTests.RunHost(Login(server, "casey", "casey123",
                    "wait screen: CareTouchMainActivity", "menu 2", "show", "tap @5", "wait New provider note",
                    "item conversations_list_view 0", "wait noteTextView", "show")));
                var sender = AppStartTests.RunHost(Login(server, "evan", "evan123",
                    "wait screen: CareTouchMainActivity", "menu 2", "wait Adams, Casey", "tap Adams, Casey", "tap ProviderNoteButton",
                    "type EditTextPatientNameProviderNote Collins, Christopher", "type EditTextNotesProviderNote Start metoprolol",
                    "tap ButtonSubmitProviderNote", "wait noteTextView", "show"));

                foreach (var output in new[] { sender, await recipient })
                {
                    var conversation = ShownAfter(output, "seen \"noteTextView\"");
                    Assert.Contains("nameTextView TextView \"Collins, Christopher\"", conversation);
                    Assert.Contains("noteTextView TextView \"Start metoprolol\"", conversation);
                }
            }
        }

        [Fact]
        public void AUserFlaggedOnTheServerChangesThePasswordAtLoginAndLogsInWithTheNewOne()
        {
            using (var server = StartServer())
            {
                var output = AppStartTests.RunHost(Login(server, "ivy", "ivy123",
                    "wait Change password",
                    "type original_password_value_input_view ivy123",
                    "type new_password_value_input_view ivy456",
                    "type confirm_password_value_input_view ivy456",
                    "tap change_password_button",
                    "wait Log in",
                    "type usernameEditText ivy",
                    "type passwordEditText ivy456",
                    "tap loginButton",
                    "wait screen: CareTouchMainActivity"));

                Assert.Contains("seen \"Change password\"", output);
                Assert.Contains("-- message: Password changed", output);
                Assert.Contains("seen \"screen: CareTouchMainActivity\"", output);
            }
        }
    }
}
