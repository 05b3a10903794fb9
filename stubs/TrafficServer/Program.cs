// Stand-in for the network behind the phone: starts the TrafficServer (see Server.cs) from the command line.
using System;
using System.Globalization;
using System.Threading;

namespace TrafficServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8085;
            string data = "traffic-data.json";
            double tokenMinutes = 30;
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                string next = i + 1 < args.Length ? args[i + 1] : null;
                if (a == "--port" && next != null && int.TryParse(next, NumberStyles.None, CultureInfo.InvariantCulture, out port)) i++;
                else if (a == "--data" && next != null) { data = next; i++; }
                else if (a == "--token-minutes" && next != null && double.TryParse(next, NumberStyles.Float, CultureInfo.InvariantCulture, out tokenMinutes)) i++;
                else
                {
                    Console.Error.WriteLine("usage: TrafficServer [--port 8085] [--data traffic-data.json] [--token-minutes 30]");
                    return 2;
                }
            }

            Server server = new Server(port, data);
            server.TokenMinutes = tokenMinutes;
            server.Start();
            Console.WriteLine("TrafficServer on " + server.ProxyUrl + " (use it as http_proxy), data " + server.DataFile
                + ", session tokens " + tokenMinutes.ToString(CultureInfo.InvariantCulture) + " min");
            Console.Out.Flush();

            ManualResetEvent done = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => done.Set();
            done.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
