/*
 * Shows one traffic incident as text, a map pin and action buttons, and sends cancel, confirm or
 * delete requests for it to the server. The incident comes from the shared
 * DetailedObjectAttributtes instance, or from the page's saved State after the app was suspended.
 * OnNavigatedTo runs GetParam, then LoadData, which ends in AddPushPin, and then starts the ads;
 * OnNavigatedFrom saves the incident and removes every handler again. A button sets IncidentState
 * before its request, and OnDorvadexRequestCompleted reads it to pick the local state to save. In
 * trial mode a Microsoft ad control and a Smaato control share the ad slot; bWP7AdsAvailable
 * decides which one shows.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Windows.Resources;
using Microsoft.Phone.Info;
using System.Net.NetworkInformation;
using Microsoft.Phone.Controls.Maps;
using System.IO.IsolatedStorage;
using traffic4all.Dorvadex;
using traffic4all.Dorvadex.Common;
using traffic4all.Dorvadex.Requests;
using traffic4all.DebugCode;
using System.Threading;
using SOMAWP7;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Advertising;

namespace traffic4all.Pages
{
    public partial class IncidentDetailsPage : PhoneApplicationPage
    {
        /// <summary>
        /// One-shot timer that calls startListeningForAds on a thread-pool thread; it is created
        /// once, rearmed with Change and released by CleanUpAdsTimers.
        /// </summary>
        private Timer timerStart;
        private TimerCallback timercbStart;
        /// <summary>
        /// sB1 and dA1 move pp1's GlobalOffsetY from 0 to 480, and sB2 and dA2 move it back from
        /// 480 to 0, each over tSpanOff. They stay null until SubscribeToW7Ads first runs in trial
        /// mode.
        /// </summary>
        private Storyboard sB1;
        private DoubleAnimation dA1;
        private Storyboard sB2;
        private DoubleAnimation dA2;
        /// <summary>
        /// Projection given to the Microsoft ad control; both storyboards animate this one
        /// instance.
        /// </summary>
        private PlaneProjection pp1 = new PlaneProjection();
        private TimeSpan tSpanOff;
        private GeoCoordinateWatcher gcw;
        private bool bTrial = true;
        /// <summary>
        /// True while the Microsoft ad counts as shown; NewSmaatoAdAvailable shows the Smaato ad
        /// only while this is false.
        /// </summary>
        private bool bWP7AdsAvailable = false;
        /// <summary>
        /// True until the ad storyboards are built; SubscribeToW7Ads and setWP7AdsVisible both
        /// clear it.
        /// </summary>
        private bool bFirstRun = true;
        /// <summary>
        /// Incident on screen; set by GetParam and written to State in OnNavigatedFrom.
        /// </summary>
        public IncidentObject _incidentObject;
        /// <summary>
        /// A single delegate instance, so the -= in OnDorvadexRequestCompleted removes the same
        /// handler that the click methods added.
        /// </summary>
        private SimpleRequest.RequestCompleted DorvadexRequestCompletedEvent;
        private CancelIncidentRequest m_CancelIncidentRequest;
        private ReviewIncidentRequest m_ReviewIncidentRequest;
        /// <summary>
        /// Picks what setWP7AdsVisible starts: false starts sB1, and sB1_Completed then plays sB2
        /// and resets it to false.
        /// </summary>
        private bool bRiseWP7Ads = false;
        /// <summary>
        /// Set by the button handlers and read by OnDorvadexRequestCompleted to tell the three
        /// request kinds apart.
        /// </summary>
        public DORVADEX_IncidentDetails IncidentState = DORVADEX_IncidentDetails.DORVADEXIncidentEMPTY;


        /// <summary>
        /// Rebuilt by every AddPushPin as a one-item list, so the map only ever holds the current
        /// incident's pin.
        /// </summary>
        private List<IncidentListItem> incidentList;

        /// <summary>
        /// The request delegate is created before InitializeComponent. The ad delay is queued on
        /// the Dispatcher, so it runs after the constructor has returned.
        /// </summary>
        public IncidentDetailsPage()
        {
            DorvadexRequestCompletedEvent = new SimpleRequest.RequestCompleted(OnDorvadexRequestCompleted);

            InitializeComponent();

            Dispatcher.BeginInvoke(() =>
            {
                setWaitForShowingAds(5000);
            });
        }

        /// <summary>
        /// Timer callback with a null state argument. It runs off the UI thread, so InitAds is sent
        /// through the Dispatcher because it touches controls.
        /// </summary>
        public void startListeningForAds(object obj)
        {
            Dispatcher.BeginInvoke(() =>
            {

                InitAds();
            });
        }

        /// <summary>
        /// Only the Microsoft ads start here; the Smaato control is started from OnNavigatedTo.
        /// </summary>
        public void InitAds()
        {
            bTrial = DorvadexUtils.IsTrial();
            if (bTrial)
                SubscribeToW7Ads();
        }

        /// <summary>
        /// With no network the method queues itself again through the Dispatcher with no delay, and
        /// keeps doing so until the network is up. The timer is then armed with 3000 ms, not the
        /// first 5000.
        /// </summary>
        public void setWaitForShowingAds(int timeout)
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                Dispatcher.BeginInvoke(() =>
                {
                    setWaitForShowingAds(3000);
                });
                return;
            }
            // If the timer already exists, Change rearms it. Timeout.Infinite as the period makes
            // each arming fire once.
            timercbStart = new TimerCallback(startListeningForAds);
            if (this.timerStart == null)
            {
                this.timerStart = new Timer(timercbStart, null, timeout, Timeout.Infinite);
            }
            else
            {
                this.timerStart.Change(timeout, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Lets a Smaato ad show until a Microsoft ad refresh sets the flag again.
        /// </summary>
        public void InitStartValuesForAds()
        {
            bWP7AdsAvailable = false;
        }

        /// <summary>
        /// Called on every OnNavigatedTo. Unsubscribing first keeps one handler per event. Outside
        /// trial mode the control is only collapsed. Otherwise it is set up from the DorvadexUtils
        /// values and started.
        /// </summary>
        public void SubscribeToAdSmaatoEvents()
        {
            if (AdSmaatoControl == null)
                return;
            UnsubscribeFromAdSmaatoEvents();
            if (!DorvadexUtils.IsTrial())
            {
                this.AdSmaatoControl.Visibility = Visibility.Collapsed;
                return;
            }

            AdSmaatoControl.Pub = DorvadexUtils.sAdSmaatoPublisherID;
            AdSmaatoControl.Adspace = DorvadexUtils.sAdSmaatoAdSpaceID;
            AdSmaatoControl.PopupAdDuration = DorvadexUtils.iAdSmaatoPopupAdDuration;
            AdSmaatoControl.NewAdAvailable += NewSmaatoAdAvailable;
            AdSmaatoControl.AdError += SmatooAdError;
            AdSmaatoControl.ShowErrors = DorvadexUtils.bAdSmaatoAdShowErrors;
            AdSmaatoControl.Debug = DorvadexUtils.bAdSmaatoAdDebugMode;
            AdSmaatoControl.InitializeComponent();
            AdSmaatoControl.StartAds();
        }

        private void UnsubscribeFromAdSmaatoEvents()
        {
            if (AdSmaatoControl == null)
                return;
            AdSmaatoControl.AdError -= SmatooAdError;
            AdSmaatoControl.NewAdAvailable -= NewSmaatoAdAvailable;
        }

        /// <summary>
        /// Removing a freshly made delegate works because delegates compare equal by target and
        /// method.
        /// </summary>
        private void UnsubscribeFromW7Ads()
        {
            if (adMSControl == null)
                return;
            adMSControl.AdRefreshed -= MicrosoftAdRefreshed;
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
        /// The first position fix stops the watcher and passes latitude and longitude to the ad
        /// control. The watcher is disposed later, in UnsubscribeFromW7Ads.
        /// </summary>
        private void gcw_PositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            ((GeoCoordinateWatcher)sender).Stop();
            adMSControl.Latitude = e.Position.Location.Latitude;
            adMSControl.Longitude = e.Position.Location.Longitude;
        }

       
        /// <summary>
        /// Returns true only in trial mode, after attaching the ad handlers and starting a new
        /// position watcher. It runs from OnNavigatedTo and again from the timer through InitAds;
        /// the unsubscribe first leaves one watcher and one set of handlers.
        /// </summary>
        public bool SubscribeToW7Ads()
        {
            if (adMSControl == null)
                return false;
            UnsubscribeFromW7Ads();
            if (DorvadexUtils.IsTrial())
            {
                adMSControl.AdRefreshed += MicrosoftAdRefreshed;
                adMSControl.ErrorOccurred += new EventHandler<AdErrorEventArgs>(MicrosoftAd_ErrorOccurred);
                this.gcw = new GeoCoordinateWatcher();
                this.gcw.Start();
                gcw.PositionChanged += new EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>>(gcw_PositionChanged);
                // The storyboards and the projection are built once per page instance. Later calls
                // only attach the handlers again.
                if (bFirstRun)
                {
                    adMSControl.IsAutoCollapseEnabled = true;
                    adMSControl.Visibility = Visibility.Visible;
                    bWP7AdsAvailable = true;

                    this.adMSControl.Projection = this.pp1;

                    this.sB1 = new Storyboard();

                    this.dA1 = new DoubleAnimation();

                    this.sB2 = new Storyboard();

                    this.dA2 = new DoubleAnimation();

                    // 1500 ms, used by both animations.
                    this.tSpanOff = new TimeSpan(0, 0, 0, 0, 1500);

                    this.dA1.Duration = this.tSpanOff;
                    this.dA1.From = 0;
                    this.dA1.To = 480;
                    this.sB1.Children.Add(this.dA1);
                    Storyboard.SetTarget(this.dA1, this.pp1);
                    Storyboard.SetTargetProperty(this.dA1, new PropertyPath(PlaneProjection.GlobalOffsetYProperty));
                    this.sB1.Completed += new EventHandler(this.sB1_Completed);

                    this.dA2.Duration = this.tSpanOff;
                    this.dA2.From = 480;
                    this.dA2.To = 0;
                    this.sB2.Children.Add(this.dA2);
                    Storyboard.SetTarget(this.dA2, this.pp1);
                    Storyboard.SetTargetProperty(this.dA2, new PropertyPath(PlaneProjection.GlobalOffsetYProperty));
                    this.sB2.Completed += new EventHandler(this.sB2_Completed);

                    bFirstRun = false;
                }
                return true;
            }
            // Outside trial mode the Microsoft control is hidden and false is returned.
            if (adMSControl != null)
            {
                adMSControl.Visibility = Visibility.Collapsed;
                bWP7AdsAvailable = false;
            }
            return false;
        }

        /// <summary>
        /// Shows the Microsoft ad. If bFirstRun is still set, it only clears the flag. Otherwise it
        /// starts sB1 and sets bRiseWP7Ads; if bRiseWP7Ads is already set, it starts sB2 straight
        /// away.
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
                        this.sB1.Begin();
                    }
                    else
                    {
                        this.sB2.Begin();
                    }
                }
                else
                    bFirstRun = false;
            }
        }

        /// <summary>
        /// Keeps one ad in the slot: the Smaato ad shows, and the Microsoft control hides, only
        /// while no Microsoft ad is flagged as available.
        /// </summary>
        private void NewSmaatoAdAvailable(object sender, EventArgs e)
        {
            if (bWP7AdsAvailable == false) { 
                if (this.adMSControl.Visibility == Visibility.Visible)
                    this.adMSControl.Visibility = Visibility.Collapsed;                

                this.AdSmaatoControl.Visibility = Visibility.Visible;

            }
            else
                this.AdSmaatoControl.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A Smaato error hands the slot back to the Microsoft control.
        /// </summary>
        private void SmatooAdError(object sender, string ErrorCode, string ErrorDescription)
        {
            this.AdSmaatoControl.Visibility = Visibility.Collapsed;
            this.adMSControl.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// A refresh raised by an AdControl gives the slot to the Microsoft ad; any other sender
        /// only clears the flag.
        /// </summary>
        public void MicrosoftAdRefreshed(object sender, EventArgs args)
        {
            if ((sender is AdControl))
            {
                if (this.AdSmaatoControl.Visibility == Visibility.Visible)
                    this.AdSmaatoControl.Visibility = Visibility.Collapsed;
                this.adMSControl.Visibility = Visibility.Visible;
                this.bWP7AdsAvailable = true;
            }else
                this.bWP7AdsAvailable = false;
        }

        /// <summary>
        /// With bRiseWP7Ads set, sB1's end starts the return slide. Without it, the ad is hidden
        /// and marked unavailable.
        /// </summary>
        private void sB1_Completed(object sender, EventArgs e)
        {
            if (adMSControl == null)
                return;
            if (bRiseWP7Ads)
            {
                this.sB2.Begin();
                bRiseWP7Ads = false;
            }
            else
            {
                this.adMSControl.Visibility = Visibility.Collapsed;

                this.bWP7AdsAvailable = false;
            }
        }

        /// <summary>
        /// At the end of the return slide the ad is shown and marked available again.
        /// </summary>
        private void sB2_Completed(object sender, EventArgs e)
        {
            if (adMSControl == null)
                return;
            this.adMSControl.Visibility = Visibility.Visible;
            this.bWP7AdsAvailable = true;
        }

        /// <summary>
        /// Logs the error, then hides the control through its own Dispatcher. Clearing the flag
        /// lets the next Smaato ad take the slot.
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

        public void CleanUpAdsTimers()
        {
            if (timerStart != null)
            {
                timerStart.Dispose();
                timerStart = null;
            }
        }

        /// <summary>
        /// The incident is saved to State so GetParam can restore it when the shared instance is
        /// empty on return. The login handler is removed so the long-lived TrafficClient stops
        /// calling into this page once it is left.
        /// </summary>
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            State["obj"] = _incidentObject;

            UnsubscribeFromAdSmaatoEvents();
            UnsubscribeFromW7Ads();
            CleanUpAdsTimers();
            TrafficClient.Instance.LoginSuccessFullEvent -= OnLoginSuccessFullEvent;
        }

        /// <summary>
        /// The shared instance comes first and State second. A restored object is written back to
        /// the shared instance, which the edit and move pages then see. If the cast throws, the
        /// field stays null and OnNavigatedTo goes back.
        /// </summary>
        private void GetParam()
        {
            _incidentObject = DetailedObjectAttributtes.Instance.Obj;
            if (_incidentObject == null)
            {
                object o = null;
                if (State.TryGetValue("obj", out o))
                {
                    try
                    {
                        _incidentObject = (IncidentObject)o;
                        DetailedObjectAttributtes.Instance.Obj = _incidentObject;
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// The Smaato control starts hidden until an ad arrives. Going back is queued through the
        /// Dispatcher so it runs after this navigation has finished. A pending update flag makes
        /// the incidents filter again once before LoadData.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            AdSmaatoControl.Visibility = Visibility.Collapsed;

            mapObjectDetails.AnimationLevel = AnimationLevel.None;

            GetParam();
            if (_incidentObject == null)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    NavigationService.GoBack();
                });
                return;
            }

            if (DetailedObjectAttributtes.Instance.bUpdated)
            {
                DetailedObjectAttributtes.Instance.bUpdated = false;
                TrafficClient.Instance.FilterIncidents();
            }
            LoadData();

            InitStartValuesForAds();
            SubscribeToAdSmaatoEvents();
            SubscribeToW7Ads();
            TrafficClient.Instance.LoginSuccessFullEvent += OnLoginSuccessFullEvent;
        }

        /// <summary>
        /// A login that cancel, confirm or delete started has ended, so the page takes taps again.
        /// </summary>
        private void OnLoginSuccessFullEvent(HttpErrorCode code, string msg)
        {
            Dispatcher.BeginInvoke(() =>
            {
                DoWait(false);
            });
        }

        /// <summary>
        /// Called on navigation and again after each server reply, so the text and buttons follow
        /// the locally stored state. An unknown event type is shown as an accident.
        /// </summary>
        private void LoadData()
        {
            string strTypeText = "";

            switch (_incidentObject.eventType)
            {
                case IncidentTypes.ConstructionType:
                    strTypeText = StringResource.TXT_TRAFFIC_CONSTRUCTION;
                    break;
                case IncidentTypes.AccidentType:
                    strTypeText = StringResource.TXT_TRAFFIC_ACCIDENT;

                    break;
                case IncidentTypes.EventType:
                    strTypeText = StringResource.TXT_TRAFFIC_EVENT_GATHERING;
                    break;

                default:
                    strTypeText = StringResource.TXT_TRAFFIC_ACCIDENT;
                    break;
            }
            PageSubtitle.Text = strTypeText;
            // The text is built as a blank line, the last editor, the start time and date, and
            // then the community grading.
            PageIncidentDetails.Text = "";
            PageIncidentDetails.Text += "\n";
            PageIncidentDetails.Text += string.Format(StringResource.TXT_LAST_EDIT, _incidentObject.displayName);
            DateTime dt = _incidentObject.startTime;
            PageIncidentDetails.Text += "\n";
            PageIncidentDetails.Text += string.Format(StringResource.TXT_AT_ON, dt.ToShortTimeString(), dt.ToShortDateString());
            PageIncidentDetails.Text += "\n";

            string strMessage = "";
            // Any accuracy value not listed, null included, is shown as Neutral.
            switch (_incidentObject.accuracy)
            {
                case "Questionable":
                    strMessage = StringResource.Questionable;
                    break;

                case "Trusted":
                    strMessage = StringResource.Trusted;
                    break;

                case "Authoritative":
                    strMessage = StringResource.Authoritative;
                    break;

                case "Confirmed":
                    strMessage = StringResource.Confirmed;
                    break;

                case "Untrustworthy":
                    strMessage = StringResource.Untrustworthy;
                    break;

                case "Neutral":
                default:
                    strMessage = StringResource.Neutral;
                    break;
            }
            PageIncidentDetails.Text += string.Format(StringResource.TXT_COMMUNITY_GRADING, strMessage);

            // Keeps the shared instance current for the edit and move pages.
            DetailedObjectAttributtes.Instance.Obj = _incidentObject;
            // Looks up the incident's local record by id; null means the user has not acted on it
            // yet.
            IncidentObject ugi = UgiStoreManager2.Instance.findUgi(_incidentObject.incidentId);

            buttonEditIncident.Visibility = Visibility.Visible;
            buttonMoveIncident.Visibility = Visibility.Visible;

            // No local record or no state: confirm and delete are offered, cancel is not.
            if ((ugi == null) || (ugi.ugiStates == UGIStates.ugiNoneState))
            {
                buttonConfirmIncident.Visibility = Visibility.Visible;
                buttonDeleteIncident.Visibility = Visibility.Visible;
                buttonCancelIncident.Visibility = Visibility.Collapsed;
                MessageTextBox.Visibility = Visibility.Collapsed;
            }
            else
                if (ugi.ugiStates == UGIStates.ugiIsOwnedByCurrentUser)
            {
                buttonConfirmIncident.Visibility = Visibility.Collapsed;
                buttonDeleteIncident.Visibility = Visibility.Collapsed;
                buttonCancelIncident.Visibility = Visibility.Visible;
                MessageTextBox.Visibility = Visibility.Collapsed;
            }
            else
                if (ugi.ugiStates == UGIStates.ugiIsClearedState)
            {
                buttonEditIncident.Visibility = Visibility.Collapsed;
                buttonMoveIncident.Visibility = Visibility.Collapsed;
                buttonConfirmIncident.Visibility = Visibility.Collapsed;
                buttonDeleteIncident.Visibility = Visibility.Collapsed;
                buttonCancelIncident.Visibility = Visibility.Collapsed;
                MessageTextBox.Visibility = Visibility.Visible;
                MessageTextBox.Text = StringResource.TXT_INCIDENT_CLEARED;
            }
            else
            {
                MessageTextBox.Visibility = Visibility.Visible;
                if (ugi.ugiStates == UGIStates.ugiIsConfirmedState)
                    MessageTextBox.Text = StringResource.TXT_INCIDENT_ALREADY_REVIEWED;
                buttonConfirmIncident.Visibility = Visibility.Collapsed;
                buttonDeleteIncident.Visibility = Visibility.Collapsed;
                buttonCancelIncident.Visibility = Visibility.Collapsed;
            }
            AddPushPin(_incidentObject);
        }

        /// <summary>
        /// Replaces the map's items with a single pin whose icon depends on the event type; unknown
        /// types use the accident icon. The map is then centred on the incident at zoom 16, and
        /// App.ZoomLevel records that value.
        /// </summary>
        public void AddPushPin(IncidentObject obj)
        {
            incidentList = new List<IncidentListItem>();
            IncidentListItem incidentItem = new IncidentListItem();

            if (incidentItem == null)
                return;
            incidentItem.obj = obj;
            incidentItem.shortDesc = obj.shortDesc;
            incidentItem.Position = obj.coordinate;


            switch (incidentItem.obj.eventType)
            {
                case IncidentTypes.ConstructionType:
                    incidentItem.IconPath1 = ImageCache.Instance.getImage("Bitmap\\Incidents\\SmallMapUgiConstruction.png");
                    break;
                case IncidentTypes.AccidentType:
                    incidentItem.IconPath1 = ImageCache.Instance.getImage("Bitmap\\Incidents\\SmallMapUgiAccident.png");
                    break;
                case IncidentTypes.EventType:
                    incidentItem.IconPath1 = ImageCache.Instance.getImage("Bitmap\\Incidents\\SmallMapUgiEvent.png");
                    break;
                default:
                    incidentItem.IconPath1 = ImageCache.Instance.getImage("Bitmap\\Incidents\\SmallMapUgiAccident.png");
                    break;
            }
            incidentList.Add(incidentItem);

            MapItemsControlName.ItemsSource = incidentList;
            App.ZoomLevel = 16;
            ZoomManager.Instance.SetZoomLevel(11);
            mapObjectDetails.SetView(incidentItem.Position, 16.0);

        }
        /// <summary>
        /// Disables the whole page while a request or login is pending. OnDorvadexRequestCompleted
        /// or OnLoginSuccessFullEvent turns it back on.
        /// </summary>
        private void DoWait(bool wait)
        {
            if (wait)
            {
                poiOnRoutePerformanceProgressBar.Visibility = Visibility.Visible;
                poiOnRoutePerformanceProgressBar.IsIndeterminate = true;
                IsEnabled = false;
            }
            else
            {
                poiOnRoutePerformanceProgressBar.Visibility = Visibility.Collapsed;
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Asks first and stops unless the user answers OK. The request sends the incident id, its
        /// version as a string and the current auth token. The completion handler is attached
        /// before PerformRequest so the reply is not missed.
        /// </summary>
        private void Click_CancelIncident(object sender, System.Windows.RoutedEventArgs e)
        {
            MessageBoxResult mRes = MessageBox.Show(StringResource.TXT_DELETE_INCIDENT2, "", MessageBoxButton.OKCancel);
            if (mRes != MessageBoxResult.OK)
                return;

            IncidentState = DORVADEX_IncidentDetails.DORVADEXIncidentCancel;
            // Without a login the request would carry no valid token, so only the login starts;
            // OnLoginSuccessFullEvent ends the wait and the next tap sends the request.
            if (TrafficClient.Instance.IsLoggedIn() == false)
            {
                DoWait(true);
                Dispatcher.BeginInvoke(() =>
                {
                    TrafficClient.Instance.TryLogin();
                });
                return;
            }

            m_CancelIncidentRequest = new CancelIncidentRequest();
            m_CancelIncidentRequest.SetParam(_incidentObject.incidentId, _incidentObject.incidentVersion.ToString(), DorvadexRequest.AuthTokenID);
            m_CancelIncidentRequest.RequestCompletedEvent += DorvadexRequestCompletedEvent;
            DoWait(true);
            m_CancelIncidentRequest.PerformRequest();
        }

        /// <summary>
        /// The same flow as cancel, but sends a review with false, which OnDorvadexRequestCompleted
        /// stores as cleared when the server accepts it.
        /// </summary>
        private void Click_ReviewDeleteIncident(object sender, System.Windows.RoutedEventArgs e)
        {
            MessageBoxResult mRes = MessageBox.Show(StringResource.TXT_DELETE_INCIDENT2, "", MessageBoxButton.OKCancel);
            if (mRes != MessageBoxResult.OK)
                return;

            IncidentState = DORVADEX_IncidentDetails.DORVADEXIncidentReviewDelete;
            if (TrafficClient.Instance.IsLoggedIn() == false)
            {
                DoWait(true);
                Dispatcher.BeginInvoke(() =>
                {
                    TrafficClient.Instance.TryLogin();
                });
                return;
            }

            m_ReviewIncidentRequest = new ReviewIncidentRequest();
            m_ReviewIncidentRequest.SetParam(_incidentObject.incidentId, _incidentObject.incidentVersion.ToString(), false, DorvadexRequest.AuthTokenID);
            m_ReviewIncidentRequest.RequestCompletedEvent += DorvadexRequestCompletedEvent;
            DoWait(true);
            m_ReviewIncidentRequest.PerformRequest();
        }

        /// <summary>
        /// No prompt here, and IncidentState is set only after the login check passes. The review
        /// is sent with true.
        /// </summary>
        private void Click_ReviewConfirmIncident(object sender, System.Windows.RoutedEventArgs e)
        {
            if (TrafficClient.Instance.IsLoggedIn() == false)
            {
                DoWait(true);
                Dispatcher.BeginInvoke(() =>
                {
                    TrafficClient.Instance.TryLogin();
                });
                return;
            }
            IncidentState = DORVADEX_IncidentDetails.DORVADEXIncidentReviewConfirm;

            m_ReviewIncidentRequest = new ReviewIncidentRequest();
            m_ReviewIncidentRequest.SetParam(_incidentObject.incidentId, _incidentObject.incidentVersion.ToString(), true, DorvadexRequest.AuthTokenID);
            m_ReviewIncidentRequest.RequestCompletedEvent += DorvadexRequestCompletedEvent;
            DoWait(true);
            m_ReviewIncidentRequest.PerformRequest();
        }

        /// <summary>
        /// Local state is saved only when the server took the request; which state depends on
        /// IncidentState, set by the button that started the request.
        /// </summary>
        private void OnDorvadexRequestCompleted(SimpleRequest request)
        {
            // Each branch detaches the handler and saves a state only on HTTP_OK: cancel and
            // delete store cleared, confirm stores confirmed. For example, an accepted confirm
            // makes the reloaded page hide all three action buttons and show the already-reviewed
            // text.
            switch (IncidentState)
            {
                case DORVADEX_IncidentDetails.DORVADEXIncidentCancel:
                    if (m_CancelIncidentRequest != null)
                    {
                        m_CancelIncidentRequest.RequestCompletedEvent -= DorvadexRequestCompletedEvent;
                        if (request.httpErrorCode == HttpErrorCode.HTTP_OK)
                            UgiStoreManager2.Instance.saveChangedUgi(_incidentObject, UGIStates.ugiIsClearedState);
                    }
                    break;

                case DORVADEX_IncidentDetails.DORVADEXIncidentReviewConfirm:
                    if (m_ReviewIncidentRequest != null)
                    {
                        m_ReviewIncidentRequest.RequestCompletedEvent -= DorvadexRequestCompletedEvent;

                        if (request.httpErrorCode == HttpErrorCode.HTTP_OK)
                            UgiStoreManager2.Instance.saveChangedUgi(_incidentObject, UGIStates.ugiIsConfirmedState);
                    }
                    break;

                case DORVADEX_IncidentDetails.DORVADEXIncidentReviewDelete:
                    if (m_ReviewIncidentRequest != null)
                    {
                        m_ReviewIncidentRequest.RequestCompletedEvent -= DorvadexRequestCompletedEvent;
                        if (request.httpErrorCode == HttpErrorCode.HTTP_OK)
                            UgiStoreManager2.Instance.saveChangedUgi(_incidentObject, UGIStates.ugiIsClearedState);
                    }
                    break;
            }
            // Whatever the outcome, the incidents are filtered again, and the wait ends and
            // LoadData runs on the UI thread.
            TrafficClient.Instance.FilterIncidents();
            Dispatcher.BeginInvoke(() =>
            {
                DoWait(false);
            });
            Dispatcher.BeginInvoke(() =>
            {
                LoadData();
            });
        }

        /// <summary>
        /// The move page opens only when the user's location passes the check against the
        /// incident's position. An undefined location, or one not close enough, shows a message
        /// instead.
        /// </summary>
        private void buttonMoveIncident_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UserLocationForUGIState uStatus = TrafficClient.Instance.checkUserLocationForUGI(_incidentObject.coordinate);
            switch (uStatus)
            {
                case UserLocationForUGIState.UserLocationIsNotDefined:
                    Dispatcher.BeginInvoke(() =>
                    {
                        MessageBox.Show(StringResource.TXT_INCIDENTS_CANT_MOVE2);
                    });
                    return;

                case UserLocationForUGIState.UserLocationIsNotCloseEnought:
                    Dispatcher.BeginInvoke(() =>
                    {
                        MessageBox.Show(StringResource.TXT_INCIDENTS_CANT_MOVE3);
                    });
                    return;
            }
            NavigationService.Navigate(new Uri("/Pages/MoveIncidentPage.xaml", UriKind.Relative));
        }

        private void buttonEditIncident_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Pages/EditIncidentPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Keeps App.ZoomLevel in step with the user's zoom on the map.
        /// </summary>
        private void mapObjectDetails_MapZoom(object sender, MapZoomEventArgs e)
        {
            App.ZoomLevel = mapObjectDetails.ZoomLevel;
        }
        
    }
}
