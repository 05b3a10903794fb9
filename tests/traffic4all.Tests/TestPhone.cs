using System;
using System.IO;
using System.IO.IsolatedStorage;
using PhoneHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace traffic4all.Tests
{
    /// <summary>
    /// One traffic server for the whole run (the app's requests reach it as their proxy) and a phone that starts
    /// the app as the host does. Each start is a new launch: settings are read back from isolated storage.
    /// </summary>
    public static class TestPhone
    {
        private static TrafficServer.Server server;

        public static TrafficServer.Server Server
        {
            get
            {
                if (server == null)
                {
                    using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                        store.Remove();
                    server = new TrafficServer.Server(0, Path.Combine(Path.GetTempPath(), "t4a-test-" + Guid.NewGuid().ToString("N") + ".json"));
                    server.Log = TextWriter.Null;
                    server.Start();
                    Environment.SetEnvironmentVariable("http_proxy", server.ProxyUrl);
                }
                return server;
            }
        }

        public static Phone Start(string gps = "49.79,9.94", string startUri = null)
        {
            TrafficServer.Server unused = Server;
            IsolatedStorageSettings.Reset();
            App.AppStates = null;
            Phone.SetGps(gps);
            Phone phone = new Phone(TextWriter.Null);
            phone.Start(startUri);
            return phone;
        }
    }
}
