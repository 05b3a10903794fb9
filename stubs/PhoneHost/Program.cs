// Stand-in for the phone itself: `dotnet run --project stubs/PhoneHost -- --gps LAT,LON` starts the app and reads
// one command a line from standard input (see Phone.Command), pumping the app's UI queue in between.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace PhoneHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The phone's network: every request goes through the traffic server stand-in.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("http_proxy")))
                Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:8085");
            string tile = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--gps")
                    Phone.SetGps(args[i + 1]);
                else if (args[i] == "--tile")
                    tile = args[i + 1];
            }

            BlockingCollection<string> lines = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    lines.Add(line);
                lines.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();

            Phone phone = new Phone(Console.Out);
            phone.Start(tile);
            while (phone.Running)
            {
                string line;
                if (lines.TryTake(out line))
                {
                    Console.WriteLine("> " + line);
                    try
                    {
                        phone.Command(line);
                    }
                    catch (ArgumentException ex)
                    {
                        Console.WriteLine("[host] " + ex.Message);
                    }
                }
                else if (lines.IsCompleted)
                    phone.Command("quit");
                else
                    phone.Pump(TimeSpan.FromMilliseconds(50));
            }
            return 0;
        }
    }
}
