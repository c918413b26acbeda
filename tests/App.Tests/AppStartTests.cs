using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CareEventServer;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// Starts the app on the host as a user would: the host creates CareTouchApplication and starts the
    /// launcher activity, then takes the user's commands.
    /// </summary>
    public class AppStartTests
    {
        /// <summary>Runs the host over a fresh data folder with these commands; its output.</summary>
        internal static string RunHost(string commands)
        {
            var data = Path.Combine(Path.GetTempPath(), "caretouch-app-tests-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            start.ArgumentList.Add("exec");
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "AndroidHost.dll"));
            start.ArgumentList.Add("--data");
            start.ArgumentList.Add(data);
            try
            {
                using (var host = Process.Start(start))
                {
                    var error = host.StandardError.ReadToEndAsync();
                    host.StandardInput.Write(commands);
                    host.StandardInput.Close();
                    var output = host.StandardOutput.ReadToEndAsync();
                    if (!host.WaitForExit(180000))
                    {
                        host.Kill();
                    }
                    return output.Result + error.Result;
                }
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        /// <summary>The event server stand-in on a free loopback port, over data.json (changed as given).</summary>
        internal static EventServer StartEventServer(Action<ServerData> change = null)
        {
            var data = ServerData.Load(Path.Combine(AppContext.BaseDirectory, "data.json"));
            change?.Invoke(data);
            var server = new EventServer(data, Program.DefaultKey);
            server.Start("127.0.0.1", 0);
            return server;
        }

        /// <summary>The host's commands: these lines, then quit.</summary>
        internal static string Commands(params string[] lines) => string.Join("\n", lines.Append("quit")) + "\n";

        /// <summary>The host's commands: from the app's start, the app is pointed at the server and the user logs in; then these, and quit.</summary>
        internal static string Login(string host, int port, string user, string password, params string[] then) => Commands(new[]
        {
            "wait screen: UserLoginActivity",
            "menu loginMenu_config",
            "tap OK",
            "wait screen: ConfigurationActivity",
            "type hostname_edit_text " + host,
            "type port_edit_text " + port,
            "tap connect_button",
            "wait screen: UserLoginActivity",
            "type usernameEditText " + user,
            // The password field shows once the server says a password is needed.
            "wait passwordEditText",
            "type passwordEditText " + password,
            "tap loginButton",
        }.Concat(then).ToArray());

        /// <summary>
        /// casey logs in to the event server on this port and closes the ST Multi event's popup that her first login
        /// brings (while it shows, it takes the input); then these, and quit.
        /// </summary>
        internal static string LoginAsCaseyAndCloseThePopup(int port, params string[] then) => Login("127.0.0.1", port, "casey", "casey123",
            new[] { "wait screen: CareTouchMainActivity", "wait buttonClose", "tap buttonClose" }.Concat(then).ToArray());

        /// <summary>casey logs off, a link to ICU-2 comes (the screen is shown), she logs in again and ICU-2's patient shows.</summary>
        internal static readonly string[] LinkAfterTheLogOffThenTheLogin =
        {
            "tap statusImageView",
            "tap Log off",
            "tap OK",
            "wait screen: UserLoginActivity",
            "open zentevikcareassist://patientwindow?institution=General+Hospital&unit=ICU&bed=ICU-2",
            "show",
            "type usernameEditText casey",
            "type passwordEditText casey123",
            "tap loginButton",
            "wait ICU-2 Brook, Elliot"
        };

        /// <summary>What the first `show` after the marker printed.</summary>
        internal static string ShownAfter(string output, string marker)
        {
            var start = output.IndexOf(marker, StringComparison.Ordinal);
            Assert.True(start >= 0, "not in the output: " + marker);
            start = output.IndexOf("> show\n", start, StringComparison.Ordinal) + 7;
            var end = output.IndexOf("\n> ", start, StringComparison.Ordinal);
            return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
        }

        [Fact]
        public void DemoLoginReachesTheMainScreenWithItsDrawer()
        {
            var output = RunHost(string.Join("\n",
                "wait screen: UserLoginActivity",
                "show",
                "menu loginMenu_config",
                "tap OK",
                "wait screen: ConfigurationActivity",
                "type hostname_edit_text demo",
                "tap connect_button",
                "wait screen: UserLoginActivity",
                "type usernameEditText demo",
                "type passwordEditText cedemo",
                "tap loginButton",
                "wait screen: CareTouchMainActivity",
                "show",
                "quit") + "\n");

            Assert.Contains("-- start: SplashScreenActivity", output);
            Assert.Contains("usernameEditText EditText", output);
            Assert.Contains("passwordEditText EditText", output);
            Assert.Contains("loginButton Button", output);
            Assert.Contains("-- start: ConfigurationActivity", output);
            Assert.Contains("seen \"screen: CareTouchMainActivity\"", output);
            Assert.Contains("NavigationDrawerView", output.Substring(output.LastIndexOf("screen: CareTouchMainActivity")));
        }

        [Fact]
        public void LoginAgainstTheEventServerShowsItsEventOnTheMainScreen()
        {
            using (var server = StartEventServer())
            {
                // Raised before the login: the server hands it to casey, assigned to ICU-1, on login.
                server.RaiseEvent("ICU-1, High, Tachy 162>140");

                var output = RunHost(Login("127.0.0.1", server.Port, "casey", "casey123",
                    "wait screen: CareTouchMainActivity",
                    "wait Tachy 162>140"));

                Assert.Contains("seen \"screen: CareTouchMainActivity\"", output);
                Assert.Contains("seen \"Tachy 162>140\"", output);
            }
        }

        [Fact]
        public void MobilityDemoLoginReachesTheBedsScreen()
        {
            var output = RunHost(Login("mcgdemo", 5280, "demo", string.Empty,
                "wait screen: MobileCaregiverMainActivity"));

            Assert.Contains("seen \"screen: MobileCaregiverMainActivity\"", output);
        }
    }
}
