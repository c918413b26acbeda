// Stand-in for the hospital's CareEvent server: a console program serving the CareEvent protocol in
// plain text (no SSL) to the CareTouch app and the tests.
// Settings (an option wins over its environment variable):
//   --host / CARETOUCH_EVENT_HOST   address to listen on, default 127.0.0.1
//   --port / CARETOUCH_EVENT_PORT   port, default 5280
//   --key  / CARETOUCH_EVENT_KEY    the EventInfoParser key shared with the app, default the app's
//   --data                          data file, default data.json beside the program
// Each line typed on standard input raises an event: "bed, severity, text[, priority[, kind]]", e.g.
// "ICU-1, High, Tachy 162>140" (priority 1, kind Urgent) or "ICU-2, Low, Potassium 5.9, 1, Lab".
using System;
using System.IO;
using System.Threading;

namespace CareEventServer
{
    public static class Program
    {
        /// <summary>
        /// The development key the app uses when CARETOUCH_EVENT_KEY is not set.
        /// </summary>
        public const string DefaultKey = "7ABBC5294CE643153AEAF6792970C6D6E5BDBD1D5A26C5F763BEB07A3C219089";

        public static int Main(string[] args)
        {
            var host = Setting("CARETOUCH_EVENT_HOST", "127.0.0.1");
            var port = Setting("CARETOUCH_EVENT_PORT", "5280");
            var key = Setting("CARETOUCH_EVENT_KEY", DefaultKey);
            var dataPath = Path.Combine(AppContext.BaseDirectory, "data.json");
            for (var i = 0; i < args.Length; i += 2)
            {
                switch (i + 1 < args.Length ? args[i] : "--help")
                {
                    case "--host": host = args[i + 1]; break;
                    case "--port": port = args[i + 1]; break;
                    case "--key": key = args[i + 1]; break;
                    case "--data": dataPath = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine("usage: CareEventServer [--host 127.0.0.1] [--port 5280] [--key HEX] [--data data.json]");
                        return 2;
                }
            }

            using (var server = new EventServer(ServerData.Load(dataPath), key))
            {
                server.Start(host, int.Parse(port));
                Console.WriteLine($"CareEvent server stand-in on {host}:{server.Port} (plain text), data {dataPath}");
                Console.WriteLine("Type \"bed, severity, text[, priority[, kind]]\" to raise an event.");
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim().Length > 0)
                    {
                        Console.WriteLine(server.RaiseEvent(line));
                    }
                }
                // Standard input closed: keep serving until the process is stopped.
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }

        /// <summary>
        /// An environment variable, or the default when it is unset or empty (as the app reads the key).
        /// </summary>
        private static string Setting(string name, string defaultValue)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
