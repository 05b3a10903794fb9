/*
 * Starts the phone against the shared in-process server and checks the map screen end to end. The
 * tests cover registering and logging in, showing incident pins, grouping them when zoomed out,
 * and fetching again for a new area. They also cover opening an incident from a pin, sending
 * positions as probes, and recovering once a stopped server comes back. Each test polls the page's
 * pin control through Pins, mostly with the fifteen-second limit.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Controls.Maps;
using PhoneHost;
using traffic4all.Dorvadex.Common;
using traffic4all.Dorvadex.Requests;
using traffic4all.Pages;
using Xunit;

namespace traffic4all.Tests
{
    public class MapTests
    {
        /// <summary>
        /// Default limit for PumpUntil here; slower steps pass their own.
        /// </summary>
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(15);

        private static MapItemsControl Pins(Phone phone)
        {
            return (MapItemsControl)phone.Page.FindName("MapItemsControlName");
        }

        [Fact]
        public void LoginRegistersThenReusesTheDeviceAndRenewsARefusedToken()
        {
            TrafficServer.Server server = TestPhone.Server;
            // Wipes the app's isolated storage, so the first start has no saved device and must
            // register.
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                store.Remove();
            DorvadexRequest.RegDeviceID = null;
            DorvadexRequest.AuthTokenID = null;
            Phone phone = TestPhone.Start();
            Assert.True(phone.PumpUntil(() => TrafficClient.Instance.IsLoggedIn(), Patience));
            string device = DorvadexRequest.RegDeviceID;
            Assert.Contains(server.Devices, d => d.DeviceId == device);
            phone.Command("quit");

            // Only the static id is cleared; the second start comes back with the same device id,
            // so the device is reused rather than registered anew.
            DorvadexRequest.RegDeviceID = null;
            // A token the server won't accept; pins still load and the token ends up replaced, so
            // the client renewed it.
            DorvadexRequest.AuthTokenID = "refused";
            phone = TestPhone.Start();
            Assert.Equal(device, DorvadexRequest.RegDeviceID);
            Assert.True(phone.PumpUntil(() => Pins(phone).Containers.Count > 0, Patience));
            Assert.NotEqual("refused", DorvadexRequest.AuthTokenID);
            phone.Command("quit");
        }

        [Fact]
        public void MapShowsPinsGroupsThemZoomedOutAndFetchesAgainOutsideTheFetchedArea()
        {
            Phone phone = TestPhone.Start();
            Assert.True(phone.PumpUntil(() => Pins(phone).Containers.Count > 1, Patience));

            // At zoom 10 incidents merge into group pins, so fewer pins show than incidents held
            // in IncidentsInBoxList.
            phone.Command("map m_mapObject zoom 10");
            Assert.True(phone.PumpUntil(() => Pins(phone).Containers.Cast<Pushpin>().Any(p => ((IncidentObject)p.Tag).eventType == IncidentTypes.GroupType), Patience));
            Assert.True(Pins(phone).Containers.Count < TrafficClient.Instance.IncidentsInBoxList.Count);

            // Centring far west of the first area makes the map fetch again; every pin must then
            // lie west of -73° longitude.
            phone.Command("map m_mapObject center 40.71,-74.0");
            Assert.True(phone.PumpUntil(() => Pins(phone).Containers.Count > 0 && Pins(phone).Containers.Cast<Pushpin>().All(p => p.Location.Longitude < -73), Patience));
            phone.Command("quit");
        }

        [Fact]
        public void GroupPinZoomsInAndPinOpensItsIncident()
        {
            Phone phone = TestPhone.Start();
            phone.Command("map m_mapObject zoom 10");
            Assert.True(phone.PumpUntil(() => Pins(phone).Containers.Cast<Pushpin>().Any(p => ((IncidentObject)p.Tag).eventType == IncidentTypes.GroupType), Patience));
            // Position of a group pin among the containers, used as the item to tap.
            int group = Pins(phone).Containers.FindIndex(p => ((IncidentObject)((Pushpin)p).Tag).eventType == IncidentTypes.GroupType);

            phone.Command("item MapItemsControlName " + group);
            MapBase map = (MapBase)phone.Page.FindName("m_mapObject");
            // Tapping a group starts a zoom past level 10; once it settles, no group pins remain.
            Assert.True(map.TargetZoomLevel > 10);

            Assert.True(phone.PumpUntil(() => Pins(phone).Containers.Cast<Pushpin>().All(p => ((IncidentObject)p.Tag).eventType != IncidentTypes.GroupType), Patience));
            IncidentObject incident = (IncidentObject)((Pushpin)Pins(phone).Containers[0]).Tag;
            phone.Command("item MapItemsControlName 0");
            Assert.IsType<IncidentDetailsPage>(phone.Page);
            // The details page works on the very object behind the pin, not an equal copy.
            Assert.Same(incident, DetailedObjectAttributtes.Instance.Obj);
            phone.Command("quit");
        }

        [Fact]
        public void PositionsArriveAtTheServerAsProbes()
        {
            Phone phone = TestPhone.Start();
            int before = TestPhone.Server.PhsPoints.Count;
            // Waits between fixes give the app time to take each position.
            phone.Command("wait 2");
            phone.Command("gps 49.80,9.95");
            phone.Command("wait 2");
            phone.Command("gps 49.81,9.96");

            // Allows up to 75 seconds, far longer than other waits, for the new probes to reach
            // the server.
            Assert.True(phone.PumpUntil(() => TestPhone.Server.PhsPoints.Count > before, TimeSpan.FromSeconds(75)));
            // Only probes added during this test are searched; positions from the feed arrive as
            // not user-initiated.
            Assert.Contains(TestPhone.Server.PhsPoints.Skip(before), p => Math.Abs(p.Latitude - 49.81) < 1e-9 && !p.UserInitiated);
            phone.Command("quit");
        }

        [Fact]
        public void WithTheServerDownThePageSaysSoAndRetries()
        {
            List<string> shown = new List<string>();
            var handler = MessageBox.Handler;
            MessageBox.Handler = (text, caption, button) => { shown.Add(text); return MessageBoxResult.OK; };
            TestPhone.Server.Stop();
            // Tracks whether the server was restarted, so finally starts it only when the test
            // failed before that.
            bool restarted = false;
            try
            {
                Phone phone = TestPhone.Start();
                // With the server stopped, the page raises the no-network alert.
                Assert.True(phone.PumpUntil(() => shown.Contains(StringResource.TXT_ALERT_NO_NETWORK_01), Patience));

                TestPhone.Server.Start();
                restarted = true;
                // After the restart, the page retries on its own and pins appear within 30
                // seconds.
                Assert.True(phone.PumpUntil(() => Pins(phone).Containers.Count > 0, TimeSpan.FromSeconds(30)));
                phone.Command("quit");
            }
            finally
            {
                if (!restarted)
                    TestPhone.Server.Start();
                // Restores the static handler so later tests aren't affected.
                MessageBox.Handler = handler;
            }
        }
    }
}
