// Stand-in for the hospital's Mobility patient-monitoring server: a console program serving the Mobility protocol
// in plain TCP (no SSL) to the CareTouch app and the tests.
// Settings (an option wins over its environment variable):
//   --host  / CARETOUCH_MOBILITY_HOST   address to listen on, default 127.0.0.1
//   --port  / CARETOUCH_MOBILITY_PORT   port, default 5290
//   --data                              the recordings folder, default DemoXMLFiles beside the program (Zentevik.CareTouch.Business's files)
//   --users                             the users file, default users.json beside the program
// The message key is CARETOUCH_MOBILITY_KEY, read by the app's own Mobility formatter here as in the app.
using System;
using System.IO;
using System.Threading;

namespace MobilityServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var host = Setting("CARETOUCH_MOBILITY_HOST", "127.0.0.1");
            var port = Setting("CARETOUCH_MOBILITY_PORT", "5290");
            var dataPath = Path.Combine(AppContext.BaseDirectory, "DemoXMLFiles");
            var usersPath = Path.Combine(AppContext.BaseDirectory, "users.json");
            for (var i = 0; i < args.Length; i += 2)
            {
                switch (i + 1 < args.Length ? args[i] : "--help")
                {
                    case "--host": host = args[i + 1]; break;
                    case "--port": port = args[i + 1]; break;
                    case "--data": dataPath = args[i + 1]; break;
                    case "--users": usersPath = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine("usage: MobilityServer [--host 127.0.0.1] [--port 5290] [--data folder] [--users users.json]");
                        return 2;
                }
            }

            using (var server = new MonitoringServer(new Recordings(dataPath), UserDirectory.Load(usersPath)))
            {
                server.Start(host, int.Parse(port));
                Console.WriteLine($"Mobility server stand-in on {host}:{server.Port} (plain TCP), {server.Recordings.Beds.Count} beds from {dataPath}, users {usersPath}");
                Thread.Sleep(Timeout.Infinite);
            }

            return 0;
        }

        /// <summary>
        /// An environment variable, or the default when it is unset or empty.
        /// </summary>
        private static string Setting(string name, string defaultValue)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
