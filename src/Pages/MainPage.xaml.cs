/*
 * Drives the main traffic map page. It places the map from one of several sources: saved page
 * state, a pinned tile link, a search result, GPS, or a default location. It then asks
 * TrafficClient for incidents in the visible box and shows them as pins, grouping nearby ones at
 * wide zoom levels. Data fetches run on one-shot thread-pool timers whose callbacks reach the UI
 * thread through the Dispatcher; login completion, the end of a map move and a 90-second refresh
 * all lead into FetchDataExec. OnNavigatedTo subscribes to client, GPS, search and ad events, and
 * OnNavigatedFrom removes those subscriptions and saves state, so the two must stay paired. The
 * page also saves darkened map snapshots for Start tiles, runs a forecast time panel and
 * full-screen mode, and switches between two ad controls while the app is a trial.
 */
using traffic4all.DebugCode;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Location;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using traffic4all.Controller;
using traffic4all.Dorvadex;
using traffic4all.Dorvadex.Common;
using traffic4all.Dorvadex.Requests;
using traffic4all.SearchServiceReference;
using Microsoft.Advertising;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Controls.Maps.Platform;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using SOMAWP7;
using traffic4all.Pages;

namespace traffic4all.Pages
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Combined into "Shared" plus "ShellContent" in isolated storage, the folder the phone
        /// shell reads Start tile images from.
        /// </summary>
        private static string strShared = "Shared";
        private static string strShell = "ShellContent";

        #region Member Variables
        /// <summary>
        /// One-shot timer that calls startListeningForAds once the ad start delay has passed;
        /// setWaitForShowingAds creates or re-arms it and CleanUpAdsTimers disposes it.
        /// </summary>
        private Timer timerStart;
        private Timer timerAds;
        private TimerCallback timercbStart;
        /// <summary>
        /// Storyboard pair built once in SubscribeToW7Ads: sB1 moves the ad control's projection
        /// from 0 to 480 and sB2 moves it back, both over tSpanOff.
        /// </summary>
        Storyboard sB1 = null;
        DoubleAnimation dA1 = null;
        Storyboard sB2 = null;
        DoubleAnimation dA2 = null;
        TimeSpan tSpanOff;
        /// <summary>
        /// Position watcher used only to give the Microsoft ad control a location; each
        /// SubscribeToW7Ads replaces it and UnsubscribeFromW7Ads disposes it.
        /// </summary>
        GeoCoordinateWatcher gcw = null;
        /// <summary>
        /// Projection shared by the ad control and both storyboards, which animate its
        /// GlobalOffsetY.
        /// </summary>
        private PlaneProjection pp1 = new PlaneProjection();

        private bool bTrial = true;
        /// <summary>
        /// InitStartValuesForAds puts these ad flags and heights back to these starting values on
        /// every navigation to the page.
        /// </summary>
        double height = 0;
        bool bSmatooAvailable = false;
        bool bWP7AdsAvailable = false;
        private bool bAds = true;
        private bool bAdsType = true; //WP7Ads = true and Smaato = false
        double heightSmaatoAd = 0, heightWP7Ad = 0;

        /// <summary>
        /// True when the page is reached by Back from an in-app page. It stops LoadLastState from
        /// reopening the search bar and LoadTile from applying a tile position again.
        /// </summary>
        private bool m_bBackNavigation = false;
        private string m_tempJPEGNameApp = "";
        private string m_tempJPEGName = "";
        private string m_SubDirName = "";

        /// <summary>
        /// Darkened map snapshot built by GetMapScreenShot and written to isolated storage by
        /// MapFrameReady.
        /// </summary>
        private WriteableBitmap img;
        private WriteableBitmap myAppIcon;
        /// <summary>
        /// Map centre captured by DoSnapshot; its coordinates name the tile JPEG and go into the
        /// tile's deep link.
        /// </summary>
        private GeoCoordinate coordinatesForTile;
        /// <summary>
        /// Position and zoom parsed from a Start tile link. While non-null, they override every
        /// ChangeMapPosition call; any tap, drag, search or centring clears them through
        /// setTileCoordinatesToZero.
        /// </summary>
        private GeoCoordinate tileEnteredCoordinates;
        private double tileZoom;

        /// <summary>
        /// Once this moment has passed, RequestNewIncidents forces TrafficClient to reload the box
        /// even if the area is unchanged. FetchDataExec moves it to just before the next automatic
        /// refresh.
        /// </summary>
        private DateTime IncidentsExpireDate = DateTime.Now;
        private string txt = null;
        /// <summary>
        /// Becomes true once any position (GPS, default, search, tile or saved) has been applied to
        /// the map. Until then, map view events start no fetches and SetDefaultPosition can still
        /// run.
        /// </summary>
        private bool m_bPositionReady = false;
        /// <summary>
        /// The handlers are created once and kept, so UnsubscribeGPS removes the same instances.
        /// </summary>
        EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> m_GpsPositionChangedHandler;
        EventHandler<GeoPositionStatusChangedEventArgs> m_GpsStatusChangedHandler;
        Image pushpin;

        /// <summary>
        /// Delays in milliseconds: the retry after a failed login or general request error, the
        /// pause after a map move, the wait for a first GPS reading, and the automatic refresh
        /// period. DEFAULT_MAP_ZOOM is the zoom SetNewGpsPosition pulls towards.
        /// </summary>
        public static int LOGIN_RETRY_DELAY = 10000;
        public static int REGULAR_UPDATE_DELAY = 500;
        public static int GPS_RESPONSE_TIMEOUT = 15000;
        public static int AUTO_UPDATE_DELAY = 90000;
        public static double DEFAULT_MAP_ZOOM = 14;

        /// <summary>
        /// Each flag is set once its message has been shown, so the user sees it at most once. A
        /// successful login clears hideConnectionError, and a Disabled GPS status after a signal
        /// clears hideGPSError.
        /// </summary>
        bool hideGPSError = false;
        bool hideConnectionError = false;
        /// <summary>
        /// One-shot refresh timer; its callback runs on a thread-pool thread and reaches the UI
        /// only through the Dispatcher.
        /// </summary>
        Timer m_timerRefresh;
        TimerCallback m_timercb;

        TrafficClient.IncidentInBoxListUpdated m_incidentInBoxListUpdatedEvent;
        TrafficClient.IncidentInBoxRequestFailed m_incidentsRequestFailedEvent;
        TrafficClient.LoginSuccessFull m_loginSuccessFullEvent;

        /// <summary>
        /// Pin items currently bound to the map, or null when nothing is to be shown.
        /// </summary>
        MapIncidentsList m_incidentList;

        /// <summary>
        /// Set when the user pans or zooms, so later GPS readings move only the position icon and
        /// not the map. CenterMap clears it, and it is kept in page state.
        /// </summary>
        bool ignoreGpsSignal = false;

        /// <summary>
        /// Centre and zoom restored from page state; InitializeGPS uses it ahead of GPS when
        /// TrafficClient asks for no map update.
        /// </summary>
        private MapPositionSaved lastMapRect = null;

        //Search
        SearchFinishedHandler m_searchHandler;
        SearchManager m_searchController;

        /// <summary>
        /// HandleFullScreen applies this flag to the app bar, title, search panel and system tray.
        /// </summary>
        private bool m_bFullScreenMode = false;

        /// <summary>
        /// True while the purchase item that InitializeAppBar adds first still sits at menu index
        /// 0; HideTrialMenuItem depends on that position.
        /// </summary>
        private bool hasTrialMenuItem = false;

        /// <summary>
        /// Reset on each navigation, so the first ShowForcast afterwards runs the hidden show, hide
        /// and show cycle.
        /// </summary>
        bool m_ForecastFirstRun = true;
        DateTime m_forecast_LastTimeSelected = DateTime.Now;

        /// <summary>
        /// Region content ID read back from page state by LoadRegionAppID.
        /// </summary>
        string lastRegionIdForMarketPlace = "";

        /// <summary>
        /// bFirstRun stays true until SubscribeToW7Ads has built the slide storyboards. bRiseWP7Ads
        /// marks that sB1 was started as the first half of a slide out and back.
        /// </summary>
        bool bSmaatoStarted = false;
        bool bFirstRun = true;
        bool bRiseWP7Ads = false;

        #endregion

        #region Constructor
        public MainPage()
        {
            InitializeComponent();

            // Fills the app bar and hides it; DoWait(false) shows it again once the map is ready.
            InitializeAppBar();

            MnLogger.Instance.EnableFileLog = false;
            
            // Programmatic SetView calls jump instead of animating. A tap on a group pin turns
            // animation on, and ViewChangeEnd turns it off again.
            m_mapObject.AnimationLevel = AnimationLevel.None;

            // Queued, so the ad delay starts after construction finishes; ads are first considered
            // about five seconds later.
            Dispatcher.BeginInvoke(() =>
                {
                    setWaitForShowingAds(5000);
                }
            );
        }
        #endregion

        #region Ads Code

        /// <summary>
        /// This timer callback runs on a thread-pool thread, and ad setup touches controls, so the
        /// work moves to the UI thread.
        /// </summary>
        public void startListeningForAds(Object obj)
        {
            Dispatcher.BeginInvoke(new Action(() =>
                InitAds()
                )
            );
        }

        /// <summary>
        /// Only trial copies show ads; SubscribeToW7Ads also checks the trial state itself.
        /// </summary>
        public void InitAds()
        {
            bTrial = DorvadexUtils.IsTrial();

            if (bTrial)
            {
                SubscribeToW7Ads();
            }
        }

        /// <summary>
        /// Without a network, the call queues itself again on the Dispatcher with a 3000 ms delay,
        /// retrying each dispatcher turn until a network is present. Only then does the one-shot
        /// timer start, firing once after timeout ms.
        /// </summary>
        public void setWaitForShowingAds(int timeout)
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                Dispatcher.BeginInvoke(new Action(() =>
                    setWaitForShowingAds(3000)));
                return;
            }

            timercbStart = new TimerCallback(startListeningForAds);
            // An existing timer is reused, so repeated calls only move its single firing.
            if (timerStart == null)
            {
                timerStart = new Timer(timercbStart, null, timeout, System.Threading.Timeout.Infinite);
            }
            else
            {
                timerStart.Change(timeout, System.Threading.Timeout.Infinite);
            }
        }

        /// <summary>
        /// Restores the ad state to its start values on each visit, before both ad controls are
        /// subscribed again.
        /// </summary>
        public void InitStartValuesForAds()
        {
            height = 0;
            bSmatooAvailable = false;
            bWP7AdsAvailable = false;
            bAds = true;
            bAdsType = true;
            heightSmaatoAd = 0;
            heightWP7Ad = 0;
        }

        #endregion

        #region Lifetime control

        /// <summary>
        /// Sets the stacking order. The search and forecast panels (3) sit above the buttons and
        /// pushpin layer (2). Those sit above the map (1), which sits above the progress bar and
        /// image layer (0).
        /// </summary>
        private void ResetZIndex()
        {
            Canvas.SetZIndex(IncidentsButton, 2);
            Canvas.SetZIndex(FullScreenButton, 2);
            Canvas.SetZIndex(SearchPanel, 3);
            Canvas.SetZIndex(ForecastView, 3);
            Canvas.SetZIndex(this.poiOnRoutePerformanceProgressBar, 0);
            Canvas.SetZIndex(m_mapObject, 1);
            Canvas.SetZIndex(m_mapImageLayer, 0);
            Canvas.SetZIndex(mapPushPinLayer, 2);
        }

        /// <summary>
        /// Init page: lists, data, etc. Subscribe to events. Set gui state from savedState
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            AdSmaatoControl.Visibility = Visibility.Collapsed;
            MnLogger.Instance.Log("OnNavigatedTo MainPage()", MnLogger.Level.LEVEL_ALL);
            #region External navigation & back navigation
            // A Back arrival counts as in-app only if the last departure was not to an "external"
            // URI. An open search panel is closed, and LoadLastState will not reopen it.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back && !App.AppStates.bMainPageExternalNavigation)
            {
                m_bBackNavigation = true;
                if (SearchPanel.Visibility == Visibility.Visible)
                {
                    SearchPanel.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                m_bBackNavigation = false;
            }
            #endregion

            // Translates app bar labels in case the language changed while the page was away.
            UpdateApplicationBar();
            HideTrialMenuItem();

            m_ForecastFirstRun = true;

            // Client events are hooked before TryLogin below, so its completion event is received
            // by this page.
            SubscribeToEvents();
            InitSearchPanel();
            // The fetch callback is created once and reused by every refresh timer.
            if (m_timercb == null)
            {
                m_timercb = new TimerCallback(OnTimerFetchDataCallback);
            }

            // State is loaded before InitializeGPS, because that method reads lastMapRect and
            // ignoreGpsSignal, which are restored here.
            LoadLastState();

            UpdateHideIncidentsButton();

            // Queued twice, so the inner call lands behind every dispatcher item this method
            // queues, including map moves from LoadLastState and InitializeGPS. The pins are then
            // drawn from the client's current list.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    FillIncidentList();
                }));
            }));

            // Hides the map and buttons behind the progress bar until a position is applied and
            // DoWait(false) runs.
            DoWaitFirstTime();

            TrafficClient.Instance.TryLogin();
            InitializeGPS();
            SubscribeGPS();

            ResetZIndex();

            InitStartValuesForAds();

            SubscribeToAdSmaatoEvents();
            SubscribeToW7Ads();

            LoadRegionAppID();
        }

        /// <summary>
        /// Save current state, unsubscribe from events, update savedState
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            #region External navigation & back navigation
            // Marks departures whose target URI contains "external", so the next Back arrival is
            // not treated as in-app back navigation.
            if (e.Uri.ToString().Contains("external"))
            {
                App.AppStates.bMainPageExternalNavigation = true;
            }
            else
            {
                App.AppStates.bMainPageExternalNavigation = false;
            } 
            #endregion

            // Teardown mirrors OnNavigatedTo: the ad, client, GPS and search subscriptions are
            // removed and the timers disposed, so their callbacks stop reaching the hidden page.
            UnsubscribeFromAdSmaatoEvents();
            UnsubscribeFromW7Ads();
            AdSmaatoControl.StopAds();

            UnsubscribeFromEvents();
            UnsubscribeGPS();
            UnsubscribeSearch();
            CleanupRefreshTimer();
            CleanUpAdsTimers();
            SaveLastState();
            SaveRegionAppID();
            // Tile coordinates are dropped, so a later return does not snap back to the tile
            // position.
            setTileCoordinatesToZero();
        }

        private void SaveLastState()
        {
            // Read first, to record whether the keyboard was open in the search box.
            var fc = FocusManager.GetFocusedElement();

            State["SearchBarOpen"] = SearchPanel.Visibility == Visibility.Visible;
            bool needKeyboard = SearchTextBox.Equals(fc);
            State["SearchBarKeyboardOpen"] = needKeyboard;
            State["SearchValue"] = SearchTextBox.Text;

            // Target values are stored rather than current ones, so a map that is still animating
            // is restored at its destination.
            MapPositionSaved prevPosition = new MapPositionSaved();
            prevPosition.Center = m_mapObject.TargetCenter;
            prevPosition.ZoomLevel = m_mapObject.TargetZoomLevel;

            State["lastMapRect"] = prevPosition;

            State["ForecastBarOpen"] = (ForecastView.Visibility == Visibility.Visible);
            State["ForecastTime"] = m_forecast_LastTimeSelected;

            State["MapFullMode"] = m_bFullScreenMode;

            State["hasPositionChanged"] = TrafficClient.Instance.needsMapUpdate;
            State["ignoreGpsSignal"] = ignoreGpsSignal;
        }

        private void LoadLastState()
        {
            // Every key is optional, and the whole restore sits in a try whose catch swallows
            // failures. A bad cast skips the remaining keys but never stops navigation.
            try
            {
                object value;

                value = false;
                if (State.TryGetValue("ignoreGpsSignal", out value))
                {
                    ignoreGpsSignal = (bool)value;
                }

                value = null;
                if (State.TryGetValue("lastMapRect", out value))
                {
                    lastMapRect = value as MapPositionSaved;
                }

                // Full-screen mode is reapplied on the dispatcher, after this navigation step
                // finishes.
                value = false;
                if (State.TryGetValue("MapFullMode", out value) && (bool)value)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        GoToFullMapMode(); 
                    });
                }

                // A non-empty search value held by TrafficClient wins over the saved text; either
                // way, the caret is put at the end.
                value = "";
                if (State.TryGetValue("SearchValue", out value))
                {
                    if (TrafficClient.Instance.lastSearchValue != null && TrafficClient.Instance.lastSearchValue.Length > 0)
                    {
                        SearchTextBox.Text = TrafficClient.Instance.lastSearchValue;
                    }
                    else if (((string)value).Length > 0)
                    {
                        SearchTextBox.Text = (string)value;
                    }

                    SearchTextBox.SelectionStart = SearchTextBox.Text.Length;
                }

                value = false;
                // The search bar and keyboard come back only on a fresh or external arrival, never
                // on in-app Back.
                if (!m_bBackNavigation)
                {
                    if (State.TryGetValue("SearchBarOpen", out value) && (bool)value)
                    {
                        Dispatcher.BeginInvoke(() =>
                        {
                            ShowSearchPanel();
                        });
                    }

                    value = false;
                    if (State.TryGetValue("SearchBarKeyboardOpen", out value) && (bool)value)
                    {
                        this.SearchTextBox.Focus();
                    }
                }
            }
            catch
            {
            }
        }
        #endregion

        #region Application bar
        /// <summary>
        /// Button labels are set by position, so the XAML must define the search, incidents, GPS
        /// and report buttons in that order. A button that is not an ApplicationBarIconButton keeps
        /// its text.
        /// </summary>
        private void InitializeAppBar()
        {
            if (ApplicationBar != null)
            {
                ApplicationBar.IsVisible = false;
                ApplicationBar.BackgroundColor = (System.Windows.Media.Color)Application.Current.Resources["PhoneBackgroundColor"];

                ApplicationBarIconButton btn;
                int iBtnCounter = 0;

                //Search
                btn = ApplicationBar.Buttons[iBtnCounter++] as ApplicationBarIconButton;
                if (btn != null)
                {
                    btn.Text = StringResource.TXT_WIDGET_SEARCH;
                }

                //Incidents-List
                btn = ApplicationBar.Buttons[iBtnCounter++] as ApplicationBarIconButton;
                if (btn != null)
                {
                    btn.Text = StringResource.TXT_INCIDENTS;
                }

                //Current GPS-Position
                btn = ApplicationBar.Buttons[iBtnCounter++] as ApplicationBarIconButton;
                if (btn != null)
                {
                    btn.Text = StringResource.TXT_CURRENT_GPSPOS;
                }

                //New add
                btn = ApplicationBar.Buttons[iBtnCounter++] as ApplicationBarIconButton;
                if (btn != null)
                {
                    btn.Text = StringResource.TXT_REPORT;
                }
                
                ApplicationBarMenuItem menuItem;

                //Menu buy traffic
                menuItem = new ApplicationBarMenuItem(StringResource.TXT_ADVERTISEMENT_HL_SMALL);
                menuItem.Click += new EventHandler(OnAppBarPurchase_Click);
                ApplicationBar.MenuItems.Add(menuItem);
                hasTrialMenuItem = true;

                //Settings
                menuItem = new ApplicationBarMenuItem(StringResource.TXT_SETTINGS);
                menuItem.Click += new EventHandler(OnSettingsButton_Click);
                ApplicationBar.MenuItems.Add(menuItem);

                //Pin To Start with Location
                menuItem = new ApplicationBarMenuItem(StringResource.TXT_PIN_TO_START);
                menuItem.Click += new EventHandler(OnPinToStartWithLocation_Click);
                ApplicationBar.MenuItems.Add(menuItem);

                // Menu apps in other countries
                menuItem = new ApplicationBarMenuItem(StringResource.TXT_APPBAR_DORVARIA_IN_MARKETPLACE);
                menuItem.Click += new EventHandler(OnAppBarAppMarketPlace_Click);
                ApplicationBar.MenuItems.Add(menuItem);

                //About
                menuItem = new ApplicationBarMenuItem(StringResource.TXT_OPT_PRODUCT_INFORMATION);
                menuItem.Click += new EventHandler(OnAppBarAppInfo_Click);
                ApplicationBar.MenuItems.Add(menuItem);
            }
        }

        /// <summary>
        /// Relabels app bar items after a language change. Each button and menu text is looked up
        /// among the resource values of the previous culture. On a match, it is replaced by the
        /// current UI culture's string under the same key; for example, a label equal to the old
        /// TXT_SETTINGS value becomes the new TXT_SETTINGS text. Texts with no match stay
        /// unchanged.
        /// </summary>
        protected void UpdateApplicationBar()
        {
            // Reset all strings to Language specific one
            if (ApplicationBar == null)
            {
                MnLogger.Instance.Log("UpdateApplicationBar no ApplicationBar presend in current page", MnLogger.Level.LEVEL_DEBUG);
                return;
            }

            Assembly asm = this.GetType().Assembly;
            ResourceManager stringResources = new ResourceManager("traffic4all.StringResource", asm);

            //Get the resources for previously used language */
            if (App.previousCultureInfo == null)
            {
                return;
            }

            ResourceSet currentSet = stringResources.GetResourceSet(App.previousCultureInfo, true, true);
            if (currentSet == null)
            {
                MnLogger.Instance.Log("UpdateApplicationBar critical error resman.GetResourceSet(App.AppStates.previousCultureInfo, true, true) creation failed", MnLogger.Level.LEVEL_FATAL);
            }

            int iCount = ApplicationBar.Buttons.Count;
            for (int i = 0; i < iCount; ++i)
            {
                String strCurVal = (ApplicationBar.Buttons[i] as ApplicationBarIconButton).Text;

                IDictionaryEnumerator enmRVs = currentSet.GetEnumerator();
                while (enmRVs.MoveNext())
                {
                    // The first matching value wins, so if two keys share a value, the one
                    // enumerated first decides the new label.
                    if ((string)enmRVs.Value == strCurVal)
                    {
                        (ApplicationBar.Buttons[i] as ApplicationBarIconButton).Text = stringResources.GetString((string)enmRVs.Key, Thread.CurrentThread.CurrentUICulture);
                        break;
                    }
                }
            }
            iCount = ApplicationBar.MenuItems.Count;
            for (int i = 0; i < iCount; ++i)
            {
                String strCurVal = (ApplicationBar.MenuItems[i] as ApplicationBarMenuItem).Text;

                IDictionaryEnumerator enmRVs = currentSet.GetEnumerator();
                while (enmRVs.MoveNext())
                {
                    if ((string)enmRVs.Value == strCurVal)
                    {
                        (ApplicationBar.MenuItems[i] as ApplicationBarMenuItem).Text = stringResources.GetString((string)enmRVs.Key, Thread.CurrentThread.CurrentUICulture);
                        break;
                    }
                }
            }
        }

        private void OnAppBarIncidents_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Pages/IncidentsPage.xaml", UriKind.RelativeOrAbsolute));
        }

        private void OnAppBarNewAdd_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Pages/ReportIncidentPage.xaml", UriKind.RelativeOrAbsolute));
        }

        private void OnAppBarAppInfo_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Pages/InfoPage.xaml", UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Purchase runs on the dispatcher, after the click handler has returned.
        /// </summary>
        private void OnAppBarPurchase_Click(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
            PurchaseTheApp();
            });
        }

        private void OnSettingsButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Pages/SettingsPage.xaml", UriKind.RelativeOrAbsolute));
        }

        private void OnAppBarCenter_Click(object sender, EventArgs e)
        {
            // Drops a tile position first, so the forced GPS centring is not redirected to the
            // tile.
            setTileCoordinatesToZero();
            Dispatcher.BeginInvoke(() =>
            {
            CenterMap();
            });
        }

        /// <summary>
        /// Opens the page linking to the apps for other countries
        /// </summary>
        /// <param name="sender">AppBarMenuItem</param>
        /// <param name="e">EventArgs</param>
        private void OnAppBarAppMarketPlace_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/Pages/MarketplaceLink.xaml", UriKind.RelativeOrAbsolute));
        }
        #endregion

        #region Pin To Start code
        /// <summary>
        /// Loads the tiles from the tile link
        /// </summary>
        private void LoadTile()
        {
            // Reads the deep link that DoSnapshot builds, such as
            // "how=startFromSecondaryTile&coord=48.1,11.5&zoom=14", and splits coord at the comma
            // into latitude and longitude. Any parse error, such as a missing longitude, is logged
            // and the map is left as it is.
            try
            {
                #region query string
                String sHow = null;
                if (NavigationContext.QueryString.ContainsKey("how"))
                {
                    sHow = NavigationContext.QueryString["how"];
                }

                #endregion

                #region load from tile
                /* Load from tile. */
                if (!String.IsNullOrEmpty(sHow)
                    && !m_bBackNavigation)
                {
                    if ((NavigationContext == null) || (NavigationContext.QueryString == null))
                    {
                        return;
                    }

                    if (!NavigationContext.QueryString.ContainsKey("coord"))
                    {
                        return;
                    }

                    if (!NavigationContext.QueryString.ContainsKey("zoom"))
                    {
                        return;
                    }
                    // The tile position is applied only when how is non-empty, this is not a Back
                    // arrival, and coord and zoom are both present and non-empty.
                    string strCoord = NavigationContext.QueryString["coord"];
                    string strZoom = NavigationContext.QueryString["zoom"];
                    if (!String.IsNullOrEmpty(strCoord) && !String.IsNullOrEmpty(strZoom))
                    {
                        String[] sCoords = strCoord.Split(',');

                        float lat = Convert.ToSingle(sCoords[0], CultureInfo.InvariantCulture);
                        float lon = Convert.ToSingle(sCoords[1], CultureInfo.InvariantCulture);
                        // Stored as well as applied, so later ChangeMapPosition calls keep
                        // returning to this spot until the user touches the map.
                        tileEnteredCoordinates = new GeoCoordinate(lat, lon);
                        // The zoom is in invariant culture too, as DoSnapshot writes it.
                        tileZoom = Convert.ToDouble(strZoom, CultureInfo.InvariantCulture);

                        Dispatcher.BeginInvoke(() =>
                        {
                            ChangeMapPosition(tileEnteredCoordinates, tileZoom);
                        });
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                MnLogger.Instance.Log(ex, MnLogger.Level.LEVEL_ALL);
            }
        }
        
        private void GetMapScreenShot()
        {
            // Incident images and pushpins are hidden, so the snapshot shows only the map tiles.
            m_mapImageLayer.Visibility = Visibility.Collapsed;
            mapPushPinLayer.Visibility = Visibility.Collapsed;
            //Creates the application icon
            System.Windows.Resources.StreamResourceInfo appIconResource = Application.GetResourceStream(new Uri("Background.png", UriKind.Relative));
            myAppIcon = new WriteableBitmap(800, 800);
            myAppIcon.LoadJpeg(appIconResource.Stream);
            myAppIcon = ToAverageGrayscale(myAppIcon, 23, 35);

            m_tempJPEGNameApp = string.Format(@"AppIconForTile.jpg");

            m_SubDirName = System.IO.Path.Combine(strShared, strShell);

            //Save the application icon
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!iso.DirectoryExists(m_SubDirName))
                {
                    iso.CreateDirectory(m_SubDirName);
                }
                // An existing file is deleted first, so CreateFile writes a fresh image.
                if (iso.FileExists(System.IO.Path.Combine(m_SubDirName, m_tempJPEGNameApp)))
                {
                    iso.DeleteFile(System.IO.Path.Combine(m_SubDirName, m_tempJPEGNameApp));
                }
                using (IsolatedStorageFileStream fs = iso.CreateFile(System.IO.Path.Combine(m_SubDirName, m_tempJPEGNameApp)))
                {
                    myAppIcon.SaveJpeg(fs, myAppIcon.PixelWidth, myAppIcon.PixelHeight, 0, 70);
                    fs.Close();
                }
            }
            int iCurrentWidth;
            int iCurrentHeight;

            iCurrentWidth = (int)m_mapObject.RenderSize.Width;
            iCurrentHeight = (int)m_mapObject.RenderSize.Height;  
            //Saves the bitmap from the map into a temporary string
            img = ToAverageGrayscale(new WriteableBitmap(m_mapObject, new TranslateTransform()), 100, 10);

            MemoryStream tileImage = new MemoryStream();


            /* 
             * *****************************************************
             * Create bitmap file of basic map control                    
             * *****************************************************
             */
            try
            {
                // Passes the snapshot through an in-memory JPEG at quality 100, at the map's
                // render size, and replaces img with the decoded result.
                img.SaveJpeg(tileImage, iCurrentWidth, iCurrentHeight, 0, 100);
                // Rewound, so the decode reads the JPEG that was just written.
                tileImage.Seek(0, SeekOrigin.Begin);
                img = new WriteableBitmap(iCurrentWidth, iCurrentHeight);
                img.SetSource(tileImage);
                tileImage.Close();
            }
            finally
            {
                if (tileImage != null)
                {
                    tileImage.Dispose();
                }
            }
            // The layers are shown again; MapFrameReady saves img afterwards.
            m_mapImageLayer.Visibility = Visibility.Visible;
            mapPushPinLayer.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Darkens the lower percentOfFill percent of the bitmap by intensityToFill percent
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        private WriteableBitmap ToAverageGrayscale(WriteableBitmap bmp, int percentOfFill, int intensityToFill)
        {
            // Builds a new bitmap: pixels up to a cutoff index are copied, and the rest have each
            // colour channel reduced by intensityToFill percent. The cutoff is counted in whole
            // rows. Example: an 800 by 800 image with 23 and 35 gives 800 * 77 / 100 = 616 rows,
            // so the cutoff is 616 * 800 = 492800; a red of 200 past it becomes 200 - 200 * 35 /
            // 100 = 130.
            WriteableBitmap newBmp = new WriteableBitmap(bmp.PixelWidth, bmp.PixelHeight);
            int iToGray = (bmp.Pixels.Length / bmp.PixelWidth) * (100 - percentOfFill) / 100 * bmp.PixelWidth;
            for (int i = 0; i < bmp.Pixels.Length; ++i)
            {
                int pixel = bmp.Pixels[i];
                // Channels come from the low 24 bits, and each output pixel is rebuilt from these
                // three channels only.
                byte red = (byte)((pixel & 0xff0000) >> 0x10);
                byte green = (byte)((pixel & 0xff00) >> 8);
                byte blue = (byte)(pixel & 0xff);

                byte redB = (byte)(red - red * intensityToFill / 100);
                byte greenB = (byte)(green - green * intensityToFill / 100);
                byte blueB = (byte)(blue - blue * intensityToFill / 100);

                if (i > iToGray)
                {
                    newBmp.Pixels[i] = (redB << 0x10) + (greenB << 8) + blueB;
                    continue;
                }
                newBmp.Pixels[i] = (red << 0x10) + (green << 8) + blue;
            }
            return newBmp;
        }

        private void MapFrameReady()
        {
            // Coordinates are written in invariant culture, so the file name has the same form on
            // every device language, such as t4a_48.1,11.5.jpg.
            string strTileLoc = Convert.ToString(coordinatesForTile.Latitude, CultureInfo.InvariantCulture) + "," + Convert.ToString(coordinatesForTile.Longitude, CultureInfo.InvariantCulture);

            m_tempJPEGName = string.Format(@"t4a_{0}.jpg", strTileLoc);
            m_tempJPEGName = m_tempJPEGName.Replace(" / ", "_");

            m_SubDirName = System.IO.Path.Combine(strShared, strShell);
            //Saves bitmap into a temporary file
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Both folder levels are created if missing, then any older file with the same
                // name is replaced.
                if (!iso.DirectoryExists(strShared))
                {
                    iso.CreateDirectory(strShared);
                }
                if (!iso.DirectoryExists(m_SubDirName))
                {
                    iso.CreateDirectory(m_SubDirName);
                }
                if (iso.FileExists(System.IO.Path.Combine(m_SubDirName, m_tempJPEGName)))
                {
                    iso.DeleteFile(System.IO.Path.Combine(m_SubDirName, m_tempJPEGName));
                }
                using (IsolatedStorageFileStream fs = iso.CreateFile(System.IO.Path.Combine(m_SubDirName, m_tempJPEGName)))
                {
                    img.SaveJpeg(fs, img.PixelWidth, img.PixelHeight, 0, 70);
                    MnLogger.Instance.Log("RequestPinAction saveJpeg and close stream", MnLogger.Level.LEVEL_DEBUG); 
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Proceess map screnshot and saveing photo for start pin
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPinToStartWithLocation_Click(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                DoSnapshot();
            });
        }

        private void DoSnapshot()
        {
            // The centre is captured first, so the image, file name and deep link describe the
            // same spot. MapFrameReady must follow GetMapScreenShot because it saves the img that
            // call produces.
            coordinatesForTile = m_mapObject.Center;

            GetMapScreenShot();
            MapFrameReady();

            string strTileLoc = Convert.ToString(coordinatesForTile.Latitude, CultureInfo.InvariantCulture) + "," + Convert.ToString(coordinatesForTile.Longitude, CultureInfo.InvariantCulture);

            // Coordinates and zoom use invariant culture to match the parsing in LoadTile. The
            // link is escaped as one query value because it carries its own query string.
            String strSTilePage = String.Format(CultureInfo.InvariantCulture, "/Pages/MainPage.xaml?how=startFromSecondaryTile&coord={0}&zoom={1}",
                                        strTileLoc,
                                        m_mapObject.ZoomLevel);
            String strJPGPath = System.IO.Path.Combine(m_SubDirName, m_tempJPEGName);
            String strJPGPathApp = System.IO.Path.Combine(m_SubDirName, m_tempJPEGNameApp);
            this.NavigationService.Navigate(new Uri(String.Format("/Pages/PinToStartPage.xaml?sTilePage={0}&jpgPath={1}&jpgPathApp={2}", Uri.EscapeDataString(strSTilePage), strJPGPath, strJPGPathApp), UriKind.RelativeOrAbsolute));
        }   
        #endregion

        #region GPS code
        /// <summary>
        /// Initialize GPS settings
        /// </summary>
        public void InitializeGPS()
        {
           // Picks the first position source that applies, in this order: a map update requested
           // by TrafficClient (GPS, or the last search in search mode), the map position saved in
           // page state, the last search, a tile link, the default position while no GPS position
           // exists, and otherwise the current GPS position.
           TrafficClient.Instance.hasGPSSignal = (App.LocationServices.Status == GeoPositionStatus.Ready) && (App.LocationServices.Position != null);
            if (App.LocationServices.Permission == GeoPositionPermission.Denied)
            {
                // user denied location services
                ShowGPSError();
            }            
            
            /* Explicit disabled by settings. */
            if (!App.AppStates.bLocationServicesEnabled)
            {
                ShowGPSError();
            }

            // The request is cleared at once, so the forced update happens only on this visit.
            if (TrafficClient.Instance.needsMapUpdate)
            {
                TrafficClient.Instance.needsMapUpdate = false;
                if (!TrafficClient.Instance.isSearchMode)
                {
                    CenterMap();
                }
                else
                {
                    Dispatcher.BeginInvoke(() => { 
                        SetLocationInfo(TrafficClient.Instance.lastSearchValue, TrafficClient.Instance.lastSearchName, TrafficClient.Instance.lastSearchRect); 
                    });
                }
            }
            else if (lastMapRect != null)
            {
                // The controls come back at once, because the saved view is applied straight after
                // on the dispatcher.
                DoWait(false);
                Dispatcher.BeginInvoke(() =>
                {
                    ChangeMapPosition(lastMapRect.Center, lastMapRect.ZoomLevel);
                });
            }
            else if (TrafficClient.Instance.isSearchMode)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    SetLocationInfo(TrafficClient.Instance.lastSearchValue, TrafficClient.Instance.lastSearchName, TrafficClient.Instance.lastSearchRect);
                });
            }
            else if (tileEnteredCoordinates != null && tileZoom != 0)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    ChangeMapPosition(tileEnteredCoordinates, tileZoom);
                });
            }
            else if(!TrafficClient.Instance.hasGPSSignal && !m_bPositionReady)
            {
                // Without a GPS position, the map shows the default or last known location. Unless
                // location is denied or switched off, a fetch is scheduled after
                // GPS_RESPONSE_TIMEOUT to give GPS time to report.
                Dispatcher.BeginInvoke(() =>
                {
                      SetDefaultPosition();
                });

                if (App.LocationServices.Permission == GeoPositionPermission.Denied ||
                    !App.AppStates.bLocationServicesEnabled)
                {
                    // user denied location services, still running without gps signal
                    return;
                }

                ScheduleDorvadexDataUpdate(GPS_RESPONSE_TIMEOUT);

                return;
            }
            else{
                Dispatcher.BeginInvoke(() =>
                {
                    SetNewGpsPosition(false);
                });
            }
        }

        private void SubscribeGPS()
        {
            // The handler instances are kept, so UnsubscribeGPS can remove exactly these.
            if (m_GpsPositionChangedHandler == null)
            {
                m_GpsPositionChangedHandler = new EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>>(OnGpsPositionChanged);
            }
            App.LocationServices.PositionChanged += m_GpsPositionChangedHandler;

            if (m_GpsStatusChangedHandler == null)
            {
                m_GpsStatusChangedHandler = new EventHandler<GeoPositionStatusChangedEventArgs>(OnGpsStatusChanged);
            }
            App.LocationServices.StatusChanged += m_GpsStatusChangedHandler;
        }

        private void UnsubscribeGPS()
        {
            if (App.LocationServices != null && m_GpsPositionChangedHandler != null)
            {
                App.LocationServices.PositionChanged -= m_GpsPositionChangedHandler;
            }

            if (App.LocationServices != null && m_GpsStatusChangedHandler != null)
            {
                App.LocationServices.StatusChanged -= m_GpsStatusChangedHandler;
            }
        }

        private void OnGpsStatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
        {
            // Only updates the client's signal flag; the map itself moves through
            // OnGpsPositionChanged.
            switch (e.Status)
            {
                case GeoPositionStatus.Initializing:
                    MnLogger.Instance.Log("Event: Working on GPS location fix", MnLogger.Level.LEVEL_ALL);
                    break;

                case GeoPositionStatus.Ready:
                    MnLogger.Instance.Log("Event: Have GPS location", MnLogger.Level.LEVEL_ALL);
                    TrafficClient.Instance.hasGPSSignal = true;
                    break;

                case GeoPositionStatus.NoData:
                    MnLogger.Instance.Log("Event: No GPS data", MnLogger.Level.LEVEL_ALL);
                    if (TrafficClient.Instance.hasGPSSignal)
                    {
                        TrafficClient.Instance.hasGPSSignal = false;
                    }
                    break;

                // Losing a signal through Disabled allows the GPS error message to be shown again.
                case GeoPositionStatus.Disabled:
                    System.Console.WriteLine("GPS Disabled");
                    if (TrafficClient.Instance.hasGPSSignal)
                    {
                        TrafficClient.Instance.hasGPSSignal = false;
                        hideGPSError = false;
                    }
                    break;
            }
        }

        private void OnGpsPositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            // Each new position goes through SetNewGpsPosition without forcing, which moves the
            // map only if the user has not panned or zoomed.
            Dispatcher.BeginInvoke(() =>
                {
                    SetNewGpsPosition(false);
                });
        }

        private void SetMapPositionIcon(GeoCoordinate coord)
        {
            // The old icon is removed first, so at most one position marker is on the layer.
            if (pushpin != null)
            {
                mapCurrentLocationLayer.Children.Remove(pushpin);
            }

            pushpin = new Image();
            pushpin.Source = new BitmapImage(new Uri("/Bitmap/Current_Position.png", UriKind.RelativeOrAbsolute));
            pushpin.Height = 55;
            pushpin.Width = 55;

            CompositeTransform rt = new CompositeTransform();
            // Turned to match the course; an unknown course (NaN) draws it unrotated.
            rt.Rotation = (Double.IsNaN(coord.Course) ? 0 : coord.Course);

            // With the bottom-left anchor, moving left by half the width and down by half the
            // height centres the 55-pixel image over the coordinate.
            rt.TranslateX = -pushpin.Width / 2;
            rt.TranslateY = pushpin.Height / 2;
            pushpin.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
            pushpin.RenderTransform = rt;

            mapCurrentLocationLayer.AddChild(pushpin, coord, PositionOrigin.BottomLeft);
        }

        private void ShowGPSError()
        {
            // Shown once until hideGPSError is cleared; the box is queued, so it does not block
            // the caller.
            if (hideGPSError == false)
            {
                hideGPSError = true;
                Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show(StringResource.TXT_APPLICATION_NEEDS_GPS2);
                });
            }
        }
        #endregion

        #region UI response code
        /// <summary>
        /// Shows at most one connection error until a login succeeds, unless force is set. None,
        /// cancel and OK codes show nothing.
        /// </summary>
        private bool ShowConnectionError(HttpErrorCode code, bool force)
        {
            // force skips the once-only rule, which search failures use.
            if (!force && hideConnectionError)
            {
                return false;
            }
            /* no error no message at all */
            if (code == HttpErrorCode.HTTP_NONE)
            {
                return false;
            }

            /* load canceled no message at all */
            if (code == HttpErrorCode.HTTP_ERROR_CANCEL)
            {
                return false;
            }

            /* no error no message at all */
            if (code == HttpErrorCode.HTTP_OK)
            {
                return false;
            }

            // Returns true only when a message box was shown.
            string msg = "";
            if (code == HttpErrorCode.HTTP_ERROR_DORVADEX)
            {
                msg = StringResource.TXT_SERVER_ERROR2;
            }
            else if (code == HttpErrorCode.HTTP_ERROR_GENERAL)
            {
                msg = StringResource.TXT_ALERT_NO_NETWORK_01;
            }
            else
            {
                msg = StringResource.TXT_ERROR;
            }

            // Set before showing, so further failures stay silent until OnLoginSuccessFullEvent
            // clears it.
            hideConnectionError = true;
            MessageBox.Show(msg);
            return true;
        }

        /// <summary>
        /// true shows the spinning progress bar. false hides it and brings back the app bar (unless
        /// in full screen), the map and the buttons; the incidents button is enabled only while the
        /// forecast panel is closed, since a chosen forecast time disables it.
        /// </summary>
        private void DoWait(bool wait)
        {
            if (wait)
            {
                poiOnRoutePerformanceProgressBar.Visibility = Visibility.Visible;
                poiOnRoutePerformanceProgressBar.IsIndeterminate = true;
            }
            else
            {
                if (!m_bFullScreenMode)
                {
                    ApplicationBar.IsVisible = true;
                }

                IncidentsButton.Visibility = Visibility.Visible;
                if (ForecastView.Visibility == Visibility.Collapsed)
                {
                    IncidentsButton.IsEnabled = true;
                }
                FullScreenButton.Visibility = Visibility.Visible;
                poiOnRoutePerformanceProgressBar.Visibility = Visibility.Collapsed;
                m_mapObject.Visibility = Visibility.Visible;
                ForecastButton.Visibility = Visibility.Visible;
            }
        }

        private void DoWaitFirstTime()
        {
            // The app bar stays as it is when already logged in; otherwise it is hidden until
            // DoWait(false).
            if (!TrafficClient.Instance.IsLoggedIn())
            {
                ApplicationBar.IsVisible = false;
            }
            ForecastView.Visibility = Visibility.Collapsed;
            FullScreenButton.Visibility = Visibility.Collapsed;
            ForecastButton.Visibility = Visibility.Collapsed;
            m_mapObject.Visibility = Visibility.Collapsed;
            IncidentsButton.Visibility = Visibility.Collapsed;
            FullScreenButton.Visibility = Visibility.Collapsed;

            poiOnRoutePerformanceProgressBar.Visibility = Visibility.Visible;
            poiOnRoutePerformanceProgressBar.IsIndeterminate = true;
        }
        #endregion

        #region SEVER COMMUNICATION
        /// <summary>
        /// At most one refresh is pending: the old timer is disposed and a single-shot timer starts
        /// for timeout ms.
        /// </summary>
        private void ScheduleDorvadexDataUpdate(int timeout)
        {
            CleanupRefreshTimer();
            m_timerRefresh = new Timer(m_timercb, null 
                        , timeout, System.Threading.Timeout.Infinite);
        }

        private void CleanupRefreshTimer()
        {
            if (m_timerRefresh != null)
            {
                m_timerRefresh.Dispose();
                m_timerRefresh = null;
            }
        }

        private void OnTimerFetchDataCallback(object obj)
        {
            // Runs on a pool thread, so FetchDataExec is queued on the UI thread;
            // OnLoginSuccessFullEvent also calls this directly for an immediate fetch.
            Dispatcher.BeginInvoke(() =>
            {
                FetchDataExec();
            });
        }

        private void SubscribeToEvents()
        {
            // Delegates are created once, so subscribing and unsubscribing use the same instances.
            if (m_incidentInBoxListUpdatedEvent == null)
            {
                m_incidentInBoxListUpdatedEvent = new TrafficClient.IncidentInBoxListUpdated(OnIncidentsInBoxReceivedEvent);
            }
            TrafficClient.Instance.IncidentInBoxListUpdatedEvent += m_incidentInBoxListUpdatedEvent;

            if (m_loginSuccessFullEvent == null)
            {
                m_loginSuccessFullEvent = new TrafficClient.LoginSuccessFull(OnLoginSuccessFullEvent);
            }
            TrafficClient.Instance.LoginSuccessFullEvent += m_loginSuccessFullEvent;

            if (m_incidentsRequestFailedEvent == null)
            {
                m_incidentsRequestFailedEvent = new TrafficClient.IncidentInBoxRequestFailed(OnIncidentsRequestFailedEvent);
            }
            TrafficClient.Instance.IncidentInBoxRequestFailedEvent += m_incidentsRequestFailedEvent;

            // Added as a new delegate; the equal delegate built in UnsubscribeFromEvents removes
            // it, because delegates for the same method and target compare equal.
            App.ForecastTimeSelected += new App.ForecastTimeSelectedDelegate(OnForecastTimeSelectedEvent);
        }

        private void UnsubscribeFromEvents()
        {
            if (m_incidentInBoxListUpdatedEvent != null)
            {
                TrafficClient.Instance.IncidentInBoxListUpdatedEvent -= m_incidentInBoxListUpdatedEvent;
            }

            if (m_incidentsRequestFailedEvent != null)
            {
                TrafficClient.Instance.IncidentInBoxRequestFailedEvent -= m_incidentsRequestFailedEvent;
            }

            if (m_loginSuccessFullEvent != null)
            {
                TrafficClient.Instance.LoginSuccessFullEvent -= m_loginSuccessFullEvent;
            }

            App.ForecastTimeSelected -= new App.ForecastTimeSelectedDelegate(OnForecastTimeSelectedEvent);
        }
        #endregion

        #region SEVER COMMUNICATION: LOGIN
        /// <summary>
        /// Raised when a login attempt ends. On failure, it shows the connection error (at most
        /// once), restores the controls and retries after LOGIN_RETRY_DELAY. On success, it allows
        /// error messages again, passes on the zoom, and fetches at once if the map already has a
        /// position.
        /// </summary>
        private void OnLoginSuccessFullEvent(HttpErrorCode code, string msg)
        {
            if (!TrafficClient.Instance.IsLoggedIn())
            {
                if (msg == null)
                {
                    msg = "";
                }
                Dispatcher.BeginInvoke(() =>
                {
                    ShowConnectionError(code, false);
                });
                Dispatcher.BeginInvoke(() =>
                {
                    DoWait(false);
                });
                // The retry goes through FetchDataExec, whose TryLogin starts the next attempt.
                ScheduleDorvadexDataUpdate(LOGIN_RETRY_DELAY);
                return;
            }
            hideConnectionError = false;
            App.OnZoomLevelChanged(m_mapObject.TargetZoomLevel);

            if (m_bPositionReady)
            {
                OnTimerFetchDataCallback(null);
            }
        }

        /// <summary>
        /// Restores the controls and reports a general network error, subject to the once-only
        /// rule.
        /// </summary>
        private void RetryLogin(string msg)
        {
            Dispatcher.BeginInvoke(() =>
            {
                DoWait(false);
            });
            
            ShowConnectionError(HttpErrorCode.HTTP_ERROR_GENERAL, false);
        }
        #endregion

        #region SEVER COMMUNICATION: INCIDENTS
        #region INCIDENTS IN BOX

        private void OnIncidentsInBoxReceivedEvent()
        {
            // Pins are rebuilt on the UI thread from the client's updated list.
            Dispatcher.BeginInvoke(() =>
            {
                FillIncidentList();
            });
        }

        private void OnIncidentsRequestFailedEvent(HttpErrorCode code, string msg)
        {
            Dispatcher.BeginInvoke(() =>
            {
                ShowConnectionError(code, false);
            });

            Dispatcher.BeginInvoke(() =>
            {
                DoWait(false);
            });
            // Only general network errors are retried, after LOGIN_RETRY_DELAY; other codes
            // schedule nothing here.
            if (code == HttpErrorCode.HTTP_ERROR_GENERAL)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    ScheduleDorvadexDataUpdate(LOGIN_RETRY_DELAY);
                });
            }
        }

        private void RequestNewIncidents()
        {
            // Sends the target bounding box and the map's pixel height to TrafficClient. The
            // height uses Height and falls back to ActualHeight; a NaN or infinite height cancels
            // the request.
            LocationRect locatioRect = m_mapObject.TargetBoundingRectangle;
            double locationRectHeight = (int)m_mapObject.Height;
            if (locationRectHeight <= 0)
            {
                locationRectHeight = m_mapObject.ActualHeight;
            }

            if (double.IsNaN(locationRectHeight))
            {
                return;
            }

            if (double.IsInfinity(locationRectHeight))
            {
                return;
            }

            // After the expiry time, a full reload is forced even for an unchanged box.
            if (IncidentsExpireDate < DateTime.Now)
            {
                TrafficClient.Instance.bForceUpdateIncidentsInBox = true;
            }

            // false means the client starts no request, so pins are redrawn from the current list.
            // true means a request is running, and the progress bar stays until the list arrives.
            if (!TrafficClient.Instance.SetArea(locatioRect, locationRectHeight))
            {
                Dispatcher.BeginInvoke(() =>
                {
                    FillIncidentList();
                });
                return;
            }
            Dispatcher.BeginInvoke(() =>
            {
                DoWait(true);
            });
        }
        #endregion

        #region HELPER STUFF

        /// <summary>
        /// Called when the user starts moving the map, so requests for the old box are stopped and
        /// the controls restored.
        /// </summary>
        private void StopRequests()
        {
            Dispatcher.BeginInvoke(() =>
            {
                DoWait(false);
            });
            TrafficClient.Instance.StopMapRequests();
        }

        /// <summary>
        /// The main fetch step run by every timer. If TryLogin returns false, it shows progress and
        /// returns, leaving the next step to the login event. With no position and no GPS signal,
        /// it falls back to the default position and tells the user GPS is needed; otherwise, it
        /// requests incidents.
        /// </summary>
        private void FetchDataExec()
        {
            if (!TrafficClient.Instance.TryLogin())
            {
                Dispatcher.BeginInvoke(() =>
                {
                    DoWait(true);
                });
                return;
            }

            if (!m_bPositionReady && !TrafficClient.Instance.hasGPSSignal)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    SetDefaultPosition();
                });

                Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show(StringResource.TXT_APPLICATION_NEEDS_GPS2);
                });
            }
            else
            {
                RequestNewIncidents();
            }
            // With 90000 ms, the expiry lies 89 s ahead, so the automatic fetch 90 s later always
            // finds it passed and forces a reload.
            IncidentsExpireDate = DateTime.Now.AddMilliseconds(AUTO_UPDATE_DELAY - 1000);
            ScheduleDorvadexDataUpdate(AUTO_UPDATE_DELAY);
        }
        #endregion

        #region INCIDENT LIST
        /// <summary>
        /// Turns the client's incident list into bindable pin items: incidents are grouped first
        /// when zoomed out, then each gets an icon by type. The list becomes null when the zoom
        /// level wants no pins or there are no incidents; PopulateIncidentsInBoxPinLayer then binds
        /// or unbinds it.
        /// </summary>
        private void FillIncidentList()
        {
            MapIncidentsList mapIncidentsList = new MapIncidentsList();

            // ZoomManager's current level decides whether this zoom shows traffic pins at all.
            if ((!ZoomManager.Instance.CurrentZoomLevel.GetTrafficPins)
                || (TrafficClient.Instance.IncidentsInBoxList.Count == 0))
            {
                m_incidentList = null;
            }
            else
            {
                List<IncidentObject> list = TryGroupIncidentsInBoxList();

                for (int i = 0; i < list.Count; ++i)
                {
                    IncidentListItem item = new IncidentListItem();
                    item.obj = list[i];
                    item.shortDesc = item.obj.shortDesc;
                    item.Position = item.obj.coordinate;
                    item.NumberString = "";

                    switch (item.obj.eventType)
                    {
                        case IncidentTypes.ConstructionType:
                            item.IconPath1 = ImageCache.Instance.getImage(@"Bitmap\Incidents\SmallMapUgiConstruction.png");
                            break;

                        case IncidentTypes.AccidentType:
                            item.IconPath1 = ImageCache.Instance.getImage(@"Bitmap\Incidents\SmallMapUgiAccident.png");
                            break;

                        case IncidentTypes.EventType:
                            item.IconPath1 = ImageCache.Instance.getImage(@"Bitmap\Incidents\SmallMapUgiEvent.png");
                            break;
                        case IncidentTypes.GroupType:
                            item.IconPath1 = ImageCache.Instance.getImage(@"Bitmap\Incidents\SmallMapUgiSeveralMessages.png");
                            // A group always shows a count of at least 1.
                            if (item.obj.numberOFGrouppedIncidents < 1)
                            {
                                item.obj.numberOFGrouppedIncidents = 1;
                            }

                            // The font shrinks with the number of digits: one digit gives 40,
                            // otherwise 60 divided by the digit count, never below 10. Examples:
                            // 12 has 2 digits and gives 30, 150 gives 20, and 100000 gives 10.
                            int iSize = 40;

                            item.NumberString = item.obj.numberOFGrouppedIncidents.ToString();
                            int iNumbers = (int)(1 + Math.Log10(item.obj.numberOFGrouppedIncidents));
                            if (iNumbers <= 1)
                            {
                                iSize = 40;
                            }
                            else
                            {
                                iSize = 60 / iNumbers;
                            }

                            if (iSize < 10)
                            {
                                iSize = 10;
                            }

                            item.FontSizeString = iSize.ToString();
                            break;
                        // Unknown types use the accident icon.
                        default:
                            item.IconPath1 = ImageCache.Instance.getImage(@"Bitmap\Incidents\SmallMapUgiAccident.png");
                            break;
                    }
                    mapIncidentsList.Add(item);
                }

                // An empty result is stored as null, like the no-pins case.
                if (mapIncidentsList.Count == 0)
                {
                    mapIncidentsList = null;
                }
                m_incidentList = mapIncidentsList;
            }
            PopulateIncidentsInBoxPinLayer(TrafficClient.Instance.hideIncidents);
        }

        private void PopulateIncidentsInBoxPinLayer(bool hideIncidents)
        {
            // Pins are hidden when the user switched them off, when the forecast start time lies
            // in the future, or when the zoom level wants no pins.
            if (hideIncidents || TrafficClient.Instance.startTime > DateTime.Now 
                || !ZoomManager.Instance.CurrentZoomLevel.GetTrafficPins)
            {
                MapItemsControlName.ItemsSource = null;
            }
            else
            {
                try
                {
                    // A binding failure is only logged.
                    MapItemsControlName.ItemsSource = m_incidentList;
                }
                catch(Exception ex)
                {
                    MnLogger.Instance.Log("PopulateIncidentsInBoxPinLayer " + ex, MnLogger.Level.LEVEL_ALL);
                }
            }
            // Ends any progress display, so this is where a fetch visibly finishes.
            Dispatcher.BeginInvoke(() =>
            {
                DoWait(false);
            });
        }

        /// <summary>
        /// Groups incidents whose coordinates round to the same text key. Below a latitude span of
        /// 0.04, the list is returned untouched. Otherwise, precision follows the zoom index: 0
        /// decimals for 3 and 4, 1 for 5 and 6, 2 for 7, and (2/7 * index) truncated for the rest.
        /// At 1 decimal, 48.137,11.575 and 48.142,11.561 both become "48.1,11.6" and form one
        /// group.
        /// </summary>
        private List<IncidentObject> TryGroupIncidentsInBoxList()
        {
            List<IncidentObject> list = TrafficClient.Instance.IncidentsInBoxList;

            ZoomLevelObject zo = ZoomManager.Instance.CurrentZoomLevel;
            double latDelta = zo.LatitudeDelta;
            if (latDelta < 0.04)
            {
                return list;
            }

            //precition for comparing lats longs

            int index = zo.Index;
            int prec = (int)((2f / 7f) * index);

            switch (index)
            {
                case 3:
                case 4:
                    prec = 0;
                    break;
                case 5:
                case 6:
                    prec = 1;
                    break;
                case 7:
                    prec = 2;
                    break;
                default: /* 8, 9, 10 */
                    break;
            }

            // Formatted with the current culture, so the key text depends on the device language
            // but stays consistent within one pass.
            String sFormat = "{0:F" + prec + "},{1:F" + prec + "}";

            Dictionary<String, List<IncidentObject>> dic = new Dictionary<String, List<IncidentObject>>();
            foreach (IncidentObject obj in list)
            {
                String key = String.Format(sFormat, obj.coordinate.Latitude, obj.coordinate.Longitude);
                List<IncidentObject> values = null;

                if (!dic.TryGetValue(key, out values))
                {
                    values = new List<IncidentObject>();
                    dic.Add(key, values);
                }
                values.Add(obj);
            }

            List<IncidentObject> ret = new List<IncidentObject>();
            // A key with one incident keeps the original object; two or more incidents become one
            // new group object.
            foreach (String key in dic.Keys)
            {
                List<IncidentObject> values = null;

                dic.TryGetValue(key, out values);
                if (values.Count == 1)
                {
                    ret.Add(values[0]);
                    continue;
                }
                IncidentObject grouped = new IncidentObject();
                grouped.SetEventType((int)IncidentTypes.GroupType);
                grouped.numberOFGrouppedIncidents = values.Count;

                LocationCollection locations = new LocationCollection();
                foreach (IncidentObject o in values)
                {
                    locations.Add(o.coordinate);
                }
                // The group pin sits at the centre of the incidents' bounding box. Each side is
                // then made at least 0.005 degrees and enlarged by 10 percent, so tapping a group
                // zooms to a view with a margin. Two incidents on one spot give 0.005 * 1.1 =
                // 0.0055 per side.
                grouped.groupLocation = LocationRect.CreateLocationRect(locations.ToArray());
                grouped.coordinate = grouped.groupLocation.Center;
                grouped.groupCoordinate = grouped.coordinate;

                if (grouped.groupLocation.Height < 0.005)
                {
                    grouped.groupLocation = new LocationRect(grouped.groupLocation.Center, grouped.groupLocation.Width, 0.005);
                }
                if (grouped.groupLocation.Width < 0.005)
                {
                    grouped.groupLocation = new LocationRect(grouped.groupLocation.Center, 0.005, grouped.groupLocation.Height);
                }
                grouped.groupLocation = new LocationRect(grouped.groupLocation.Center, grouped.groupLocation.Width * 1.1, grouped.groupLocation.Height * 1.1);

                ret.Add(grouped);
            }
            return ret;
        }
        #endregion
        #endregion

        #region MAP and USER interaction
        /// <summary>
        /// Updates ZoomManager for the given box and shows the pushpin layer only at levels that
        /// carry traffic pins.
        /// </summary>
        private void checkZoomLevelSettings(LocationRect rect)
        {
            ZoomLevelObject zoom = ZoomManager.Instance.SetZoomLevel(rect, m_mapObject.Height);

            if (zoom.GetTrafficPins)
            {
                mapPushPinLayer.Visibility = Visibility.Visible;
            }
            else
            {
                mapPushPinLayer.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows the button for the action opposite to the current hide state.
        /// </summary>
        private void UpdateHideIncidentsButton()
        {
            if (TrafficClient.Instance.hideIncidents)
            {
                buttonShowIncidents.Visibility = Visibility.Visible;
                buttonHideIncidents.Visibility = Visibility.Collapsed;
            }
            else
            {
                buttonShowIncidents.Visibility = Visibility.Collapsed;
                buttonHideIncidents.Visibility = Visibility.Visible;
            }
        }

        private void ShowHideIncidents()
        {
            TrafficClient.Instance.hideIncidents = (TrafficClient.Instance.hideIncidents ? false : true);
            Dispatcher.BeginInvoke(() =>
            {
                PopulateIncidentsInBoxPinLayer(TrafficClient.Instance.hideIncidents);
            });
        }

        /// <summary>
        /// Ignored until the first position is set. After that, a user move cancels running
        /// requests and the pending refresh, and ViewChangeEnd schedules a new one.
        /// </summary>
        private void OnMapObject_ViewChangeStart(object sender, MapEventArgs e)
        {
            if (!m_bPositionReady)
            {
                return;
            }

            StopRequests();
            CleanupRefreshTimer();
        }

        /// <summary>
        /// Handles event when user stop adjusting map position.
        /// Re-request new data.
        /// </summary>
        private void OnMapObject_ViewChangeEnd(object sender, MapEventArgs e)
        {
            // Turns animation back off after a group zoom. Once a position exists, it fetches
            // after REGULAR_UPDATE_DELAY, so quick successive moves lead to a single request.
            this.m_mapObject.AnimationLevel = AnimationLevel.None;

            if (!m_bPositionReady)
            {
                return;
            }

            ScheduleDorvadexDataUpdate(REGULAR_UPDATE_DELAY);
        }

        private void OnMapObject_MapZoom(object sender, MapZoomEventArgs e)
        {
            // A zoom past the tile source's range is marked handled, and the level is set to the
            // limit afterwards. Either way, the user's zoom stops GPS readings from moving the
            // map.
            if (e.ZoomDelta + m_mapObject.ZoomLevel > TrafficTileSource.MAX_ZOOM)
            {
                e.Handled = true;
                Dispatcher.BeginInvoke(() =>
                {
                    m_mapObject.ZoomLevel = TrafficTileSource.MAX_ZOOM;
                });
            }

            if (e.ZoomDelta + m_mapObject.ZoomLevel < TrafficTileSource.MIN_ZOOM)
            {
                e.Handled = true;
                Dispatcher.BeginInvoke(() =>
                {
                    m_mapObject.ZoomLevel = TrafficTileSource.MIN_ZOOM;
                });
            }

            MnLogger.Instance.Log("MapZoom : {0} - {1}", m_mapObject.ZoomLevel, m_mapObject.TargetZoomLevel);
            App.ZoomLevel = m_mapObject.TargetZoomLevel;
            ignoreGpsSignal = true;
        }

        private void OnMapObject_MapPan(object sender, MapDragEventArgs e)
        {
            MnLogger.Instance.Log("MapPan : {0} - {1}", m_mapObject.BoundingRectangle, m_mapObject.TargetBoundingRectangle);
            ignoreGpsSignal = true;
        }

        private void OnMapObjectPushPin_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Pushpins carry their IncidentObject in Tag. A group zooms the map to its padded box
            // with animation on; any other incident opens its detail page through
            // DetailedObjectAttributtes.
            Pushpin pushpin = (Pushpin)sender;

            IncidentObject incident = (IncidentObject)pushpin.Tag;

            if (incident == null)
            {
                return;
            }

            if (incident.eventType == IncidentTypes.GroupType)
            {
                m_mapObject.AnimationLevel = AnimationLevel.UserInput;
                Dispatcher.BeginInvoke(() =>
                {
                    ChangeMapPosition(incident.groupLocation);
                });
                return;
            }


            DetailedObjectAttributtes.Instance.Obj = incident;
            NavigationService.Navigate(new Uri("/Pages/IncidentDetailsPage.xaml", UriKind.RelativeOrAbsolute));
        }
        #endregion

        #region MAP Actions
        /// <summary>
        /// Shows a bounding box, limiting its latitude span to the tile source's range while
        /// keeping its shape. A box of height 2 * MAX_LAT_DIFF and width W becomes height
        /// MAX_LAT_DIFF and width W / 2. Nothing happens while a tile position is active.
        /// </summary>
        private void ChangeMapPosition(LocationRect rect)
        {
            if (tileEnteredCoordinates != null)
            {
                return;
            }

            m_bPositionReady = true;

            DoWait(false);

            // ZoomManager needs a height: ActualHeight is tried first, then Height, then 600 when
            // the value is NaN.
            double mapHeight = m_mapObject.ActualHeight;
            if (mapHeight <= 0)
            {
                mapHeight = m_mapObject.Height;
            }
            if (double.IsNaN(mapHeight))
            {
                mapHeight = 600;
            }

            if (rect.Height > TrafficTileSource.MAX_LAT_DIFF)
            {
                rect = new LocationRect(rect.Center, rect.Width * TrafficTileSource.MAX_LAT_DIFF / rect.Height, TrafficTileSource.MAX_LAT_DIFF);
            }

            if (rect.Height < TrafficTileSource.MIN_LAT_DIFF)
            {
                rect = new LocationRect(rect.Center, rect.Width * TrafficTileSource.MIN_LAT_DIFF / rect.Height, TrafficTileSource.MIN_LAT_DIFF);
            }

            // The client location is updated before SetView, so the next fetch uses the new
            // centre.
            TrafficClient.Instance.setMapLocation(rect.Center);
            m_mapObject.SetView(rect);

            ZoomManager.Instance.SetZoomLevel(rect, mapHeight);

            App.ZoomLevel = m_mapObject.TargetZoomLevel;
            MnLogger.Instance.Log("setView: height: {0}", mapHeight);
        }

        /// <summary>
        /// Centres the map at a point, with the zoom clamped to MIN_ZOOM..MAX_ZOOM. While a tile
        /// position is active, it replaces both arguments, so every caller lands on the tile. It
        /// also marks the position ready and ends the waiting display.
        /// </summary>
        private void ChangeMapPosition(GeoCoordinate location, double zoomLevel)
        {
            if (tileEnteredCoordinates != null)
            {
                location = tileEnteredCoordinates;
                zoomLevel = tileZoom;
            }

            m_bPositionReady = true;

            DoWait(false);

            if (zoomLevel > TrafficTileSource.MAX_ZOOM)
            {
                zoomLevel = TrafficTileSource.MAX_ZOOM;
            }

            if (zoomLevel < TrafficTileSource.MIN_ZOOM)
            {
                zoomLevel = TrafficTileSource.MIN_ZOOM;
            }

            App.ZoomLevel = zoomLevel;

            TrafficClient.Instance.setMapLocation(location);
            m_mapObject.SetView(location, zoomLevel);
            // ZoomManager receives the target box after SetView, so it matches the new view.
            ZoomManager.Instance.SetZoomLevel(m_mapObject.TargetBoundingRectangle, m_mapObject.Height);

            if (m_mapObject.Visibility != Visibility.Visible)
            {
                m_mapObject.Visibility = Visibility.Visible;
            }
        }

        private void CenterMap()
        {
            // Leaves search mode and turns GPS following back on before forcing the map onto the
            // GPS position.
            TrafficClient.Instance.isSearchMode = false;
            ignoreGpsSignal = false;
            SetNewGpsPosition(true);
        }

        /// <summary>
        /// Uses the watcher's position when its status is Ready, else the client's last one. The
        /// map moves when forced, when no position was set yet, or when the location changed. It
        /// also moves whenever the zoom is more than 1.5 from DEFAULT_MAP_ZOOM; that zoom is pulled
        /// back into 12.5..15.5 (17 becomes 15.5).
        /// </summary>
        private void SetNewGpsPosition(bool bForce)
        {
            GeoCoordinate newLoction = TrafficClient.Instance.GPSLocation;
            if (App.LocationServices.Status == GeoPositionStatus.Ready )
            {
                newLoction = App.LocationServices.Position.Location;
            }

            bool bGoTo = bForce || (!m_bPositionReady || TrafficClient.Instance.GPSLocation != newLoction);

            double newZoom = DEFAULT_MAP_ZOOM;
            double delta = 1.5;
            if(m_mapObject.TargetZoomLevel > DEFAULT_MAP_ZOOM + delta)
            {
                newZoom = DEFAULT_MAP_ZOOM + delta;
                bGoTo = true;
            }
            else if (m_mapObject.TargetZoomLevel < DEFAULT_MAP_ZOOM - delta)
            {
                newZoom = DEFAULT_MAP_ZOOM - delta;
                bGoTo = true;
            }
            else
            {
                newZoom = m_mapObject.TargetZoomLevel;
            }

            m_bPositionReady = true;

            TrafficClient.Instance.hasGPSSignal = true;
            TrafficClient.Instance.GPSLocation = newLoction;
            // The icon always moves, but the map follows only while GPS following is on and no
            // search result is shown.
            SetMapPositionIcon(TrafficClient.Instance.GPSLocation);

            if (!ignoreGpsSignal && !TrafficClient.Instance.isSearchMode)
            {
                if (bGoTo)
                {
                    ChangeMapPosition(newLoction, newZoom);
                }
            }
        }

        private void SetDefaultPosition()
        {
            // Runs at most once, as the first position; App.AppStates.lastGpsLocation, when set,
            // is preferred over ServerInfo.DEFAULT_LOCATION.
            if (m_bPositionReady)
            {
                return;
            }

            m_bPositionReady = true;
            DoWait(false);

            GeoCoordinate loc = ServerInfo.DEFAULT_LOCATION;
            if (App.AppStates.lastGpsLocation != null)
            {
                loc = App.AppStates.lastGpsLocation;
            }

            TrafficClient.Instance.GPSLocation = loc;
            SetMapPositionIcon(TrafficClient.Instance.GPSLocation);

            ChangeMapPosition(loc, DEFAULT_MAP_ZOOM);
        }

        private void OnZoomInBtn_Click(object sender, RoutedEventArgs e)
        {
            m_mapObject.ZoomLevel += 1;
        }

        private void OnZoomOutBtn_Click(object sender, RoutedEventArgs e)
        {
            m_mapObject.ZoomLevel -= 1;
        }

        private void OnIncidentsBtn_Click(object sender, RoutedEventArgs e)
        {
            ShowHideIncidents();
            UpdateHideIncidentsButton();
        }

        private void OnForecastBtn_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                ShowHideForecastPanel();
            });
        }

        private void OnFullScreenBtn_Click(object sender, RoutedEventArgs e)
        {
            // The flag flips now, and the controls follow on the dispatcher.
            m_bFullScreenMode = !m_bFullScreenMode;

            Dispatcher.BeginInvoke(() =>
            {
                HandleFullScreen();
            });
        }
        #endregion

        #region Search Box

        private void OnSearchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter starts the search.
            if (e.Key == Key.Enter)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    DoSearch();
                });
            }
        }

        /// <summary>
        /// Moving focus to the page closes the keyboard, and dropping the tile position lets the
        /// result move the map. Empty text or a search already running does nothing. The text is
        /// decorated by TrafficClient and sent with the map's application ID; any exception is
        /// swallowed and no progress is shown.
        /// </summary>
        private void DoSearch()
        {
            this.Focus();
            setTileCoordinatesToZero();
            if (SearchTextBox.Text.Length > 0 && !m_searchController.SearchInProgress())
            {
                try
                {
                string result = SearchTextBox.Text;
                    result = TrafficClient.Instance.decorateSearchString(result);
            
                m_searchController.ExecuteBingSearch(result, ((ApplicationIdCredentialsProvider)m_mapObject.CredentialsProvider).ApplicationId);
                Dispatcher.BeginInvoke(() =>
                {
                    DoWait(true);
                });
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// On success, the result is shown. No results shows a message, and any other code shows a
        /// forced network error. Both failure cases end progress here; on success,
        /// ChangeMapPosition ends it.
        /// </summary>
        private void OnFinishedSearch(int iSearchType)
        {
            if (iSearchType == (int)SearchManager.SearchResultCode.SEARCH_SUCCESS)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    SearchSuccess();
                });
            }
            else
            {
                if (iSearchType == (int)SearchManager.SearchResultCode.SEARCH_NO_RESULTS)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        MessageBox.Show(StringResource.TXT_WIDGET_ERROR_CODE_6);
                    });
                }
                else
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        ShowConnectionError(HttpErrorCode.HTTP_ERROR_GENERAL, true);
                    });
                }

                Dispatcher.BeginInvoke(() =>
                {
                    DoWait(false);
                });
            }
        }

        public void SearchSuccess()
        {
            // Takes the last geocode result; the search text, display name and best view go to
            // SetLocationInfo.
            GeocodeResult res = m_searchController.GetLastBingSearchResult();
            Dispatcher.BeginInvoke(() =>
            {
                SetLocationInfo(SearchTextBox.Text, res.DisplayName, res.BestView);
            });
        }

        /// <summary>
        /// Stores the search in TrafficClient so InitializeGPS can restore it on a later visit, and
        /// enters search mode, which stops GPS readings from moving the map.
        /// </summary>
        public void SetLocationInfo(string text, string name, Microsoft.Phone.Controls.Maps.Platform.Rectangle bestView)
        {
            TrafficClient.Instance.lastSearchName = name;
            TrafficClient.Instance.lastSearchValue = text;
            TrafficClient.Instance.lastSearchRect = bestView;
            TrafficClient.Instance.isSearchMode = true;

            ChangeMapPosition((LocationRect)bestView);
        }

        private void OnSearchBtn_Click(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
            ShowSearchPanel();
            });
        }

        /// <summary>
        /// Opening search closes the forecast panel; the last search text is fully selected, so
        /// typing replaces it.
        /// </summary>
        private void ShowSearchPanel()
        {
            HideForecastPanel();

            SearchPanel.Visibility = Visibility.Visible;

            if (TrafficClient.Instance.lastSearchValue != null && TrafficClient.Instance.lastSearchValue.Length > 0)
            {
                SearchTextBox.Text = TrafficClient.Instance.lastSearchValue;
            }
            SearchTextBox.SelectionStart = 0;
            SearchTextBox.SelectionLength = SearchTextBox.Text.Length;
            this.SearchTextBox.Focus();
        }

        /// <summary>
        /// Subscribed on each visit and removed in UnsubscribeSearch, keeping one handler on the
        /// shared SearchManager.
        /// </summary>
        private void InitSearchPanel()
        {
            m_searchController = SearchManager.Instance;
            m_searchHandler = new SearchFinishedHandler(OnFinishedSearch);
            m_searchController.FinishedSearch += m_searchHandler;
        }

        private void UnsubscribeSearch()
        {
            if (m_searchController != null && m_searchHandler != null)
            {
                m_searchController.FinishedSearch -= m_searchHandler;
            }
        }
        #endregion

        #region Forecast Panel
        /// <summary>
        /// DateTime.MinValue arrives when no forecast time is chosen and enables the incidents
        /// button; any other time disables it while the panel is open. The time is kept for page
        /// state and applied to the client only while the panel is visible.
        /// </summary>
        public void OnForecastTimeSelectedEvent(DateTime time)
        {
            if (time == DateTime.MinValue)
            {
                IncidentsButton.IsEnabled = true;
            }
            else if (ForecastView.Visibility == Visibility.Visible)
            {
                IncidentsButton.IsEnabled = false;
            }

            m_forecast_LastTimeSelected = time;

            if (ForecastView.Visibility == Visibility.Visible)
            {
                UpdateStartTime(time);
            }
        }

        /// <summary>
        /// The forecast panel reopens on load if it was open when the page was left; errors reading
        /// the state are ignored.
        /// </summary>
        private void OnForecastView_Loaded(object sender, RoutedEventArgs e)
        {
            object value;

            try
            {
                value = false;
                if (State.TryGetValue("ForecastBarOpen", out value) && (bool)value)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        ShowForcast(true);
                    });
                }
            }
            catch
            {
            }
        }

        private void OnCancelForecast_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
            HideForecastPanel();
            });
        }

        /// <summary>
        /// Toggles the forcast panel from sgowing to not displaying on the map
        /// </summary>
        private void ShowHideForecastPanel()
        {
            // The search and forecast panels are never open together.
            if (SearchPanel.Visibility == Visibility.Visible)
            {
                SearchPanel.Visibility = Visibility.Collapsed;
            }

            if (ForecastView.Visibility == Visibility.Collapsed)
            {
                ShowForcast(false);
            }
            else
            {
                HideForecastPanel();
            }
        }

        /// <summary>
        /// Shows the forcast panel when the user toggles
        /// </summary>
        private void ShowForcast(bool bFromNavigatedTo)
        {
            // The saved time is used only when restoring from page state; otherwise the slider
            // starts from DateTime.MinValue.
            object value;

            if (bFromNavigatedTo && State.TryGetValue("ForecastTime", out value))
            {
                m_forecast_LastTimeSelected = (DateTime)value;
            }
            else
            {
                value = DateTime.MinValue;
            }

            bool couldBeVisivle;

            // On the first opening after navigation, the panel is shown at zero opacity, then
            // after 0.1 s hidden and shown again at full opacity. If it was already visible, it
            // stays opaque throughout.
            if (m_ForecastFirstRun)
            {
                couldBeVisivle = false;
                if (ForecastView.Visibility == Visibility.Visible)
                {
                    couldBeVisivle = true;
                }

                ForecastView.Visibility = Visibility.Visible;
                App.OnShowForecastSlider((DateTime)value);
                if (!couldBeVisivle)
                {
                    ForecastView.Opacity = 0;
                }

                DispatcherTimer timerForecast = new DispatcherTimer();
                timerForecast.Tick += delegate(object oo, EventArgs ee)
                {
                    timerForecast.Stop();
                    App.OnHideForecastSlider();
                    ForecastView.Visibility = Visibility.Collapsed;
                    ForecastView.Opacity = 1;
                    m_ForecastFirstRun = false;
                    App.OnShowForecastSlider((DateTime)value);
                    ForecastView.Visibility = Visibility.Visible;
                };
                timerForecast.Interval = TimeSpan.FromSeconds(0.1);
                timerForecast.Start();
            }
            else
            {
                App.OnShowForecastSlider((DateTime)value);
                ForecastView.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hides the forcast panel when the user toggles
        /// </summary>
        private void HideForecastPanel()
        {
            // Closing resets the client to the present, which redraws pins if the start time
            // changed.
            if (ForecastView.Visibility == Visibility.Visible)
            {
                App.OnHideForecastSlider();
                ForecastView.Visibility = Visibility.Collapsed;

                IncidentsButton.IsEnabled = true;
                UpdateStartTime(DateTime.Now);
            }
        }

        private void UpdateStartTime(DateTime value)
        {
            // SetStartTime returning true means the time changed, so the pin layer is rebuilt; a
            // future time hides it.
            if (TrafficClient.Instance.SetStartTime(value))
            {
                Dispatcher.BeginInvoke(() =>
                {
                    PopulateIncidentsInBoxPinLayer(TrafficClient.Instance.hideIncidents);
                });
            }
        }

        private void UpdateForecastButton()
        {
        }
        #endregion
        #region Request handling
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // Back first leaves full screen, then closes the forecast panel; only when neither is
            // open does navigation go back as usual.
            if (e.Cancel)
            {
                return;
            }

            if (m_bFullScreenMode)
            {
                m_bFullScreenMode = false;

                Dispatcher.BeginInvoke(() =>
                {
                    HandleFullScreen();
                });
                e.Cancel = true;
                return;
            }

            if (ForecastView.Visibility == Visibility.Visible)
            {
                HideForecastPanel();
                e.Cancel = true;
                return;
            }
        }

        private void GoToFullMapMode()
        {
            m_bFullScreenMode = true;
            Dispatcher.BeginInvoke(() =>
            {
                HandleFullScreen();
            });
        }

        private void HandleFullScreen()
        {
            // Full screen hides the app bar, title, search panel and system tray. Leaving it
            // restores them, with the tray shown only in portrait.
            if (m_bFullScreenMode)
            {
                ApplicationBar.IsVisible = false;
                TitelGrid.Visibility = Visibility.Collapsed;
                SearchPanel.Visibility = Visibility.Collapsed;
                SystemTray.IsVisible = false;
            }
            else
            {
                ApplicationBar.IsVisible = true;
                TitelGrid.Visibility = Visibility.Visible;
                SystemTray.IsVisible = !IsLandscape(Orientation);
            }

            Dispatcher.BeginInvoke(() =>
            {
                UpdateFullScreenButton();
            });
        }

        private void UpdateFullScreenButton()
        {
            if (m_bFullScreenMode)
            {
                buttonExitFullScreen.Visibility = Visibility.Visible;
                buttonFullScreen.Visibility = Visibility.Collapsed;
            }
            else
            {
                buttonFullScreen.Visibility = Visibility.Visible;
                buttonExitFullScreen.Visibility = Visibility.Collapsed;
            }
        }

        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            App.OnOrientationChanged(sender, e);
            // The tray is shown only in portrait and outside full screen.
            SystemTray.IsVisible = (!IsLandscape(e.Orientation) && !m_bFullScreenMode);
        }

        private bool IsLandscape(PageOrientation orient)
        {
            switch (orient)
            {
                case PageOrientation.Landscape:
                case PageOrientation.LandscapeLeft:
                case PageOrientation.LandscapeRight:
                    return true;
            }
            return false;
        }

        private void HideTrialMenuItem()
        {
            // Trial copies keep the ad panel. A bought copy removes the purchase item once,
            // relying on it being at index 0, and hides the ad panel.
            if (DorvadexUtils.IsTrial())
            {
                AdsStackPanel.Visibility = Visibility.Visible;
                return;
            }

            if (!hasTrialMenuItem)
            {
                return;
            }

            hasTrialMenuItem = false;

            if (ApplicationBar.MenuItems.Count <= 0)
            {
                return;
            }

            ApplicationBarMenuItem menuItem = ApplicationBar.MenuItems[0] as ApplicationBarMenuItem;
            if (menuItem != null)
            {
                menuItem.IsEnabled = false;
                ApplicationBar.MenuItems.RemoveAt(0);
            }
            AdsStackPanel.Visibility = Visibility.Collapsed;
        }

        private void LoadRegionAppID()
        {
            try
            {
                // The key may be missing on a fresh start, and failures are ignored.
                object value = "1";

                if (State.TryGetValue("regionIdForMarketPlace", out value))
                {
                    lastRegionIdForMarketPlace = (string)value;
                }
            }
            catch
            {
            }
        }

        private void SaveRegionAppID()
        {
            // Saved on each departure, from the current map location.
            State["regionIdForMarketPlace"] = GetRegionAppId();
        }

        private void GotoMarketPlace()
        {
            // Opens the store details for the region's app; the task is shown from the dispatcher.
            MarketplaceDetailTask marketPlaceDetailTask = new MarketplaceDetailTask();
            marketPlaceDetailTask.ContentIdentifier = GetRegionAppId();

            marketPlaceDetailTask.ContentType = MarketplaceContentType.Applications;
            Dispatcher.BeginInvoke(() =>
            {
                marketPlaceDetailTask.Show();
            });
        }

        private string GetRegionAppId()
        {
            string sRegion = "" ;
            // Picks one of two marketplace content IDs by whether the map longitude is below
            // TrafficClient.LONGITUDE_NA_BORDER.
            if (TrafficClient.Instance.mapLocation.Longitude < TrafficClient.LONGITUDE_NA_BORDER)
            {
                sRegion = "00000000-0000-0000-0000-000000000001"; /* na */
            }
            else
            {
                sRegion = "00000000-0000-0000-0000-000000000002"; /* eu */
            }
            return sRegion;
        }

        private void PurchaseTheApp()
        {
            if (!DorvadexUtils.IsTrial())
            {
                return;
            }
            // With no ContentIdentifier set, the task shows the running application's store page.
            // Afterwards, the menu is checked again; while still a trial, HideTrialMenuItem only
            // keeps the ad panel.
            MarketplaceDetailTask task = new MarketplaceDetailTask();
            task.Show();
            HideTrialMenuItem();
        }
        
        #endregion Request handling

        #region Ads Events

        /// <summary>
        /// Restarts the Smaato ad control. Handlers are removed first so they are never attached
        /// twice. For a trial only, the control is configured from DorvadexUtils and started, and
        /// bSmaatoStarted is set; a bought copy keeps it collapsed.
        /// </summary>
        public void SubscribeToAdSmaatoEvents()
        {
            if (AdSmaatoControl == null)
            {
                return;
            }
            UnsubscribeFromAdSmaatoEvents();

            if (!DorvadexUtils.IsTrial())
            {
                bSmaatoStarted = false;
                AdSmaatoControl.Visibility = Visibility.Collapsed;
                return;
            }

            if (AdSmaatoControl != null)
            {
                AdSmaatoControl.Pub = DorvadexUtils.sAdSmaatoPublisherID;
                AdSmaatoControl.Adspace = DorvadexUtils.sAdSmaatoAdSpaceID;
                AdSmaatoControl.PopupAdDuration = DorvadexUtils.iAdSmaatoPopupAdDuration;
                AdSmaatoControl.NewAdAvailable += new SomaAdViewer.OnAdAvailable(NewSmaatoAdAvailable);
                AdSmaatoControl.AdError += new SomaAdViewer.OnAdError(SmatooAdError);
                AdSmaatoControl.ShowErrors = DorvadexUtils.bAdSmaatoAdShowErrors;
                AdSmaatoControl.Debug = DorvadexUtils.bAdSmaatoAdDebugMode;

                AdSmaatoControl.InitializeComponent();
                AdSmaatoControl.StartAds();
                bSmaatoStarted = true;
            }
        }

        private void UnsubscribeFromAdSmaatoEvents()
        {
            if (AdSmaatoControl == null)
            {
                return;
            }
            // New delegates for the same instance methods compare equal, so these removals match
            // the handlers added.
            AdSmaatoControl.AdError -= new SomaAdViewer.OnAdError(SmatooAdError);
            AdSmaatoControl.NewAdAvailable -= new SomaAdViewer.OnAdAvailable(NewSmaatoAdAvailable);
        }

        private void UnsubscribeFromW7Ads()
        {
            if (adMSControl == null)
            {
                return;
            }

            adMSControl.AdRefreshed -= new EventHandler(MicrosoftAdRefreshed);
            adMSControl.ErrorOccurred -= new EventHandler<AdErrorEventArgs>(MicrosoftAd_ErrorOccurred);
            // The ad's position watcher is released as well; SubscribeToW7Ads starts a new one.
            if (gcw != null)
            {
                gcw.PositionChanged -= new EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>>(gcw_PositionChanged);
                gcw.Dispose();
                gcw = null;
            }
        }

        /// <summary>
        /// Takes the first position reading, stops the watcher and passes the coordinates to the ad
        /// control.
        /// </summary>
        void gcw_PositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {             
            ((GeoCoordinateWatcher)sender).Stop();
            adMSControl.Latitude = e.Position.Location.Latitude;
            adMSControl.Longitude = e.Position.Location.Longitude;
        }

        /// <summary>
        /// Returns true when ads are set up for a trial copy. Returns false when there is no ad
        /// control, or when the app is bought, in which case the ad is collapsed. It subscribes
        /// again from scratch each time, starting a new position watcher; the slide animations are
        /// built only on the first successful call.
        /// </summary>
        public bool SubscribeToW7Ads()
        {
            if(adMSControl == null)
            {
                return false;
            }
            UnsubscribeFromW7Ads();

            if (DorvadexUtils.IsTrial())
            {
                adMSControl.AdRefreshed += new EventHandler(MicrosoftAdRefreshed);
                adMSControl.ErrorOccurred += new EventHandler<AdErrorEventArgs>(MicrosoftAd_ErrorOccurred);

                gcw = new GeoCoordinateWatcher();

                gcw.Start();
                gcw.PositionChanged += new EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>>(gcw_PositionChanged);

                if (bFirstRun)
                {
                    adMSControl.IsAutoCollapseEnabled = true;
                    adMSControl.Visibility = Visibility.Visible;
                    bWP7AdsAvailable = true;

                    adMSControl.Projection = pp1; // projection is applied

                    sB1 = new Storyboard();
                    dA1 = new DoubleAnimation();
                    sB2 = new Storyboard();
                    dA2 = new DoubleAnimation();


                    // Both slides share this 1500 ms duration.
                    tSpanOff = new TimeSpan(0, 0, 0, 0, 1500);
                    dA1.Duration = tSpanOff;
                    dA1.From = 0;
                    dA1.To = 480; // off screen
                    sB1.Children.Add(dA1);
                    
                    Storyboard.SetTarget(dA1, pp1);
                    Storyboard.SetTargetProperty(dA1, new PropertyPath(PlaneProjection.GlobalOffsetYProperty));

                    sB1.Completed += new EventHandler(sB1_Completed);

                    dA2.Duration = tSpanOff;
                    dA2.From = 480; // off screen
                    dA2.To = 0;
                    sB2.Children.Add(dA2);

                    Storyboard.SetTarget(dA2, pp1);
                    Storyboard.SetTargetProperty(dA2, new PropertyPath(PlaneProjection.GlobalOffsetYProperty));

                    sB2.Completed += new EventHandler(sB2_Completed);

                    bFirstRun = false;
                }
                return true;
            }
            else
            {
                if (adMSControl != null)
                {
                    adMSControl.Visibility = Visibility.Collapsed;
                    bWP7AdsAvailable = false;
                }
            }
            return false;
        }

        /// <summary>
        /// Each call after setup slides the ad out and back: the first starts sB1 and sets
        /// bRiseWP7Ads, and sB1's completion then starts sB2. A call during that slide starts sB2
        /// directly. Before setup, it only clears bFirstRun.
        /// </summary>
        public void setWP7AdsVisible()
        {
            if (adMSControl != null)
            {
                adMSControl.Visibility = Visibility.Visible;
                bWP7AdsAvailable = true;

                if (!bFirstRun)
                {
                    if (!bRiseWP7Ads)
                    {
                        bRiseWP7Ads = true;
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
            return;
        }

        /// <summary>
        /// The Smaato ad is shown only when the Microsoft ad is not available; otherwise, the
        /// Microsoft ad keeps priority and the Smaato control stays collapsed.
        /// </summary>
        private void NewSmaatoAdAvailable(object sender, System.EventArgs e)
        {
            // lets switch
            if (!bWP7AdsAvailable)
            {
                if (adMSControl.Visibility == Visibility.Visible)
                {
                    adMSControl.Visibility = Visibility.Collapsed;
                }
                AdSmaatoControl.Visibility = Visibility.Visible;
                return;
            }
            AdSmaatoControl.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// On a Smaato error, the Microsoft control is shown instead.
        /// </summary>
        private void SmatooAdError(object sender, string ErrorCode, string ErrorDescription)
        {
            AdSmaatoControl.Visibility = Visibility.Collapsed;
            adMSControl.Visibility = Visibility.Visible;
        }

        // Handler for ad refreshed events.
        public void MicrosoftAdRefreshed(object sender, EventArgs args)
        {
            // A refresh from the Microsoft control hides the Smaato ad and marks the Microsoft ad
            // available; a refresh from any other sender marks it unavailable.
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
        /// sB1 ends with the ad off screen. If a rise was pending, sB2 slides it back; otherwise
        /// the ad is collapsed and marked unavailable.
        /// </summary>
        private void sB1_Completed(object sender, EventArgs e)
        {
            if (adMSControl != null)
            {
                if (bRiseWP7Ads)
                {
                    sB2.Begin();
                    bRiseWP7Ads = false;
                }
                else
                {
                    adMSControl.Visibility = Visibility.Collapsed;
                    bWP7AdsAvailable = false;
                }
            }
        }

        private void sB2_Completed(object sender, EventArgs e)
        {
            if (adMSControl != null)
            {
                adMSControl.Visibility = Visibility.Visible;
                bWP7AdsAvailable = true;
            }
        }

        /// <summary>
        /// The ad is collapsed on its own dispatcher and marked unavailable, so the next Smaato ad
        /// can appear.
        /// </summary>
        private void MicrosoftAd_ErrorOccurred(object sender, AdErrorEventArgs e)
        {
            MnLogger.Instance.Log(e.Error.Message, MnLogger.Level.LEVEL_ALL);

            if (adMSControl != null)
            {
                adMSControl.Dispatcher.BeginInvoke(() =>
                {
                    adMSControl.Visibility = Visibility.Collapsed;
                });
                bWP7AdsAvailable = false;
                adMSControl.InvalidateArrange();
            }
        }

        /// <summary>
        /// Both ad timers are disposed and nulled, so a later setWaitForShowingAds builds a new
        /// start timer.
        /// </summary>
        public void CleanUpAdsTimers()
        {
            if (timerAds != null)
            {
                timerAds.Dispose();
                timerAds = null;
            }
            if (timerStart != null)
            {
                timerStart.Dispose();
                timerStart = null;
            }
        }
        #endregion

        private void OnMapObject_Loaded(object sender, RoutedEventArgs e)
        {
            // The tile link is read only once the map control has loaded, since applying it moves
            // the map.
            Dispatcher.BeginInvoke(() =>
                {
                    LoadTile();
                }
            );
        }

        private void OnMapTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Any tap, double tap or drag on the map returns control to the user by dropping the
            // tile position.
            setTileCoordinatesToZero();
        }

        private void OnMapDoubleTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            setTileCoordinatesToZero();
        }

        private void OnMapMouseMove(object sender, MouseEventArgs e)
        {
            setTileCoordinatesToZero();
        }

        /// <summary>
        /// Clearing it ends the override in ChangeMapPosition and keeps InitializeGPS from choosing
        /// the tile branch.
        /// </summary>
        private void setTileCoordinatesToZero()
        {
            if (tileEnteredCoordinates != null)
            {
                tileEnteredCoordinates = null;
            }
        }

        private void OnSearchRectangle_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Tapping the search rectangle starts the same search as Enter.
            Dispatcher.BeginInvoke(() =>
            {
                DoSearch();
            });
        }

        private void OnCancelSearch_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Cancel only hides the panel; the last search text stays in TrafficClient.
            if (SearchPanel.Visibility == Visibility.Visible)
            {
                SearchPanel.Visibility = Visibility.Collapsed;
            }
        }
    }
}
