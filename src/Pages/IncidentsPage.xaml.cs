/*
 * Lists traffic incidents around the device, or around the last geocoded search result, and runs
 * two ad banners on the same page. OnNavigatedTo subscribes to TrafficClient events and restores
 * the search bar from the page State. It then asks for an incident update, or, when TryLogin
 * fails, waits for the login event. Incident events are turned into IncidentListItem rows by
 * PopulateIncidentsTable, and each success or failure arms a one-shot 60-second timer for the next
 * request. OnNavigatedFrom removes every subscription, disposes both timers and saves the State.
 * Work is posted through Dispatcher.BeginInvoke because timer callbacks run on thread-pool
 * threads.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Diagnostics;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Advertising;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using SOMAWP7;
using traffic4all.Controller;
using traffic4all.DebugCode;
using traffic4all.Dorvadex;
using traffic4all.Dorvadex.Common;
using traffic4all.Dorvadex.Requests;
using traffic4all.SearchServiceReference;

namespace traffic4all.Pages
{
    public partial class IncidentsPage : PhoneApplicationPage
    {
        // Soma AdSmaatoControl Settings ===========================================      
        private bool bTrial = true;

        #region Ads
        /// <summary>
        /// One-shot timer that delays the start of ad handling; it is armed by setWaitForShowingAds
        /// and disposed in CleanUpAdsTimers.
        /// </summary>
        private Timer timerStart;
        private TimerCallback timercbStart;
        /// <summary>
        /// sB1 slides the Microsoft ad banner from offset 0 to 480 and sB2 slides it back. Both are
        /// built once, in the first trial run of SubscribeToW7Ads.
        /// </summary>
        Storyboard sB1;
        DoubleAnimation dA1;
        Storyboard sB2;
        DoubleAnimation dA2;
        /// <summary>
        /// Shared duration of both slide animations, set to 1500 ms.
        /// </summary>
        TimeSpan tSpanOff;
        /// <summary>
        /// Projection given to the Microsoft ad control so that the storyboards can animate its
        /// GlobalOffsetY.
        /// </summary>
        private PlaneProjection pp1 = new PlaneProjection();
        /// <summary>
        /// Location watcher that feeds one position fix to the Microsoft ad control.
        /// SubscribeToW7Ads creates it and UnsubscribeFromW7Ads disposes it.
        /// </summary>
        private GeoCoordinateWatcher gcw;
        /// <summary>
        /// True while the Microsoft ad is considered shown. NewSmaatoAdAvailable reads it to decide
        /// whether the Smaato banner may appear.
        /// </summary>
        bool bWP7AdsAvailable = false;
        /// <summary>
        /// Stays true until the storyboards are built, so they are built only once per page
        /// instance. setWP7AdsVisible also clears it.
        /// </summary>
        private bool bFirstRun = true;
        /// <summary>
        /// Selects which storyboard setWP7AdsVisible starts next. sB1_Completed also reads it to
        /// chain sB2 after sB1.
        /// </summary>
        private bool bRiseWP7Ads;
        #endregion

        // Search controller
        SearchManager searchController;
        /// <summary>
        /// Handler delegates are kept in fields so that the instance added on navigation is the
        /// same one removed on leaving.
        /// </summary>
        SearchFinishedHandler searchHandler;
        Dorvadex.Common.TrafficClient.IncidentInRadiusListUpdated incidentInRadiusListUpdatedEvent;
        Dorvadex.Common.TrafficClient.LoginSuccessFull loginSuccessFullEvent;
        Dorvadex.Common.TrafficClient.IncidentInRadiusRequestFailed incidentsInRadiusRequestFailedEvent;
        /// <summary>
        /// One-shot timer that triggers the next incident request. It is recreated after
        /// CleanupTimer has set it to null.
        /// </summary>
        private Timer timer;
        private TimerCallback timercb;

        /// <summary>
        /// Rows bound to MainListBox. It stays null until PopulateIncidentsTable first runs, and
        /// OnNavigatedTo uses that null to decide whether a fresh fetch is needed.
        /// </summary>
        private List<IncidentListItem> incidentList;

        public IncidentsPage()
        {
            // The controls and the application bar must exist before InitializeAppBar localises
            // the button texts.
            InitializeComponent();

            InitializeAppBar();

            // Posted to the dispatcher so that ad start-up begins after construction has finished.
            // The 3000 ms delay is applied only once the network is available.
            Dispatcher.BeginInvoke(() => setWaitForShowingAds(3000));
        }

        /// <summary>
        /// Sets the localised texts of the three application bar buttons by index: 0 is search, 1
        /// is current GPS position, 2 is refresh. Any button that is not an
        /// ApplicationBarIconButton is skipped.
        /// </summary>
        private void InitializeAppBar()
        {
            if (base.ApplicationBar != null)
            {
                base.ApplicationBar.BackgroundColor = (Color)App.Current.Resources["PhoneBackgroundColor"];

                ApplicationBarIconButton btn = base.ApplicationBar.Buttons[0] as ApplicationBarIconButton;
                if (btn != null)
                {
                    btn.Text = StringResource.TXT_WIDGET_SEARCH;
                }
                btn = base.ApplicationBar.Buttons[1] as ApplicationBarIconButton;
                if (btn != null)
                {
                    btn.Text = StringResource.TXT_CURRENT_GPSPOS;
                }
                btn = base.ApplicationBar.Buttons[2] as ApplicationBarIconButton;
                if (btn != null)
                {
                    btn.Text = StringResource.TXT_REFRESH;
                }
            }
        }

        /// <summary>
        /// The title follows TrafficClient's shared search state, so it stays correct when another
        /// page has changed that state.
        /// </summary>
        private void UpdatePageTitle()
        {
            if (TrafficClient.Instance.isSearchMode == false)
            {
                IncidentsTextblock.Text = StringResource.TXT_INCIDENTS_AROUND_YOU;
            }
            else
            {
                IncidentsTextblock.Text = TrafficClient.Instance.lastSearchName;
            }
        }

        /// <summary>
        /// Only the waiting state shows the progress bar. Hiding it is left to
        /// OnMainListBox_IsEnableChanged, which reacts when the list is enabled again.
        /// </summary>
        private void HandleWaiting(bool bWait)
        {
            if (bWait == true)
            {
                MainListBox.IsEnabled = false;
                poiOnRoutePerformanceProgressBar.Visibility = Visibility.Visible;
                poiOnRoutePerformanceProgressBar.IsIndeterminate = true;
            }
            else
            {
                MainListBox.IsEnabled = true;
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The Smaato banner starts hidden and is shown only after NewSmaatoAdAvailable reports
            // an ad.
            AdSmaatoControl.Visibility = Visibility.Collapsed;

            // My subscriptions to events.
            SubscribeToEvents();

            // Populate incident table in case it is filled already.
            Dispatcher.BeginInvoke(() => PopulateIncidentsTable());

            // Init search panel and load last search string.
            InitSearchPanel();

            // Runs before LoadLastState, so the title reflects TrafficClient's search mode even
            // while the restored search text is being set.
            UpdatePageTitle();

            // load last state
            LoadLastState();

            // When TryLogin returns false, the incident request is deferred until
            // OnLoginSuccessFullEvent reports the login result.
            if (TrafficClient.Instance.TryLogin() == true)
            {
                // Fill list with incidents on current position if list not yet filled.
                if (incidentList == null)
                {
                    // A first visit has no rows yet, so it fetches at once. A return visit keeps
                    // its rows and only re-arms the periodic refresh.
                    Dispatcher.BeginInvoke(() => ForceIncidentsUpdate());
                }
                else
                {
                    // The refresh timer was disposed on leaving; schedule the next update again.
                    ScheduleDorvadexDataUpdate(60000);
                }
            }
            else
            {
                // force login action
                Dispatcher.BeginInvoke(() => HandleWaiting(true));
                // The ad set-up below is skipped on this path. The constructor's delayed ad start
                // still runs.
                return;
            }

            // Init start values for ad banners.
            InitStartValuesForAds();

            // Subscribe to smaato events.
            SubscribeToAdSmaatoEvents();

            // Subscribe to Windows Phone 7 ads.
            SubscribeToW7Ads();
        }

        /// <summary>
        /// Mirrors OnNavigatedTo: handlers are removed so that the singletons stop calling into
        /// this page, and the timers are disposed so that no refresh fires while it is not shown.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            UnsubscribeFromAdSmaatoEvents();
            UnsubscribeFromW7Ads();

            UnsubscribeFromEvents();

            CleanupSearchPanel();

            CleanupTimer();

            CleanUpAdsTimers();

            // save last state
            SaveLastState();
        }

        /// <summary>
        /// Restores the search bar from the page State dictionary, which keeps its values across
        /// tombstoning.
        /// </summary>
        private void LoadLastState()
        {
            object isSearchBarOpen = false;
            object searchStr = "";

            isSearchBarOpen = false;
            // The bool cast runs only after TryGetValue has succeeded, so a missing key never
            // reaches it.
            if ((State.TryGetValue("SearchBarOpen", out isSearchBarOpen) == true) && (bool)isSearchBarOpen)
            {
                Dispatcher.BeginInvoke(() => ShowSearchPanel());
            }

            if (State.TryGetValue("SearchValue", out searchStr) == true)
            {
                // A search value held by TrafficClient wins over the text saved in the page State.
                // An empty saved text leaves the box unchanged.
                if ((TrafficClient.Instance.lastSearchValue != null) &&
                    (TrafficClient.Instance.lastSearchValue.Length > 0))
                {
                    SearchTextBox.Text = TrafficClient.Instance.lastSearchValue;
                }
                else if (((string)searchStr).Length > 0)
                {
                    SearchTextBox.Text = (string)searchStr;
                }

                // Puts the caret after the restored text.
                SearchTextBox.SelectionStart = SearchTextBox.Text.Length;
            }

            isSearchBarOpen = false;
            // Focusing the box reopens the on-screen keyboard when it was open on leaving.
            if ((State.TryGetValue("SearchBarKeyboardOpen", out isSearchBarOpen) == true) && (bool)isSearchBarOpen)
            {
                SearchTextBox.Focus();
            }
        }

        private void SaveLastState()
        {
            // The focused element is read before any State is written, to record whether the
            // search box had the keyboard.
            object focusedElement = FocusManager.GetFocusedElement();

            State["SearchBarOpen"] = (SearchBorder.Visibility == Visibility.Visible);
            bool bFocused = SearchTextBox.Equals(focusedElement);
            State["SearchBarKeyboardOpen"] = bFocused;
            State["SearchValue"] = SearchTextBox.Text;
        }

        private void InitSearchPanel()
        {
            // The SearchManager is a shared instance, so the handler must be removed again in
            // CleanupSearchPanel.
            searchController = SearchManager.Instance;

            if (searchHandler == null)
            {
                // The delegate is created once and reused, so the -= in CleanupSearchPanel removes
                // the same instance that was added.
                searchHandler = new SearchFinishedHandler(OnFinishedSearch);
            }
            searchController.FinishedSearch += searchHandler;
        }

        private void CleanupSearchPanel()
        {
            if ((searchController != null) &&
                (searchHandler != null))
            {
                searchController.FinishedSearch -= searchHandler;
            }
        }

        private void OnSearchRectangle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Dispatcher.BeginInvoke(() => DoSearch());
        }

        /// <summary>
        /// Starts a geocoding search for the typed text unless the box is empty or a search is
        /// already running. The outcome comes back through OnFinishedSearch.
        /// </summary>
        private void DoSearch()
        {

            if (SearchTextBox.Text.Length > 0)
            {
                if (searchController.SearchInProgress() == false)
                {
                    Dispatcher.BeginInvoke(() => HandleWaiting(true));
                    try
                    {
                        string searchString = SearchTextBox.Text;
                        // Add city, state if missing.
                        searchString = TrafficClient.Instance.decorateSearchString(searchString);

                        // The search call is posted after HandleWaiting, so the list is disabled
                        // first.
                        Dispatcher.BeginInvoke(() => searchController.ExecuteBingSearch(searchString, "YOUR_BING_MAPS_KEY"));
                    }
                    catch { }
                }
            }
        }

        private void OnSearchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter starts the same search as tapping the search rectangle; an empty box is
            // ignored here as well.
            if (e.Key == Key.Enter)
            {
                if (SearchTextBox.Text.Length > 0)
                {
                    Dispatcher.BeginInvoke(() => DoSearch());
                }
            }
        }

        private void OnCancelRectangle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            HideSearchPanel();
        }

        private void HideSearchPanel()
        {
            if (SearchBorder.Visibility == Visibility.Visible)
            {
                SearchBorder.Visibility = Visibility.Collapsed;
            }
        }

        private void ApplicationBarDoneBtn_Click(object sender, EventArgs e)
        {
            ShowSearchPanel();
        }

        /// <summary>
        /// Pre-fills the box with the last search, selects all of it so typing replaces it, and
        /// focuses it.
        /// </summary>
        private void ShowSearchPanel()
        {
            // Offer last search value
            if ((TrafficClient.Instance.lastSearchValue != null) && (TrafficClient.Instance.lastSearchValue.Length > 0))
            {
                SearchTextBox.Text = TrafficClient.Instance.lastSearchValue;
            }
            SearchTextBox.SelectionStart = 0;
            SearchTextBox.SelectionLength = SearchTextBox.Text.Length;

            SearchTextBox.Focus();
            SearchBorder.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Maps the SearchManager result code to the UI. Success stores the result and refreshes,
        /// no results shows one message, and any other code shows the server error message.
        /// </summary>
        private void OnFinishedSearch(int iSearchType)
        {
            if (iSearchType == (int)SearchManager.SearchResultCode.SEARCH_SUCCESS)
            {
                Dispatcher.BeginInvoke(() => SearchSuccess());
                // Moves focus back to the page, which closes the on-screen keyboard after a
                // successful search.
                Dispatcher.BeginInvoke(() => this.Focus());
            }
            else if (iSearchType == (int)SearchManager.SearchResultCode.SEARCH_NO_RESULTS)
            {
                // Waiting ends here because no incident request follows a failed search.
                Dispatcher.BeginInvoke(() => HandleWaiting(false));
                Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show(StringResource.TXT_WIDGET_ERROR_CODE_6);
                });
            }
            else
            {
                Dispatcher.BeginInvoke(() => HandleWaiting(false));
                Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show(StringResource.TXT_SERVER_ERROR2);
                });
            }
        }

        /// <summary>
        /// Reads the last geocode result and stores its display name and best view in
        /// TrafficClient. Search mode and the map-update flag are set, so the page title and other
        /// pages follow the search area.
        /// </summary>
        public void SearchSuccess()
        {
            // SearchManager keeps the result; this method only reads it after a success code.
            GeocodeResult searchResult = searchController.GetLastBingSearchResult();

            TrafficClient.Instance.isSearchMode = true;
            TrafficClient.Instance.needsMapUpdate = true;
            // The raw box text is kept rather than the decorated search string, so the search bar
            // shows what the user typed.
            TrafficClient.Instance.lastSearchValue = SearchTextBox.Text;
            TrafficClient.Instance.lastSearchName = searchResult.DisplayName;
            TrafficClient.Instance.lastSearchRect = searchResult.BestView;

            // Update name in page title.
            IncidentsTextblock.Text = searchResult.DisplayName;

            // Update fake position, required to calculate right distance to incidents and download
            // incidents requested through search result.
            TrafficClient.Instance.SetArea((LocationRect)searchResult.BestView, 600.0);

            // Fetches incidents for the area just set through SetArea.
            Dispatcher.BeginInvoke(() => ForceIncidentsUpdate());
        }

        /// <summary>
        /// Attaches the three TrafficClient handlers. It runs on every navigation to the page and
        /// is balanced by UnsubscribeFromEvents on leaving.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (incidentInRadiusListUpdatedEvent == null)
            {
                incidentInRadiusListUpdatedEvent = OnIncidentsInRadiusReceivedEvent;
            }
            TrafficClient.Instance.IncidentInRadiusListUpdatedEvent += incidentInRadiusListUpdatedEvent;

            if (loginSuccessFullEvent == null)
            {
                loginSuccessFullEvent = OnLoginSuccessFullEvent;
            }
            TrafficClient.Instance.LoginSuccessFullEvent += loginSuccessFullEvent;

            if (incidentsInRadiusRequestFailedEvent == null)
            {
                incidentsInRadiusRequestFailedEvent = OnIncidentsInRadiusRequestFailedEvent;
            }
            TrafficClient.Instance.IncidentInRadiusRequestFailedEvent += incidentsInRadiusRequestFailedEvent;
        }

        /// <summary>
        /// Each -= removes the cached delegate instance that SubscribeToEvents added.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            if (incidentInRadiusListUpdatedEvent != null)
            {
                TrafficClient.Instance.IncidentInRadiusListUpdatedEvent -= incidentInRadiusListUpdatedEvent;
            }

            if (incidentsInRadiusRequestFailedEvent != null)
            {
                TrafficClient.Instance.IncidentInRadiusRequestFailedEvent -= incidentsInRadiusRequestFailedEvent;
            }

            if (loginSuccessFullEvent != null)
            {
                TrafficClient.Instance.LoginSuccessFullEvent -= loginSuccessFullEvent;
            }
        }

        /// <summary>
        /// Incidents arrived: the list is rebuilt from TrafficClient.IncidentsInRadiusList and the
        /// next refresh is armed.
        /// </summary>
        private void OnIncidentsInRadiusReceivedEvent()
        {
            Dispatcher.BeginInvoke(() => HandleWaiting(false));
            MnLogger.Instance.Log("IncidentsPage: trafficClient_IncidentsInRadiusReceivedEvent\n", MnLogger.Level.LEVEL_ALL);
            // PopulateIncidentsTable also calls HandleWaiting(false), so the list is enabled even
            // if the earlier post runs first.
            Dispatcher.BeginInvoke(() => PopulateIncidentsTable());

            // Must schedule new incident update requests here. 
            // Otherwise we kill the request while loading is still going on.
            Dispatcher.BeginInvoke(() => ScheduleDorvadexDataUpdate(60000));
        }

        /// <summary>
        /// The failure code, not the message from the server, selects the text shown in the list.
        /// </summary>
        private void OnIncidentsInRadiusRequestFailedEvent(HttpErrorCode code, string msg)
        {
            Dispatcher.BeginInvoke(() => ShowErrorInListBox(code, StringResource.TXT_SERVER_ERROR2));
            Dispatcher.BeginInvoke(() => HandleWaiting(false));

            // Must schedule new incident update requests here. 
            // Otherwise we kill the request while loading is still going on.
            Dispatcher.BeginInvoke(() => ScheduleDorvadexDataUpdate(60000));
        }

        /// <summary>
        /// One event reports both outcomes, so IsLoggedIn decides whether to show an error or
        /// request incidents.
        /// </summary>
        private void OnLoginSuccessFullEvent(HttpErrorCode code, string msg)
        {
            // either login was successfull, or login failed.
            if (TrafficClient.Instance.IsLoggedIn() == false)
            {
                // A failed login arms no refresh timer. The list shows the error until the user
                // refreshes or searches.
                Dispatcher.BeginInvoke(() => ShowErrorInListBox(code, StringResource.TXT_SERVER_ERROR2));
                Dispatcher.BeginInvoke(() => HandleWaiting(false));
            }
            else
            {
                // execute incident in radius request for current position or search result
                Dispatcher.BeginInvoke(() => ForceIncidentsUpdate());
            }
        }

        /// <summary>
        /// Clears the list binding and asks TrafficClient for incidents at its current location or
        /// search area. The reply comes back through the incident events.
        /// </summary>
        private void ForceIncidentsUpdate()
        {
            // Posted rather than called, so the list is disabled on a later dispatcher pass; the
            // binding is already cleared below.
            Dispatcher.BeginInvoke(() => HandleWaiting(true));

            if (MainListBox.Items.Count > 0)
            {
                // Scrolls to the top before the rows are removed, so the new list starts at its
                // first item.
                MainListBox.ScrollIntoView(MainListBox.Items[0]);
            }

            // Lock both lists (listbox and basic TrafficClient.Instance list) until Incidents have been fetched from server.
            MainListBox.ItemsSource = null;

            // request for current position, this function fetches incidents from server
            TrafficClient.Instance.ForceUpdateIncidentsInRadius();
        }

        /// <summary>
        /// Leaves search mode and returns the list and title to the device position. Outside search
        /// mode only the map-update flag is set.
        /// </summary>
        private void CenterMap()
        {
            SearchBorder.Visibility = Visibility.Collapsed;

            // Delete last search / map center
            if (TrafficClient.Instance.isSearchMode == true)
            {
                TrafficClient.Instance.isSearchMode = false;

                Dispatcher.BeginInvoke(() => HandleWaiting(true));

                UpdatePageTitle();

                // The new request follows the reset of isSearchMode, so TrafficClient uses the
                // device position again.
                Dispatcher.BeginInvoke(() => ForceIncidentsUpdate());
            }
            // Set on both paths, so the map is re-centred even when no search was active.
            TrafficClient.Instance.needsMapUpdate = true;
        }

        private void OnAppBarCenter_Click(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(() => CenterMap());
        }

        private void OnAppBarRefresh_Click(object sender, EventArgs e)
        {
            if (MainListBox.Items.Count > 0)
            {
                MainListBox.ScrollIntoView(MainListBox.Items[0]);
            }
            Dispatcher.BeginInvoke(() => ForceIncidentsUpdate());
        }

        /// <summary>
        /// Runs on a thread-pool thread when the refresh timer fires, so the update is posted to
        /// the UI dispatcher.
        /// </summary>
        private void OnTimerFetchDataCallback(object obj)
        {
            Dispatcher.BeginInvoke(() => ForceIncidentsUpdate());
        }

        /// <summary>
        /// Arms the refresh timer for a single run after timeout ms, since the period is
        /// Timeout.Infinite. An existing timer is reset with Change instead of being created again,
        /// so at most one refresh is pending.
        /// </summary>
        private void ScheduleDorvadexDataUpdate(int timeout)
        {
            timercb = new TimerCallback(this.OnTimerFetchDataCallback);

            if (timer == null)
            {
                timer = new Timer(timercb, null, timeout, Timeout.Infinite);
            }
            else
            {
                timer.Change(timeout, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Disposing the timer and setting it to null makes ScheduleDorvadexDataUpdate build a new
        /// one on the next visit.
        /// </summary>
        private void CleanupTimer()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// Rounds to the nearest multiple of ten. For example, 347 gives 34.7, which rounds to 35
        /// and becomes 350. Math.Round rounds half to even, so 345 gives 34.5, which rounds to 34
        /// and becomes 340.
        /// </summary>
        private static int roundToDecades(double value)
        {
            return ((int)Math.Round(value / 10.0, 0) * 10);
        }

        /// <summary>
        /// Formats a distance given in metres. The region decides metric or US units, and an
        /// explicit unit setting overrides the region.
        /// </summary>
        private string GetDistanceString(double distance)
        {
            string strDistance = "";
            bool bConvertToUS = true;
            if (RegionInfo.CurrentRegion.IsMetric == true)
            {
                bConvertToUS = false;
            }

            if (App.AppStates.SettingsUnit == (int)Settings.States.DistanceUnitSetting.UNIT_KILOMETERS )
            {
                bConvertToUS = false;
            }
            else if (App.AppStates.SettingsUnit == (int)Settings.States.DistanceUnitSetting.UNIT_MILES )
            {
                bConvertToUS = true;
            }

            if (bConvertToUS == false)
            {
                // Metric example: 347 m is shown through TXT_METERS_AWAY as 350. 1500 m is shown
                // through TXT_KM_AWAY as 1.5.
                if (distance < 1000)
                {
                    strDistance += string.Format(StringResource.TXT_METERS_AWAY, roundToDecades(distance));
                }
                else
                {
                    strDistance += string.Format(StringResource.TXT_KM_AWAY, (distance / 1000.0));
                }
            }
            else
            {
                // US example: 500 m is about 546.8 yards, below 600, so it is shown as 550 yards.
                // 1000 m is about 1093.6 yards, so it is shown as about 0.62 miles.
                double yards = (distance * 1.0936133);
                double miles = (distance * 0.000621371192);

                // The 600-yard switch is about 549 m, so the yard range is shorter than the metre
                // range.
                if (yards < 600)
                {
                    strDistance += string.Format(StringResource.TXT_YARDS_AWAY, roundToDecades(yards));
                }
                else
                {
                    strDistance += string.Format(StringResource.TXT_MILES_AWAY, miles);
                }
            }
            return strDistance;
        }

        /// <summary>
        /// Turns an incident start time into whole days, hours or minutes ago. For example, 90
        /// minutes shows 1 hour and 30 hours shows 1 day. The cast truncates toward zero.
        /// </summary>
        private string GetTimeAgoString(DateTime createDate)
        {
            string strTimeAgo = "";
            // DateTime.Now is compared directly with startTime, so both must be in local time for
            // the result to be correct.
            TimeSpan timeAgo = DateTime.Now - createDate;

            // Onces can get -0.01 Seconds. Just to be sure that we get no neagtive time string.
            if (timeAgo.Ticks < 0)
            {
                timeAgo = new TimeSpan(0);
            }

            // The 24-hour test comes first, so a start exactly one day ago shows 1 day and not 24
            // hours.
            if (timeAgo.TotalHours >= 24)
            {
                strTimeAgo += string.Format(StringResource.TXT_DAYS_AGO, (int)timeAgo.TotalDays);
            }
            else if (timeAgo.TotalMinutes >= 60)
            {
                strTimeAgo += string.Format(StringResource.TXT_HOURS_AGO, (int)timeAgo.TotalHours);
            }
            else
            {
                strTimeAgo += string.Format(StringResource.TXT_MINS_AGO, (int)timeAgo.TotalMinutes);
            }

            return strTimeAgo;
        }

        /// <summary>
        /// Rebuilds the rows from TrafficClient.IncidentsInRadiusList. Each row gets a distance and
        /// age line, an accuracy label, the display name and a type icon, and the rows are sorted
        /// with IncidentListItem.CompareByDistance. An empty list shows a no-incidents message that
        /// depends on search mode.
        /// </summary>
        private void PopulateIncidentsTable()
        {
            // A new list object is made on every call, so the list box never keeps the list it was
            // bound to before.
            incidentList = new List<IncidentListItem>();
            List<IncidentObject> TrafficClient_list = TrafficClient.Instance.IncidentsInRadiusList;

            if (TrafficClient.Instance.IncidentsInRadiusList.Count > 0)
            {
                for (int i = 0; i < TrafficClient_list.Count; i++)
                {
                    IncidentListItem pushpin = new IncidentListItem();

                    if (pushpin != null)
                    {
                        pushpin.obj = TrafficClient_list[i];
                        pushpin.shortDesc = TrafficClient_list[i].shortDesc;

                        pushpin.firstLine = "";

                        // Distance in Meters
                        double distanceInMeters = TrafficClient.Instance.mapLocation.GetDistanceTo(pushpin.obj.coordinate);
                        pushpin.Distance = distanceInMeters;
                        // The first line reads as distance, a slash, then age, for example 350 m
                        // away / 5 mins ago, in the format given by the string resources.
                        pushpin.firstLine += GetDistanceString(distanceInMeters);


                        pushpin.firstLine += " / ";

                        // Time string
                        pushpin.firstLine += GetTimeAgoString(TrafficClient_list[i].startTime);

                        // set Accuracy string
                        string strAccuracy = "";
                        // Any accuracy value that is not listed, including null, is shown as
                        // Untrustworthy.
                        switch (pushpin.obj.accuracy)
                        {
                            case "Questionable":
                                strAccuracy = StringResource.Questionable;
                                break;
                            case "Neutral":
                                strAccuracy = StringResource.Neutral;
                                break;
                            case "Trusted":
                                strAccuracy = StringResource.Trusted;
                                break;
                            case "Authoritative":
                                strAccuracy = StringResource.Authoritative;
                                break;
                            case "Confirmed":
                                strAccuracy = StringResource.Confirmed;
                                break;
                            default:
                                strAccuracy = StringResource.Untrustworthy;
                                break;
                        }

                        pushpin.secondLine = strAccuracy;
                        pushpin.thirdLine = pushpin.obj.displayName;

                        // The type switch overwrites the shortDesc copied above. Unknown event
                        // types get the accident icon and text.
                        switch (pushpin.obj.eventType)
                        {
                            case IncidentTypes.ConstructionType:
                                pushpin.IconPath1 = ImageCache.Instance.getImage("Bitmap\\Incidents\\MapUgiConstruction.png");
                                pushpin.shortDesc = StringResource.TXT_TRAFFIC_CONSTRUCTION;
                                break;
                            case IncidentTypes.AccidentType:
                                pushpin.IconPath1 = ImageCache.Instance.getImage("Bitmap\\Incidents\\MapUgiAccident.png");
                                pushpin.shortDesc = StringResource.TXT_TRAFFIC_ACCIDENT;
                                break;
                            case IncidentTypes.EventType:
                                pushpin.IconPath1 = ImageCache.Instance.getImage("Bitmap\\Incidents\\MapUgiEvent.png");
                                pushpin.shortDesc = StringResource.TXT_TRAFFIC_EVENT_GATHERING;
                                break;
                            default:
                                pushpin.IconPath1 = ImageCache.Instance.getImage("Bitmap\\Incidents\\MapUgiAccident.png");
                                pushpin.shortDesc = StringResource.TXT_TRAFFIC_ACCIDENT;
                                break;
                        }
                    }
                    incidentList.Add(pushpin);
                }
                // Clearing ItemsSource before the sort and rebinding makes the list box rebuild
                // its items from the sorted list.
                MainListBox.ItemsSource = null;
                incidentList.Sort(IncidentListItem.CompareByDistance);
                MainListBox.ItemsSource = incidentList;
            }
            else
            {
                if (TrafficClient.Instance.isSearchMode == false)
                {
                    // HTTP_OK makes ShowErrorInListBox keep the message passed here instead of
                    // replacing it.
                    ShowErrorInListBox(HttpErrorCode.HTTP_OK, StringResource.TXT_NO_INCIDENTS_FOUND_AROUND_YOU);
                }
                else
                {
                    ShowErrorInListBox(HttpErrorCode.HTTP_OK, StringResource.TXT_NO_INCIDENTS_FOUND);
                }
            }

            // Called directly because this method already runs on the UI thread; enabling the list
            // is what hides the progress bar.
            HandleWaiting(false);
        }

        /// <summary>
        /// Opens the detail page for the tapped incident. Error rows have a null obj, so tapping
        /// them does nothing.
        /// </summary>
        private void OnMainListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex at the end raises this event again; this return ends that
            // second call.
            if (MainListBox.SelectedIndex == -1)
                return;

            try
            {
                ListBox senderList = (ListBox)sender;
                IncidentListItem item = (IncidentListItem)senderList.SelectedItem;

                if ((item != null) && (item.obj != null))
                {
                    // hand the selected incident over to the detail page
                    DetailedObjectAttributtes.Instance.Obj = item.obj;
                    // Navigation exceptions are swallowed, and the selection is cleared either way
                    // so the same row can be tapped again.
                    NavigationService.Navigate(new Uri("/Pages/IncidentDetailsPage.xaml", UriKind.Relative));
                }
            }
            catch { }

            // delete selection
            MainListBox.SelectedIndex = -1;
        }

        /// <summary>
        /// Counterpart of HandleWaiting: the progress bar is hidden and stopped only when the list
        /// becomes enabled.
        /// </summary>
        private void OnMainListBox_IsEnableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (MainListBox.IsEnabled == true)
            {
                poiOnRoutePerformanceProgressBar.Visibility = Visibility.Collapsed;
                poiOnRoutePerformanceProgressBar.IsIndeterminate = false;
            }
        }

        /// <summary>
        /// Replaces the list contents with one row that carries only an error text and no incident.
        /// A cancel code returns first, so the current rows stay in place.
        /// </summary>
        private void ShowErrorInListBox(HttpErrorCode code, string msg)
        {
            List<IncidentListItem> incidentListError = new List<IncidentListItem>();
            IncidentListItem pushPinObject = new IncidentListItem();

            // A cancel means a newer request replaced this one, so its failure must not overwrite
            // the newer result.
            if (code == HttpErrorCode.HTTP_ERROR_CANCEL)  // Cancel due to new request
            {
                return;
            }

            // For any code except HTTP_OK, the caller's message is replaced by a text chosen from
            // the code. A general error and an expired token both show the no-network alert, and
            // unknown codes show a generic error.
            if (code != HttpErrorCode.HTTP_OK)
            {
                if (code == HttpErrorCode.HTTP_ERROR_DORVADEX)
                {
                    msg = StringResource.TXT_SERVER_ERROR2;
                }
                else if (code == HttpErrorCode.HTTP_ERROR_GENERAL)
                {
                    msg = StringResource.TXT_ALERT_NO_NETWORK_01;
                }
                else if (code == HttpErrorCode.HTTP_ERROR_DORVADEX_TOKEN_EXPIRED)
                {
                    msg = StringResource.TXT_ALERT_NO_NETWORK_01;
                }
                else
                {
                    msg = StringResource.TXT_ERROR;
                }
            }
            pushPinObject.errorMsg = msg;
            pushPinObject.obj = null;
            pushPinObject.IconPath1 = null;

            incidentListError.Add(pushPinObject);
            MainListBox.ItemsSource = incidentListError;
        }

        #region WindowsPhone7Ads

        /// <summary>
        /// Called by timerStart on a thread-pool thread, so the ad set-up is posted to the UI
        /// dispatcher.
        /// </summary>
        public void startListeningForAds(object obj)
        {
            Dispatcher.BeginInvoke(() => InitAds());
        }

        public void InitAds()
        {
            // Trial state is read again here, so a build without trial never shows the Microsoft
            // ad.
            bTrial = DorvadexUtils.IsTrial();

            if (bTrial == true)
            {
                SubscribeToW7Ads();
            }
        }

        /// <summary>
        /// Arms timerStart once the network is available. While it is not, the method posts itself
        /// back to the dispatcher and checks again. The timeout applies only to the timer, not to
        /// those re-checks.
        /// </summary>
        public void setWaitForShowingAds(int timeout)
        {
            if (NetworkInterface.GetIsNetworkAvailable() == false)
            {
                Dispatcher.BeginInvoke(() => setWaitForShowingAds(3000));
            }
            else
            {
                timercbStart = new TimerCallback(this.startListeningForAds);

                if (timerStart == null)
                {
                    // One-shot timer: startListeningForAds runs once after the timeout, and a
                    // second call resets the same timer instead of adding another.
                    timerStart = new Timer(timercbStart, null, timeout, Timeout.Infinite);
                }
                else
                {
                    timerStart.Change(timeout, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Clears the Microsoft-ad flag on each navigation so that a Smaato ad may show until a
        /// Microsoft ad refreshes.
        /// </summary>
        public void InitStartValuesForAds()
        {
            bWP7AdsAvailable = false;
        }

        /// <summary>
        /// Configures the Smaato banner and starts it in trial builds, or keeps it hidden
        /// otherwise. It first removes its own handlers, so repeated navigations do not attach them
        /// twice.
        /// </summary>
        public void SubscribeToAdSmaatoEvents()
        {
            if (AdSmaatoControl == null)
            {
                return;
            }

            UnsubscribeFromAdSmaatoEvents();

            if (DorvadexUtils.IsTrial() == true)
            {
                AdSmaatoControl.Pub = traffic4all.Dorvadex.DorvadexUtils.sAdSmaatoPublisherID;
                AdSmaatoControl.Adspace = traffic4all.Dorvadex.DorvadexUtils.sAdSmaatoAdSpaceID;
                AdSmaatoControl.PopupAdDuration = traffic4all.Dorvadex.DorvadexUtils.iAdSmaatoPopupAdDuration;

                // Add the events
                AdSmaatoControl.NewAdAvailable += new SomaAdViewer.OnAdAvailable(NewSmaatoAdAvailable);
                AdSmaatoControl.AdError += new SomaAdViewer.OnAdError(SmatooAdError);

                // Soma AdSmaatoControl debug settings
                AdSmaatoControl.ShowErrors = traffic4all.Dorvadex.DorvadexUtils.bAdSmaatoAdShowErrors;
                AdSmaatoControl.Debug = traffic4all.Dorvadex.DorvadexUtils.bAdSmaatoAdDebugMode;

                // Publisher, ad space, handlers and debug flags are all set before StartAds, so
                // the first ad already reaches NewSmaatoAdAvailable.
                AdSmaatoControl.InitializeComponent();
                AdSmaatoControl.StartAds();
            }
            else
            {
                // UNREGISTERED VERSION: hide the SomaAdViewer
                AdSmaatoControl.Visibility = Visibility.Collapsed;
            }
        }

        private void UnsubscribeFromAdSmaatoEvents()
        {
            if (AdSmaatoControl == null)
            {
                return;
            }

            // Unregister to events here ...
            AdSmaatoControl.AdError -= new SomaAdViewer.OnAdError(this.SmatooAdError);
            // Removing a new delegate works because delegates to the same method on the same
            // object compare as equal.
            AdSmaatoControl.NewAdAvailable -= new SomaAdViewer.OnAdAvailable(this.NewSmaatoAdAvailable);
        }

        /// <summary>
        /// Removes the Microsoft ad handlers and disposes the location watcher. It runs on leaving
        /// and at the start of every SubscribeToW7Ads call.
        /// </summary>
        private void UnsubscribeFromW7Ads()
        {
            if (adMSControl == null)
            {
                return;
            }

            adMSControl.AdRefreshed -= new System.EventHandler(MicrosoftAdRefreshed);
            adMSControl.ErrorOccurred -= new System.EventHandler<AdErrorEventArgs>(MicrosoftAd_ErrorOccurred);
            // The ad's position watcher is released as well; SubscribeToW7Ads starts a new one.
            if (gcw != null)
            {
                gcw.PositionChanged -= new EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>>(gcw_PositionChanged);
                gcw.Dispose();
                gcw = null;
            }
        }

        /// <summary>
        /// Stops the watcher after its first fix, so the ad control gets one position per
        /// subscription and no continuous updates.
        /// </summary>
        void gcw_PositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            ((GeoCoordinateWatcher)sender).Stop();
            adMSControl.Latitude = e.Position.Location.Latitude;
            adMSControl.Longitude = e.Position.Location.Longitude;
        }

        /// <summary>
        /// In trial builds this hooks the Microsoft ad events, starts a location watcher, and on
        /// its first run makes the ad visible and builds the slide storyboards. It returns true
        /// only on that trial path. Otherwise it hides the ad and returns false.
        /// </summary>
        public bool SubscribeToW7Ads()
        {
            if (adMSControl == null)
            {
                return false;
            }


            // Clearing first keeps one set of handlers and one watcher, even though both
            // OnNavigatedTo and the delayed InitAds call this method.
            UnsubscribeFromW7Ads();

            if (DorvadexUtils.IsTrial() == true)
            {
                adMSControl.AdRefreshed += new System.EventHandler(MicrosoftAdRefreshed);
                adMSControl.ErrorOccurred += new System.EventHandler<AdErrorEventArgs>(MicrosoftAd_ErrorOccurred);

                gcw = new GeoCoordinateWatcher();
                gcw.Start();
                gcw.PositionChanged += new EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>>(gcw_PositionChanged);

                if (bFirstRun == true)
                {
                    adMSControl.IsAutoCollapseEnabled = true;
                    adMSControl.Visibility = System.Windows.Visibility.Visible;
                    bWP7AdsAvailable = true;

                    // The storyboards target this projection, so it must be attached before they
                    // run.
                    this.adMSControl.Projection = pp1;

                    // define storyboard
                    sB1 = new Storyboard();
                    dA1 = new DoubleAnimation();
                    sB2 = new Storyboard();
                    dA2 = new DoubleAnimation();

                    tSpanOff = new TimeSpan(0, 0, 0, 0, 1500);
                    dA1.Duration = tSpanOff;
                    dA1.From = 0;
                    // sB1 moves the banner 480 units down over 1.5 s, and sB2 brings it back from
                    // 480 to 0.
                    dA1.To = 480;
                    sB1.Children.Add(dA1);
                    Storyboard.SetTarget(dA1, pp1);
                    Storyboard.SetTargetProperty(dA1, new PropertyPath(PlaneProjection.GlobalOffsetYProperty));
                    sB1.Completed += new EventHandler(sB1_Completed);

                    dA2.Duration = tSpanOff;
                    dA2.From = 480;
                    dA2.To = 0;
                    sB2.Children.Add(dA2);
                    Storyboard.SetTarget(dA2, pp1);
                    Storyboard.SetTargetProperty(dA2, new PropertyPath(PlaneProjection.GlobalOffsetYProperty));
                    sB2.Completed += new EventHandler(sB2_Completed);

                    // Storyboards and handlers are created only once; later calls reuse them.
                    bFirstRun = false;
                }

                return true;
            }
            else
            {
                //stop showing ads
                if (adMSControl != null)
                {
                    adMSControl.Visibility = System.Windows.Visibility.Collapsed;
                    bWP7AdsAvailable = false;
                }
            }

            return false;
        }

        /// <summary>
        /// Shows the Microsoft ad and alternates the storyboards. The first call after the
        /// storyboards exist starts sB1, and later calls start sB2. If the storyboards have not
        /// been built yet, the call only clears bFirstRun.
        /// </summary>
        public void setWP7AdsVisible()
        {
            if (adMSControl != null)
            {
                adMSControl.Visibility = System.Windows.Visibility.Visible;
                bWP7AdsAvailable = true;

                if (bFirstRun == false)
                {
                    if (bRiseWP7Ads == false)
                    {
                        bRiseWP7Ads = true;
                        // sB1_Completed sees bRiseWP7Ads as true and chains sB2, so this call
                        // slides the banner down and back.
                        sB1.Begin();
                    }
                    else
                    {
                        sB2.Begin();
                    }
                }
                else
                {
                    bFirstRun = false;
                }
            }
        }

        /// <summary>
        /// The Smaato banner is shown only while no Microsoft ad is flagged as available, and it
        /// hides the Microsoft control when that control is visible. Otherwise the Smaato banner
        /// stays collapsed.
        /// </summary>
        private void NewSmaatoAdAvailable(object sender, EventArgs e)
        {
            if (!bWP7AdsAvailable)
            {
                if (adMSControl.Visibility == Visibility.Visible)
                {
                    adMSControl.Visibility = Visibility.Collapsed;
                }

                AdSmaatoControl.Visibility = Visibility.Visible;
            }
            else
            {
                AdSmaatoControl.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// On a Smaato error the page falls back to the Microsoft ad control.
        /// </summary>
        private void SmatooAdError(object sender, string ErrorCode, string ErrorDescription)
        {
            AdSmaatoControl.Visibility = Visibility.Collapsed;

            adMSControl.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// A refresh from the Microsoft AdControl takes over the ad area and hides the Smaato
        /// banner. A sender of any other type only clears the flag.
        /// </summary>
        public void MicrosoftAdRefreshed(object sender, EventArgs args)
        {
            if (sender is AdControl)
            {
                if (AdSmaatoControl.Visibility == Visibility.Visible)
                {
                    AdSmaatoControl.Visibility = Visibility.Collapsed;
                }

                adMSControl.Visibility = Visibility.Visible;
                bWP7AdsAvailable = true;
            }
            else
            {
                bWP7AdsAvailable = false;
            }
        }

        /// <summary>
        /// After the slide-down, a pending rise starts sB2 to bring the banner back. Otherwise the
        /// banner is collapsed and marked unavailable.
        /// </summary>
        void sB1_Completed(object sender, EventArgs e)
        {
            if (adMSControl != null)
            {
                if (bRiseWP7Ads == true)
                {
                    sB2.Begin();
                    bRiseWP7Ads = false;
                }
                else
                {
                    adMSControl.Visibility = System.Windows.Visibility.Collapsed;
                    bWP7AdsAvailable = false;
                }
            }
        }

        /// <summary>
        /// The banner is back at offset 0, so it is shown and marked available again.
        /// </summary>
        void sB2_Completed(object sender, EventArgs e)
        {
            if (adMSControl != null)
            {
                adMSControl.Visibility = System.Windows.Visibility.Visible;
                bWP7AdsAvailable = true;
            }
        }

        /// <summary>
        /// Logs the ad error and hides the control. The collapse is posted through the control's
        /// dispatcher, while the flag is cleared at once, so a Smaato ad may take the slot.
        /// </summary>
        void MicrosoftAd_ErrorOccurred(object sender, Microsoft.Advertising.AdErrorEventArgs e)
        {
            MnLogger.Instance.Log(e.Error.Message, MnLogger.Level.LEVEL_ALL);

            if (adMSControl != null)
            {
                adMSControl.Dispatcher.BeginInvoke(() =>
                {
                    adMSControl.Visibility = System.Windows.Visibility.Collapsed;
                });
                bWP7AdsAvailable = false;
                adMSControl.InvalidateArrange();
            }
        }
        #endregion

        /// <summary>
        /// Disposes the ad start timer on leaving, so a pending delayed start does not fire after
        /// navigation away.
        /// </summary>
        public void CleanUpAdsTimers()
        {
            if (timerStart != null)
            {
                timerStart.Dispose();
                timerStart = null;
            }
        }
    }
}
