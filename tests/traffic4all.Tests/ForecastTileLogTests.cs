/*
 * Drives the app through the TestPhone host and a test server to check three areas: the forecast
 * slider that moves the traffic start time and hides the map pins, a pinned start tile that
 * restores map center and zoom, and the file log that is written and uploaded. Most tests issue
 * text commands to the phone, then read controls by their XAML names or the TrafficClient
 * singleton. The culture-sensitive tests switch CurrentCulture and restore it in finally, so later
 * tests run under the original culture. ForecastTimeSlice and SetStartTime are also checked
 * directly, without the page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Shell;
using PhoneHost;
using traffic4all.DebugCode;
using traffic4all.Dorvadex.Common;
using traffic4all.ViewModels;
using Xunit;

namespace traffic4all.Tests
{
    public class ForecastTileLogTests
    {
        private static MapItemsControl Pins(Phone phone) { return (MapItemsControl)phone.Page.FindName("MapItemsControlName"); }

        /// <summary>
        /// Waits up to 10 seconds, pumping the phone, until the map pins have an ItemsSource. This
        /// way every later check that the pins vanish or come back starts from a loaded map.
        /// </summary>
        private static Phone StartWithPins()
        {
            Phone phone = TestPhone.Start();
            Assert.True(phone.PumpUntil(() => Pins(phone).ItemsSource != null, TimeSpan.FromSeconds(10)));
            return phone;
        }

        [Fact]
        public void ForecastSlotHidesPinsIsKeptAcrossAppSwitchAndBackClosesIt()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE"); // region differs from the UI language
            try
            {
                Phone phone = StartWithPins();
                phone.Command("tap ForecastButton");
                phone.Command("wait 0.3");
                ForecastView view = (ForecastView)phone.Page.FindName("ForecastView");
                Assert.Equal(StringResource.TXT_NOW, view.model.ForecastSlider.DataSource.SelectedItem);

                // Slot 2 lies at least a quarter hour ahead. Choosing it pushes TrafficClient's
                // start time past now + 15 minutes and clears the pin source, so no current
                // incidents are drawn over a forecast.
                phone.Command("select ForecastSlider 2");
                string slot = (string)view.model.ForecastSlider.DataSource.SelectedItem;
                Assert.True(TrafficClient.Instance.startTime > DateTime.Now.AddMinutes(15));
                Assert.Null(Pins(phone).ItemsSource);

                // ForecastTimeSelected is raised with DateTime.MinValue when the slices reload
                // back to "now", as the time-slice test shows. A MinValue in this list would mean
                // the periodic reload dropped the chosen slot.
                List<DateTime> notified = new List<DateTime>();
                App.ForecastTimeSelectedDelegate record = t => notified.Add(t);
                App.ForecastTimeSelected += record;
                // The private reloadSliderTimer is fetched by reflection and its tick is raised at
                // once. The reload then runs synchronously, without waiting for the timer's
                // interval.
                DispatcherTimer reload = (DispatcherTimer)typeof(ForecastViewModel).GetField("reloadSliderTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view.model);
                typeof(DispatcherTimer).GetMethod("RaiseTick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(reload, null);
                App.ForecastTimeSelected -= record;
                Assert.DoesNotContain(DateTime.MinValue, notified);
                Assert.Equal(slot, view.model.ForecastSlider.DataSource.SelectedItem);

                // A deactivate/activate cycle stands for an app switch. The forecast view must
                // still be visible with the same slot, so the selection is kept across the switch.
                phone.Command("deactivate");
                phone.Command("activate");
                phone.Command("wait 0.3");
                Assert.Equal(Visibility.Visible, view.Visibility);
                Assert.Equal(slot, view.model.ForecastSlider.DataSource.SelectedItem);

                // Back closes the forecast view instead of leaving the page. It also resets the
                // start time to now and brings the pins back.
                phone.Command("back");
                Assert.Equal(Visibility.Collapsed, view.Visibility);
                Assert.True(TrafficClient.Instance.startTime <= DateTime.Now);
                Assert.NotNull(Pins(phone).ItemsSource);
                phone.Command("quit");
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void PinnedTileStartsTheAppAtItsPlaceAndZoomInAnotherCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Phone phone = StartWithPins();
                phone.Command("map m_mapObject center 49.8,9.95");
                phone.Command("map m_mapObject zoom 14.5");
                // The GPS fix is set apart from the map center. The tile must store the map's
                // center, not the device position.
                phone.Command("gps 49.70,9.90");
                phone.Command("wait 1");
                phone.Command("tap pin to start");
                phone.Command("wait 0.3");
                Assert.IsType<traffic4all.Pages.MainPage>(phone.Page);
                int tile = ShellTile.ActiveTiles.Count() - 1;
                // Under de-DE a culture-formatted number would read "9,95". The URI must end with
                // ",9.95&zoom=14.5", so the coordinates are written with a dot whatever the
                // current culture, and the comma there only separates latitude and longitude.
                Assert.EndsWith(",9.95&zoom=14.5", ShellTile.ActiveTiles.Last().NavigationUri.OriginalString);

                // The map is moved away and the culture is switched to en-US before the tile is
                // launched. The tile must then be parsed back under a different culture from the
                // one it was written in.
                phone.Command("map m_mapObject center 48.1,11.5");
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                phone.Command("tile " + tile);
                phone.Command("wait 0.5");

                Map map = (Map)phone.Page.FindName("m_mapObject");
                // The precision argument compares after rounding to that many decimals. 14.5 is
                // checked to 2 places, and the coordinates to 3.
                Assert.Equal(14.5, map.TargetZoomLevel, 2);
                Assert.Equal(49.8, map.TargetCenter.Latitude, 3);
                Assert.Equal(9.95, map.TargetCenter.Longitude, 3);
                phone.Command("quit");
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void FileLogWritesEachLineToTheLogFile()
        {
            Phone phone = TestPhone.Start();
            // File logging is on only for one navigation to the settings page and back. Returning
            // to MainPage must add a line ending in " - OnNavigatedTo MainPage()".
            MnLogger.Instance.EnableFileLog = true;
            phone.Command("tap " + StringResource.TXT_SETTINGS);
            phone.Command("back");
            MnLogger.Instance.EnableFileLog = false;

            Assert.Contains(FileLoger.ReadLogFileAsList(), l => l.EndsWith(" - OnNavigatedTo MainPage()"));
            phone.Command("quit");
        }

        [Fact]
        public void InfoPageButtonUploadsTheLogFileUnderItsName()
        {
            Phone phone = TestPhone.Start();
            // A fresh GUID makes the log content unique. The server file can then be matched by
            // content rather than only by its name pattern.
            string mark = "log " + Guid.NewGuid().ToString("N");
            DummyWebSender.WriteAll(FileLoger.DefaultLogFile, mark);
            phone.Command("tap " + StringResource.TXT_OPT_PRODUCT_INFORMATION);
            phone.Command("tap button1");

            string folder = TestPhone.Server.ReceivedLogsFolder;
            // Uploaded logs are named with the "_0.1_t4a-applog.log" suffix. The lookup returns
            // null until the folder exists and holds a file with exactly the written mark.
            Func<string> received = () => Directory.Exists(folder) ? Directory.GetFiles(folder, "*_0.1_t4a-applog.log").FirstOrDefault(f => File.ReadAllText(f) == mark) : null;
            Assert.True(phone.PumpUntil(() => received() != null, TimeSpan.FromSeconds(10)));
            phone.Command("quit");

            // Writing null leaves ReadAll returning null for the default log file, which the next
            // line asserts.
            DummyWebSender.WriteAll(FileLoger.DefaultLogFile, null);
            Assert.Null(DummyWebSender.ReadAll(FileLoger.DefaultLogFile));
            DummyWebSender.WriteAll(FileLoger.DefaultLogFile, null);
        }

        [Fact]
        public void TimeSlicesStartWithNowThenEachQuarterHourAndWrapAround()
        {
            List<DateTime> selected = new List<DateTime>();
            App.ForecastTimeSelectedDelegate handler = t => selected.Add(t);
            App.ForecastTimeSelected += handler;
            try
            {
                ForecastTimeSlice slices = new ForecastTimeSlice();
                DateTime before = DateTime.Now;
                // Reloading with MinValue selects the "now" entry and raises ForecastTimeSelected
                // once with MinValue.
                slices.ReloadTimeSlices(DateTime.MinValue);
                Assert.Equal(StringResource.TXT_NOW, slices.SelectedItem);
                Assert.Equal(new[] { DateTime.MinValue }, selected);

                string first = (string)slices.GetNext(StringResource.TXT_NOW);
                DateTime firstTime = slices.indexes[first].Item2;
                // The entry after "now" is the next quarter-hour boundary, at most 15 minutes
                // (plus one second of slack) after the reload. For example, a reload at 10:52
                // gives 11:00.
                Assert.Equal(0, firstTime.Minute % 15);
                Assert.True(firstTime > before && firstTime <= before.AddMinutes(15).AddSeconds(1));
                string second = (string)slices.GetNext(first);
                Assert.Equal(TimeSpan.FromMinutes(15), slices.indexes[second].Item2 - firstTime);
                Assert.Equal(first, slices.GetPrevious(second));

                // GetPrevious from "now" wraps to the last slice, and GetNext from it wraps back
                // to "now". The last slice is 66 quarters after the first: 67 timed slices
                // spanning 990 minutes, or 16.5 hours, plus "now".
                string last = (string)slices.GetPrevious(StringResource.TXT_NOW);
                Assert.Equal(StringResource.TXT_NOW, slices.GetNext(last));
                Assert.Equal(firstTime.AddMinutes(66 * 15), slices.indexes[last].Item2);

                // Selecting the same slot twice raises the event only once. The list ends up as
                // MinValue from the reload plus one slot time.
                slices.SelectedItem = second;
                slices.SelectedItem = second;
                Assert.Equal(new[] { DateTime.MinValue, slices.indexes[second].Item2 }, selected);
            }
            finally
            {
                App.ForecastTimeSelected -= handler;
            }
        }

        [Fact]
        public void StartTimeRoundsDownToTheQuarterHourAndReportsOnlyChanges()
        {
            Phone phone = TestPhone.Start();
            phone.Command("quit");
            TrafficClient client = TrafficClient.Instance;
            // Tomorrow's times keep every value in the future, where SetStartTime rounds down to
            // the quarter hour: 10:37:42.250 becomes 10:30.
            DateTime tomorrow = DateTime.Today.AddDays(1);

            Assert.True(client.SetStartTime(tomorrow.AddHours(10).AddMinutes(37).AddSeconds(42).AddMilliseconds(250)));
            Assert.Equal(tomorrow.AddHours(10).AddMinutes(30), client.startTime);
            // 10:44:05.750 also rounds to 10:30, so nothing changes and the call returns false.
            // 10:45 starts a new quarter and returns true.
            Assert.False(client.SetStartTime(tomorrow.AddHours(10).AddMinutes(44).AddSeconds(5).AddMilliseconds(750)));
            Assert.True(client.SetStartTime(tomorrow.AddHours(10).AddMinutes(45)));

            Assert.True(client.SetStartTime(DateTime.MinValue));
            Assert.True(client.startTime <= DateTime.Now);
            // Twenty minutes ago always falls in an earlier quarter than now. A false result here
            // therefore shows that a past time is not simply rounded down: it yields the same
            // start time that the MinValue call set.
            Assert.False(client.SetStartTime(DateTime.Now.AddMinutes(-20)));
        }
    }
}
