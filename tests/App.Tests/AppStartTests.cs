using System;
using System.Diagnostics;
using System.IO;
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
            using (var server = new EventServer(ServerData.Load(Path.Combine(AppContext.BaseDirectory, "data.json")), Program.DefaultKey))
            {
                server.Start("127.0.0.1", 0);
                // Raised before the login: the server hands it to casey, assigned to ICU-1, on login.
                server.RaiseEvent("ICU-1, High, Tachy 162>140");

                var output = RunHost(string.Join("\n",
                    "wait screen: UserLoginActivity",
                    "menu loginMenu_config",
                    "tap OK",
                    "wait screen: ConfigurationActivity",
                    "type hostname_edit_text 127.0.0.1",
                    "type port_edit_text " + server.Port,
                    "tap connect_button",
                    "wait screen: UserLoginActivity",
                    "type usernameEditText casey",
                    "type passwordEditText casey123",
                    "tap loginButton",
                    "wait screen: CareTouchMainActivity",
                    "wait Tachy 162>140",
                    "quit") + "\n");

                Assert.Contains("seen \"screen: CareTouchMainActivity\"", output);
                Assert.Contains("seen \"Tachy 162>140\"", output);
            }
        }

        [Fact]
        public void MobilityDemoLoginReachesTheBedsScreen()
        {
            var output = RunHost(string.Join("\n",
                "wait screen: UserLoginActivity",
                "menu loginMenu_config",
                "tap OK",
                "wait screen: ConfigurationActivity",
                "type hostname_edit_text mcgdemo",
                "tap connect_button",
                "wait screen: UserLoginActivity",
                "type usernameEditText demo",
                "tap loginButton",
                "wait screen: MobileCaregiverMainActivity",
                "quit") + "\n");

            Assert.Contains("seen \"screen: MobileCaregiverMainActivity\"", output);
        }
    }
}
