/*
 * Drives the phone app through its incident screens with text commands against the shared
 * in-process traffic server. The commands cover taps, list items, map centres and GPS fixes. Each
 * test checks both what the screens show and what the server recorded. Each screen test starts the
 * phone at a chosen fix through StartAt, finds seeded incidents by their latitude, and ends with
 * "quit". Message boxes are captured into a per-test list so they don't block. The later tests
 * call the client, the local store and incident objects directly, covering the distance bound, the
 * merge of fetched and stored incidents, and the mapping of types to codes.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PhoneHost;
using traffic4all.Dorvadex.Common;
using traffic4all.Dorvadex.Requests;
using traffic4all.Pages;
using TrafficServer;
using Xunit;

namespace traffic4all.Tests
{
    /// <summary>The incident pages' jobs, each from the phone's own screens against the in-process server, then the rules they rest on.</summary>
    public class IncidentPagesTests : IDisposable
    {
        /// <summary>
        /// Upper bound for every PumpUntil wait here; a condition not met in time makes the
        /// wrapping assertion fail.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Texts of every message box raised during this test, in order; xUnit builds a new
        /// instance for each test, so the list starts empty each time.
        /// </summary>
        private readonly List<string> messages = new List<string>();
        /// <summary>
        /// Handler in place before the test, kept so Dispose can put it back.
        /// </summary>
        private readonly Func<string, string, MessageBoxButton, MessageBoxResult> shown = MessageBox.Handler;

        public IncidentPagesTests()
        {
            // Answering OK at once keeps a message box from halting the dispatcher pump, while the
            // text is recorded for asserts such as the refused move or report.
            MessageBox.Handler = (text, caption, button) => { messages.Add(text); return MessageBoxResult.OK; };
        }

        public void Dispose()
        {
            // The handler is static, so without restoring it later tests would still write into
            // this instance's list.
            MessageBox.Handler = shown;
        }

        [Fact]
        public void ListShowsNearestFirstInYardsAndOpensDetails()
        {
            Phone phone = StartAt(49.795, 9.939);
            phone.Command("tap " + StringResource.TXT_SETTINGS);
            // Picks entry 2 of the distance-unit list; the first-line assertion below expects
            // yards after this choice.
            phone.Command("select ListDistanceUnit 2");
            phone.Command("back");
            List<IncidentListItem> items = OpenList(phone, Seed(49.7925).Id);

            // Ordering the shown items by Distance must give back the same id sequence, so the
            // list already arrives nearest first.
            Assert.Equal(items.OrderBy(i => i.Distance).Select(i => i.obj.incidentId), items.Select(i => i.obj.incidentId));
            // about 280 m from the map's centre, reported two hours before the server started
            Assert.InRange(items[0].Distance, 260, 300);
            // Rebuilds the shown figure: metres to yards, rounded to tens. For 280 m: 280 / 0.9144
            // ≈ 306.2 yd, /10 ≈ 30.6, which rounds to 31, times 10 gives 310.
            int yards = (int)Math.Round(items[0].Distance / 0.9144 / 10) * 10;
            Assert.Equal(string.Format(StringResource.TXT_YARDS_AWAY, yards) + " / " + string.Format(StringResource.TXT_HOURS_AGO, 2), items[0].firstLine);
            // Opening the first item leads to the details page, whose subtitle names that
            // incident's type.
            phone.Command("item MainListBox 0");
            Assert.Equal(StringResource.TXT_TRAFFIC_EVENT_GATHERING, Text(phone, "PageSubtitle"));
            phone.Command("back");
            // Back on the list after the details page, the page's private timer field must still
            // hold a timer.
            Assert.NotNull(typeof(IncidentsPage).GetField("timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(phone.Page));
            phone.Command("quit");
        }

        [Fact]
        public void ListSaysSoWhenNothingIsAround()
        {
            // A fix with no seeded incident near it, as the assertion below expects.
            Phone phone = StartAt(-33.9, 18.4);
            phone.Command("tap " + StringResource.TXT_INCIDENTS);

            // With nothing around, the list holds a single placeholder item carrying only the
            // no-incidents message.
            Assert.True(phone.PumpUntil(() => Items(phone).Count == 1 && Items(phone)[0].errorMsg == StringResource.TXT_NO_INCIDENTS_FOUND_AROUND_YOU, Wait));
            phone.Command("quit");
        }

        [Fact]
        public void DeleteAndConfirmSendReviewsAndShowTheNewState()
        {
            // Both seeds lie near the phone, the one at 49.813 exactly on its fix, so that one
            // heads the list and is the one deleted.
            IncidentRecord gone = Seed(49.813), next = Seed(49.8012);
            Phone phone = StartAt(49.813, 9.966);
            OpenList(phone, gone.Id);
            phone.Command("item MainListBox 0");

            phone.Command("tap buttonDeleteIncident");

            // The cleared text appears once the server has answered, and the server then lists
            // this device among those marking the incident gone.
            Assert.True(phone.PumpUntil(() => Text(phone, "MessageTextBox") == StringResource.TXT_INCIDENT_CLEARED, Wait));
            Assert.Contains(DorvadexRequest.RegDeviceID, Record(gone.Id).GoneBy);
            // After going back, the deleted incident no longer heads the list; the other seed
            // does.
            phone.Command("back");
            Assert.Equal(next.Id, Items(phone)[0].obj.incidentId);

            phone.Command("item MainListBox 0");
            phone.Command("tap buttonConfirmIncident");

            // Confirming ends with the already-reviewed text, and the server adds this device to
            // ConfirmedBy.
            Assert.True(phone.PumpUntil(() => Text(phone, "MessageTextBox") == StringResource.TXT_INCIDENT_ALREADY_REVIEWED, Wait));
            Assert.Contains(DorvadexRequest.RegDeviceID, Record(next.Id).ConfirmedBy);
            phone.Command("quit");
        }

        [Fact]
        public void ConfirmIsKeptOnlyWhenTheServerTookItAndLogsInFirstWhenTheSessionRanOut()
        {
            IncidentRecord confirmed = Seed(49.7936);
            Phone phone = StartAt(49.7936, 9.9261);
            OpenList(phone, confirmed.Id);
            phone.Command("item MainListBox 0");
            // The real token is saved so it can be put back after the refused attempt.
            string token = DorvadexRequest.AuthTokenID;
            // A token the server doesn't know makes this first confirm fail.
            DorvadexRequest.AuthTokenID = "unknown";

            phone.Command("tap buttonConfirmIncident");

            // The page re-enables after the refusal without any message, so the confirm was not
            // kept as done and can be tried again.
            Assert.True(phone.PumpUntil(() => phone.Page.IsEnabled, Wait));
            Assert.Null(Text(phone, "MessageTextBox"));
            DorvadexRequest.AuthTokenID = token;
            // Valid token but an expiry a minute in the past, so the client must log in again
            // before sending anything.
            DorvadexRequest.ExpirationTime = DateTime.Now.AddMinutes(-1);
            // Server traffic from here on is captured, so the check below can see whether a review
            // went out on the stale session.
            StringWriter log = new StringWriter();
            Server.Log = log;

            phone.Command("tap buttonConfirmIncident");

            // The tap leads to a fresh login first; a further tap then sends the confirm, which
            // the server records.
            Assert.True(phone.PumpUntil(() => TrafficClient.Instance.IsLoggedIn() && phone.Page.IsEnabled, Wait));
            phone.Command("tap buttonConfirmIncident");
            Assert.True(phone.PumpUntil(() => Record(confirmed.Id).ConfirmedBy.Contains(DorvadexRequest.RegDeviceID), Wait));
            Server.Log = TextWriter.Null;
            // A "Review -> 401" line would mean a review request was answered as unauthorised.
            Assert.DoesNotContain("Review -> 401", log.ToString());
            phone.Command("quit");
        }

        [Fact]
        public void OnlyTheShownPageKeepsAnAdPositionWatcher()
        {
            Phone phone = StartAt(40.758, -73.9855);
            OpenList(phone, Seed(40.758).Id);
            // Position updates are switched off before the watcher count is taken.
            phone.Command("gps none");
            // Number of started watchers while the list page is showing.
            int before = Watchers();

            phone.Command("item MainListBox 0");
            phone.Command("back");
            phone.Command("back");
            phone.Command("tap " + StringResource.TXT_INCIDENTS);

            // After visiting details, returning to the main page and reopening the list, exactly
            // one more watcher runs than before.
            Assert.Equal(before + 1, Watchers());
            phone.Command("quit");
        }

        [Fact]
        public void EditReportsTheNewTypeThenCancelEndsTheEditedIncident()
        {
            IncidentRecord edited = Seed(49.7745);
            Phone phone = StartAt(49.7745, 9.954);
            OpenList(phone, edited.Id);
            phone.Command("item MainListBox 0");
            phone.Command("tap buttonEditIncident");

            // checkBox1 picks the new type and button1 sends the edit; the details page then shows
            // the accident subtitle.
            phone.Command("tap checkBox1");
            phone.Command("tap button1");

            Assert.True(phone.PumpUntil(() => phone.Page is IncidentDetailsPage && Text(phone, "PageSubtitle") == StringResource.TXT_TRAFFIC_ACCIDENT, Wait));
            Assert.Equal((int)IncidentTypes.AccidentType, Record(edited.Id).Type);
            // One edit leaves the server record at version 2.
            Assert.Equal(2, Record(edited.Id).Version);

            // Cancelling the edited incident marks the server record cancelled, and the page shows
            // the cleared text.
            phone.Command("tap buttonCancelIncident");

            Assert.True(phone.PumpUntil(() => Record(edited.Id).Cancelled, Wait));
            Assert.True(phone.PumpUntil(() => Text(phone, "MessageTextBox") == StringResource.TXT_INCIDENT_CLEARED, Wait));
            phone.Command("quit");
        }

        [Fact]
        public void MoveReportsTheMapCentreAndIsRefusedTooFarAway()
        {
            Phone phone = StartAt(49.60, 9.70);
            // Reports with checkBox3 at the phone's own fix, so the incident moved below is one
            // this device reported.
            IncidentRecord mine = Report(phone, "checkBox3", 49.60, 9.70);
            OpenList(phone, mine.Id);
            phone.Command("item MainListBox 0");
            phone.Command("tap buttonMoveIncident");

            // About 0.01° of latitude, roughly 1.1 km, north of the phone.
            phone.Command("map mapMoveIncident center 49.61,9.70");
            phone.Command("tap saveIncident");

            Assert.True(phone.PumpUntil(() => phone.Page is IncidentDetailsPage, Wait));
            Assert.Equal(new[] { 49.61, 9.70 }, new[] { Record(mine.Id).Latitude, Record(mine.Id).Longitude });
            // A move counts as a change and raises the server version to 2.
            Assert.Equal(2, Record(mine.Id).Version);

            phone.Command("tap buttonMoveIncident");
            // 49.70 lies 0.1°, about 11 km or 6.9 miles, north of the phone's fix at 49.60, past
            // the four-mile bound tested further down.
            phone.Command("map mapMoveIncident center 49.70,9.70");
            phone.Command("tap saveIncident");

            // The refusal arrives as a message box, and the stored latitude stays at the first
            // move's 49.61.
            Assert.Contains(StringResource.TXT_INCIDENTS_CANT_MOVE3, messages);
            Assert.Equal(49.61, Record(mine.Id).Latitude);
            phone.Command("quit");
        }

        [Fact]
        public void ReportGoesToThePickedPlaceAndIsRefusedWithoutFix()
        {
            Phone phone = StartAt(49.50, 9.60);
            phone.Command("tap " + StringResource.TXT_REPORT);
            phone.Command("tap checkBox3");
            // Clearing the use-current-location box makes sending open the map page to pick the
            // place instead.
            phone.Command("tap checkBoxUseCurrentLocation");
            phone.Command("tap button1");
            Assert.IsType<MoveIncidentPage>(phone.Page);

            phone.Command("map mapMoveIncident center 49.51,9.60");
            phone.Command("tap saveIncident");

            IncidentRecord mine = null;
            // The new incident is found by its exact picked coordinates; the lambda assigns mine
            // as it searches, so the record can be inspected after the wait.
            Assert.True(phone.PumpUntil(() => (mine = Server.Incidents.FirstOrDefault(i => i.Latitude == 49.51 && i.Longitude == 9.60)) != null, Wait));
            Assert.Equal((int)IncidentTypes.AccidentType, mine.Type);
            // Reported incidents carry this device's id; seeds carry none, which Seed relies on.
            Assert.Equal(DorvadexRequest.RegDeviceID, mine.ReporterDeviceId);

            phone.Command("back");
            phone.Command("gps none");
            // Waits until the client itself has lost the fix before trying to report.
            Assert.True(phone.PumpUntil(() => !TrafficClient.Instance.hasGPSSignal, Wait));
            phone.Command("tap " + StringResource.TXT_REPORT);
            // No type box is tapped here; the report is refused with the no-fix message.
            phone.Command("tap button1");

            Assert.Contains(StringResource.TXT_INCIDENTS_CANT_REPORT2, messages);
            phone.Command("quit");
        }

        [Fact]
        public void TrafficDataIsWrongSendsUserInitiatedProbesFor120Seconds()
        {
            Phone phone = StartAt(49.30, 9.40);
            phone.Command("tap " + StringResource.TXT_REPORT);
            phone.Command("tap checkBox4");
            phone.Command("tap button1");
            // Reads the app's private static timer that ends the traffic-is-wrong mode.
            DispatcherTimer end = (DispatcherTimer)typeof(App).GetField("trafficTimer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.True(end.IsEnabled);
            Assert.Equal(TimeSpan.FromSeconds(120), end.Interval);

            // A new fix while the mode is on must reach the server as a user-initiated probe.
            phone.Command("gps 49.301,9.40");

            Assert.True(phone.PumpUntil(() => Server.PhsPoints.Any(p => p.UserInitiated && p.Latitude == 49.301), TimeSpan.FromSeconds(20)));
            // Raises the timer's tick directly instead of waiting 120 seconds; the rapid-probe
            // flag must then be off.
            typeof(DispatcherTimer).GetMethod("RaiseTick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(end, null);
            Assert.False(RapidProbes());

            // Sending the same report again turns the mode back on and the timer runs again.
            phone.Command("tap button1");

            Assert.True(RapidProbes());
            Assert.True(end.IsEnabled);
            // The mode's state is static, so it is ended here to leave it off for later tests.
            App.OnTrafficIsWrongEnded();
            phone.Command("quit");
        }

        [Fact]
        public void FetchedIncidentsMergeWithTheLocalStore()
        {
            GeoCoordinate centre = new GeoCoordinate(-40, -60);
            UgiStoreManager2 store = UgiStoreManager2.Instance;
            // The local store gets four incidents in different states: an owned one newer than the
            // server's, a cleared one, a confirmed one and an owned one the server won't send.
            store.saveChangedUgi(Incident("merge-edited", 3, centre), UGIStates.ugiIsOwnedByCurrentUser);
            store.saveChangedUgi(Incident("merge-gone", 1, centre), UGIStates.ugiIsClearedState);
            store.saveChangedUgi(Incident("merge-confirmed", 1, centre), UGIStates.ugiIsConfirmedState);
            store.saveChangedUgi(Incident("merge-mine", 1, centre), UGIStates.ugiIsOwnedByCurrentUser);
            GetIncidentsInRadiusRequest request = new GetIncidentsInRadiusRequest();
            request.SetParams(50, centre, null);

            // Fetched list: merge-edited at an older version than stored, merge-gone which the
            // user cleared, merge-confirmed at a newer version, and merge-new unknown locally.
            request.FilterIncidentList(new List<IncidentObject> { Incident("merge-edited", 2, centre), Incident("merge-gone", 2, centre), Incident("merge-confirmed", 2, centre), Incident("merge-new", 1, centre) });

            // Result: the stored version 3 beats the fetched 2; the cleared merge-gone is dropped;
            // merge-confirmed takes the fetched version 2; merge-new is added; merge-mine, only in
            // the store, is appended last.
            Assert.Equal(new[] { "merge-edited 3", "merge-confirmed 2", "merge-new 1", "merge-mine 1" }, request.IncidentsList.Select(i => i.incidentId + " " + i.incidentVersion));
            // Taking the newer fetched version keeps the confirmed state.
            Assert.Equal(UGIStates.ugiIsConfirmedState, store.findUgi("merge-confirmed").ugiStates);
            // A cleared incident stays cleared even when a newer version is saved with another
            // state.
            store.saveChangedUgi(Incident("merge-gone", 5, centre), UGIStates.ugiIsConfirmedState);
            Assert.Equal(UGIStates.ugiIsClearedState, store.findUgi("merge-gone").ugiStates);
        }

        [Fact]
        public void ReportsAndMovesAreAllowedWithinFourMilesOfAFix()
        {
            TrafficClient client = TrafficClient.Instance;
            // The client singleton gets a fix set by hand, so no phone is needed.
            client.GPSLocation = new GeoCoordinate(48, 11);
            client.hasGPSSignal = true;

            // 0.057° of latitude is about 6.34 km, or 3.94 miles, so it is allowed; 0.059° is
            // about 6.56 km, or 4.08 miles, just past four miles.
            Assert.Equal(UserLocationForUGIState.UserLocationIsNormal, client.checkUserLocationForUGI(new GeoCoordinate(48.057, 11)));
            Assert.Equal(UserLocationForUGIState.UserLocationIsNotCloseEnought, client.checkUserLocationForUGI(new GeoCoordinate(48.059, 11)));
            // Without a target, or without a GPS signal, the location counts as undefined.
            Assert.Equal(UserLocationForUGIState.UserLocationIsNotDefined, client.checkUserLocationForUGI(null));
            client.hasGPSSignal = false;
            Assert.Equal(UserLocationForUGIState.UserLocationIsNotDefined, client.checkUserLocationForUGI(new GeoCoordinate(48, 11)));
        }

        [Theory]
        [InlineData(IncidentType.TRAFFIC_TRAFFIC_JAM_TYPE, IncidentTypes.ConstructionType, IncidentCode.ConstructionCode, "701")]
        [InlineData(IncidentType.TRAFFIC_FUNNY_INCIDENT_TYPE, IncidentTypes.EventType, IncidentCode.EventCode, "1501")]
        [InlineData(IncidentType.TRAFFIC_SEVERE_INCIDENT_TYPE, IncidentTypes.AccidentType, IncidentCode.AccidentCode, "201")]
        public void ReportTypesMapToTheServersTypesAndCodes(int reported, IncidentTypes type, IncidentCode code, string codeText)
        {
            IncidentObject incident = new IncidentObject();

            // SetEventType returns the mapped type and also sets eventCode, which the next line
            // checks.
            Assert.Equal(type, incident.SetEventType(reported));
            Assert.Equal(code, incident.eventCode);
            Assert.Equal(code, IncidentObject.GetIncidentCodeFromType(type));
            // Parsing the type's number back gives the same type, and parsing the code text gives
            // the same code.
            Assert.Equal(type, new IncidentObject().SetEventTypeString(((int)type).ToString()));
            Assert.Equal(code, new IncidentObject().SetEventCode(codeText));
        }

        [Fact]
        public void UnknownTypesAndCodesCountAsAccidents()
        {
            Assert.Equal(IncidentTypes.AccidentType, new IncidentObject().SetEventTypeString("x"));
            Assert.Equal(IncidentCode.AccidentCode, new IncidentObject().SetEventCode("x"));
            // A group is not a reportable type, so it falls back to the accident code.
            Assert.Equal(IncidentCode.AccidentCode, IncidentObject.GetIncidentCodeFromType(IncidentTypes.GroupType));
        }

        private static Server Server { get { return TestPhone.Server; } }

        private static Phone StartAt(double latitude, double longitude)
        {
            // Invariant formatting keeps a dot as the decimal separator whatever the machine's
            // culture.
            Phone phone = TestPhone.Start(FormattableString.Invariant($"{latitude},{longitude}"));
            // Requires login plus exactly this fix, so later steps don't act on an earlier or
            // default position.
            Assert.True(phone.PumpUntil(() => TrafficClient.Instance.IsLoggedIn() && TrafficClient.Instance.hasGPSSignal
                && TrafficClient.Instance.GPSLocation.Latitude == latitude && TrafficClient.Instance.GPSLocation.Longitude == longitude, Wait));
            return phone;
        }

        /// <summary>Reports at the phone's position with the given type box, from the main page.</summary>
        private static IncidentRecord Report(Phone phone, string typeBox, double latitude, double longitude)
        {
            phone.Command("tap " + StringResource.TXT_REPORT);
            phone.Command("tap " + typeBox);
            phone.Command("tap button1");
            IncidentRecord found = null;
            // The reported incident is found by its exact coordinates, so callers pass the phone's
            // fix; going back then returns to the main page.
            Assert.True(phone.PumpUntil(() => (found = Server.Incidents.FirstOrDefault(i => i.Latitude == latitude && i.Longitude == longitude)) != null, Wait));
            phone.Command("back");
            return found;
        }

        /// <summary>Opens the incidents list from the main page and waits for the fetched list, nearest first.</summary>
        private static List<IncidentListItem> OpenList(Phone phone, string nearestId)
        {
            phone.Command("tap " + StringResource.TXT_INCIDENTS);
            // Placeholder items have no obj, so the check waits past them until the fetched list
            // has the expected incident first.
            Assert.True(phone.PumpUntil(() => Items(phone).Count > 0 && Items(phone)[0].obj != null && Items(phone)[0].obj.incidentId == nearestId, Wait));
            return Items(phone);
        }

        private static List<IncidentListItem> Items(Phone phone)
        {
            // Gives an empty list while ItemsSource is unset or of another type, so polling
            // predicates can call it before the list loads.
            return ((ListBox)phone.Page.FindName("MainListBox")).ItemsSource as List<IncidentListItem> ?? new List<IncidentListItem>();
        }

        private static string Text(Phone phone, string name)
        {
            TextBlock block = (TextBlock)phone.Page.FindName(name);
            // Hidden blocks give null, so tests can tell a message that isn't shown from one that
            // is.
            return block.Visibility == Visibility.Visible ? block.Text : null;
        }

        private static IncidentRecord Seed(double latitude)
        {
            // Seeds have no reporter device; First throws if no seed sits at exactly that
            // latitude.
            return Server.Incidents.First(i => i.Latitude == latitude && i.ReporterDeviceId == null);
        }

        private static IncidentRecord Record(string id)
        {
            return Server.Incidents.First(i => i.Id == id);
        }

        private static int Watchers()
        {
            // Counts the entries of a private static list of started watchers, read from
            // GeoCoordinateWatcher by reflection.
            return ((List<GeoCoordinateWatcher>)typeof(GeoCoordinateWatcher).GetField("started", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Count;
        }

        private static bool RapidProbes()
        {
            // Private static flag of PointHeadingSpeedManager, true while rapid probes are on.
            return (bool)typeof(PointHeadingSpeedManager).GetField("isWrongColorMode", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        private static IncidentObject Incident(string id, int version, GeoCoordinate at)
        {
            IncidentObject incident = new IncidentObject { incidentId = id, incidentVersion = version, coordinate = at };
            // Gives each built incident the accident type and its code.
            incident.SetEventType((int)IncidentTypes.AccidentType);
            return incident;
        }
    }
}
