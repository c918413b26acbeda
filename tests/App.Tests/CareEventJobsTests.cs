/*
 * Runs the app on the host against its own event server per test, started from data.json and
 * disposed by using, and checks the host's printed output once the script has ended. Scripts log
 * in through AppStartTests and put a wait before each show, so ShownAfter can pick out one
 * screen's dump by what its wait saw. The provider-note test runs two hosts on one server at once.
 */
using System;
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
        /// <summary>
        /// Each drawer screen is opened by menu index and followed by a wait for text only it
        /// shows, then a show, so every dump has its own seen marker; the census's first row is
        /// tapped before its dump.
        /// </summary>
        [Fact]
        public void TheDrawerOpensEventHistoryLabResultsAndCensus()
        {
            using (var server = AppStartTests.StartEventServer())
            {
                server.RaiseEvent("ICU-2, Low, Potassium 5.9, 1, Lab");
                var output = AppStartTests.RunHost(AppStartTests.LoginAsCaseyAndCloseThePopup(server.Port,
                    "menu 10", "wait Event history", "show",
                    "menu 4", "wait Potassium 5.9", "show",
                    "menu 11", "wait Tele 3S", "item bedsExpandableList 0", "show"));

                // ShownAfter takes the first show after this marker, up to the next prompt, so
                // this is the Event history screen's dump even though more shows follow.
                var history = AppStartTests.ShownAfter(output, "seen \"Event history\"");
                Assert.StartsWith("screen: CareTouchMainActivity \"Event history\"", history);
                Assert.Contains("txtListRowMainText TextView \"** ST Multi V3, V4\"", history);
                var labs = AppStartTests.ShownAfter(output, "seen \"Potassium 5.9\"");
                Assert.StartsWith("screen: CareTouchMainActivity \"Lab results\"", labs);
                Assert.Contains("txtListRowMainText TextView \"Potassium 5.9\"", labs);
                var census = AppStartTests.ShownAfter(output, "seen \"Tele 3S\"");
                Assert.StartsWith("screen: CareTouchMainActivity \"Census\"", census);
                Assert.Contains("child_bedLabel TextView \"ICU-4:\"", census);
            }
        }

        /// <summary>
        /// The number is saved, settings are left and reopened, and the second visit waits for
        /// 5551234; ShownAfter keys on that wait, so only the dump after reopening is checked, not
        /// the one taken before typing.
        /// </summary>
        [Fact]
        public void APhoneNumberSavedInSettingsIsTheConfirmedOneAndStays()
        {
            using (var server = AppStartTests.StartEventServer())
            {
                var output = AppStartTests.RunHost(AppStartTests.LoginAsCaseyAndCloseThePopup(server.Port,
                    "menu 7", "wait Phone number", "tap Phone number", "show", "type @11 5551234", "tap OK",
                    "back", "wait screen: CareTouchMainActivity", "menu 7", "wait Phone number",
                    "tap Phone number", "wait 5551234", "show"));

                Assert.Contains("seen \"5551234\"", output);
                Assert.Contains("EditText \"5551234\"", AppStartTests.ShownAfter(output, "seen \"5551234\""));
            }
        }

        /// <summary>
        /// The recipient's host runs on a worker task so both hosts are on the one server at once;
        /// its script waits for the note and opens the first conversation.
        /// </summary>
        [Fact]
        public async Task AProviderNotesSpinnerLocationFillsThePatientAndTheNoteShowsOnBothSides()
        {
            using (var server = AppStartTests.StartEventServer())
            {
                // The recipient is logged in on a second device, so that the note is delivered.
                var recipient = Task.Run(() => AppStartTests.RunHost(AppStartTests.LoginAsCaseyAndCloseThePopup(server.Port,
                    "menu 2", "wait Chats", "tap @5", "wait New provider note",
                    "item conversations_list_view 0", "wait noteTextView", "show")));
                var sender = AppStartTests.RunHost(AppStartTests.Login("127.0.0.1", server.Port, "evan", "evan123",
                    "wait screen: CareTouchMainActivity", "menu 2", "wait Adams, Casey", "tap Adams, Casey", "tap ProviderNoteButton",
                    "wait SpinnerLocationProviderNote", "item SpinnerLocationProviderNote 2", "show",
                    "type EditTextNotesProviderNote Start metoprolol", "tap ButtonSubmitProviderNote", "wait noteTextView", "show"));

                Assert.Contains("EditTextPatientNameProviderNote EditText \"Brook, Elliot\"", sender);
                // The sender's run has ended before the recipient is awaited; both sides must show
                // the note with ICU-2 and Brook, Elliot, the patient that the spinner's third
                // location filled in.
                foreach (var output in new[] { sender, await recipient })
                {
                    var conversation = AppStartTests.ShownAfter(output, "seen \"noteTextView\"");
                    Assert.Contains("locationTextView TextView \"ICU-2\"", conversation);
                    Assert.Contains("nameTextView TextView \"Brook, Elliot\"", conversation);
                    Assert.Contains("noteTextView TextView \"Start metoprolol\"", conversation);
                }
            }
        }

        /// <summary>
        /// ivy is flagged on the server, so the login shows Change password; after the change the
        /// app returns to Log in and the new password reaches the main screen.
        /// </summary>
        [Fact]
        public void AUserFlaggedOnTheServerChangesThePasswordAtLoginAndLogsInWithTheNewOne()
        {
            using (var server = AppStartTests.StartEventServer())
            {
                var output = AppStartTests.RunHost(AppStartTests.Login("127.0.0.1", server.Port, "ivy", "ivy123",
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
