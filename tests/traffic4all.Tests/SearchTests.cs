/*
 * Checks map search on the main page and the incidents page through the Phone host, which takes
 * text commands and pumps the UI until a condition holds. It also checks how SearchManager reports
 * results and failures. The failure tests go through Capture, which swaps MessageBox.Handler and
 * subscribes to SearchManager.Instance.FinishedSearch around the search, then undoes both in
 * finally, because both are process-wide. The last test feeds responses straight into
 * SearchManager's private completion handler through reflection, with no server round trip.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls.Maps;
using PhoneHost;
using traffic4all.Controller;
using traffic4all.Dorvadex.Common;
using traffic4all.Pages;
using traffic4all.SearchServiceReference;
using Xunit;

namespace traffic4all.Tests
{
    public class SearchTests
    {
        /// <summary>
        /// Upper bound for each PumpUntil; a false return fails the surrounding Assert.True instead
        /// of hanging.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        [Fact]
        public void MainPageSearchMovesTheMapUntilPosition()
        {
            Phone phone = TestPhone.Start();
            Map map = (Map)phone.Page.FindName("m_mapObject");
            phone.Command("tap search");
            phone.Command("type SearchTextBox new york");
            phone.Command("tap SearchRectangle");

            // 40.6975 is the latitude the "new york" result centres the map on; the 0.001
            // tolerance absorbs floating error in TargetCenter.
            Assert.True(phone.PumpUntil(() => Math.Abs(map.TargetCenter.Latitude - 40.6975) < 0.001, Timeout));
            // A GPS fix arriving in search mode must not move the map: after a second the target
            // is still the search result, to three decimals.
            phone.Command("gps 49.80,9.95");
            phone.Command("wait 1");
            Assert.Equal(40.6975, map.TargetCenter.Latitude, 3);
            Assert.Equal(-73.97975, map.TargetCenter.Longitude, 3);

            phone.Command("tap CancelSearchImage");
            Assert.Equal(Visibility.Collapsed, ((UIElement)phone.Page.FindName("SearchPanel")).Visibility);
            // Tapping position leaves search mode, after which the earlier fix at 49.80 may
            // recentre the map.
            phone.Command("tap position");
            Assert.False(TrafficClient.Instance.isSearchMode);
            Assert.True(phone.PumpUntil(() => Math.Abs(map.TargetCenter.Latitude - 49.80) < 0.001, Timeout));
            phone.Command("quit");
        }

        [Fact]
        public void IncidentsPageSearchListsTheIncidentsAroundThePlace()
        {
            Phone phone = TestPhone.Start();
            // Centres the main map away from the searched place; the screen checks below expect
            // one incident name from around the found place and not one from this area.
            phone.Command("map m_mapObject center 49.70,9.80");
            phone.Command("tap incidents");
            Assert.IsType<IncidentsPage>(phone.Page);
            phone.Command("tap search");
            phone.Command("type SearchTextBox new york");
            phone.Command("tap SearchRectangle");

            TextBlock title = (TextBlock)phone.Page.FindName("IncidentsTextblock");
            ListBox list = (ListBox)phone.Page.FindName("MainListBox");
            // Both must hold: the title shows the found place's full name, and the list has at
            // least one item.
            Assert.True(phone.PumpUntil(() => title.Text == "New York, NY, United States" && list.Items.Count > 0, Timeout));
            string screen = phone.Screen();
            Assert.Contains("HudsonCommuter", screen);
            Assert.DoesNotContain("Kiliansbruecke", screen);
            phone.Command("tap CancelRectangle");
            Assert.Equal(Visibility.Collapsed, ((UIElement)phone.Page.FindName("SearchBorder")).Visibility);
            // Choosing the current GPS position ends the search; back returns to the main page,
            // where the new fix must recentre the map.
            phone.Command("tap " + StringResource.TXT_CURRENT_GPSPOS);
            phone.Command("back");
            phone.Command("gps 49.80,9.95");
            Map map = (Map)phone.Page.FindName("m_mapObject");
            Assert.True(phone.PumpUntil(() => Math.Abs(map.TargetCenter.Latitude - 49.80) < 0.001, Timeout));
            phone.Command("quit");
        }

        [Fact]
        public void UnknownPlaceShowsNothingFound()
        {
            // Filled by the FinishedSearch handler that Capture installs; the pump waits on its
            // count.
            List<int> codes = new List<int>();
            List<string> messages = Capture(phone =>
            {
                phone.Command("type SearchTextBox atlantis");
                phone.Command("enter SearchTextBox");
                Assert.True(phone.PumpUntil(() => codes.Count > 0, Timeout));
                // The extra half second lets a second completion or message box arrive before the
                // handler is removed, so the exact-list assertion below catches duplicates.
                phone.Command("wait 0.5");
            }, codes);

            Assert.Equal(new[] { (int)SearchManager.SearchResultCode.SEARCH_NO_RESULTS }, codes);
            Assert.Contains(StringResource.TXT_WIDGET_ERROR_CODE_6, messages);
        }

        [Fact]
        public void SearchWithTheServerDownReportsTheNetworkError()
        {
            List<int> codes = new List<int>();
            List<string> messages = Capture(phone =>
            {
                phone.Command("type SearchTextBox munich");
                // With the shared server stopped, the search fails at the network. The finally
                // restarts it because every later test uses the same server.
                TestPhone.Server.Stop();
                try
                {
                    phone.Command("enter SearchTextBox");
                    Assert.True(phone.PumpUntil(() => codes.Count > 0, Timeout));
                    phone.Command("wait 0.5");
                }
                finally
                {
                    TestPhone.Server.Start();
                }
            }, codes);

            Assert.Equal(new[] { (int)SearchManager.SearchResultCode.SEARCH_FAILED }, codes);
            // The failure must also clear SearchManager's in-progress state.
            Assert.False(SearchManager.Instance.SearchInProgress());
            Assert.Contains(StringResource.TXT_ALERT_NO_NETWORK_01, messages);
        }

        [Fact]
        public void NoResultSetsAndOtherSourcesFailAndKeepTheLastResult()
        {
            List<int> codes = new List<int>();
            SearchFinishedHandler handler = code => codes.Add(code);
            // Snapshot of the stored result; neither completion below may replace it.
            GeocodeResult last = SearchManager.Instance.GetLastBingSearchResult();
            SearchManager.Instance.FinishedSearch += handler;
            try
            {
                // An empty ResultSets array.
                Complete(new SearchResultSet[0]);
                // A set whose SearchRegion Source is "MapView" is reported with the same code, and
                // its GeocodeLocation must not be stored.
                Complete(new[] { new SearchResultSet { SearchRegion = new SearchRegion { Source = "MapView", GeocodeLocation = new GeocodeResult { DisplayName = "elsewhere" } } } });
            }
            finally
            {
                SearchManager.Instance.FinishedSearch -= handler;
            }

            // Both completions report code 2, checked as a raw number.
            Assert.Equal(new[] { 2, 2 }, codes);
            Assert.Same(last, SearchManager.Instance.GetLastBingSearchResult());
        }

        /// <summary>Runs a MainPage search with the search panel open; returns the message boxes shown.</summary>
        private static List<string> Capture(Action<Phone> search, List<int> codes)
        {
            List<string> messages = new List<string>();
            // Saved so finally can restore it; otherwise later tests would keep collecting into
            // this list.
            Func<string, string, MessageBoxButton, MessageBoxResult> before = MessageBox.Handler;
            SearchFinishedHandler handler = code => codes.Add(code);
            MessageBox.Handler = (text, caption, button) => { messages.Add(text); return MessageBoxResult.OK; };
            // Starting after the swap means message boxes shown during startup are captured too.
            Phone phone = TestPhone.Start();
            SearchManager.Instance.FinishedSearch += handler;
            try
            {
                // Opens the search panel, so the search action only has to type and submit.
                phone.Command("tap search");
                search(phone);
            }
            finally
            {
                SearchManager.Instance.FinishedSearch -= handler;
                MessageBox.Handler = before;
            }
            // Runs after the handlers are restored, so boxes shown while quitting go to the
            // earlier handler.
            phone.Command("quit");
            return messages;
        }

        /// <summary>Hands a service response to SearchManager as its client's SearchCompleted does.</summary>
        private static void Complete(SearchResultSet[] sets)
        {
            // The object array is the generated event args' results slot, with the SearchResponse
            // first; the remaining arguments are no error, not cancelled and no user state.
            SearchCompletedEventArgs e = new SearchCompletedEventArgs(new object[] { new SearchResponse { ResultSets = sets } }, null, false, null);
            // The sender is null; only the event args carry the response.
            typeof(SearchManager).GetMethod("myBingSearchRequest_SearchCompleted", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(SearchManager.Instance, new object[] { null, e });
        }
    }
}
