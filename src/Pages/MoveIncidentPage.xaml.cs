/*
 * Shows an incident on a map, with a pushpin image chosen by its event code, and treats the map
 * centre as the incident's new position. The incident comes from
 * DetailedObjectAttributtes.Instance.Obj, or from page State when that is null. On save, the
 * user's location is checked first. A new incident with an empty incidentId only gets the new
 * coordinate before the page goes back, while an existing one is sent through
 * ReportIncidentRequest. The completion handler, added in OnNavigatedTo and removed in
 * OnNavigatedFrom, stores the returned version and thanks the user, or shows an error.
 */
using System;
using System.Device.Location;
using System.Windows;
using System.Windows.Navigation;

using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Maps;

using traffic4all.Dorvadex.Requests;
using traffic4all.SearchServiceReference;
using traffic4all.Dorvadex.Common;
using System.Windows.Controls;
using System.ServiceModel;

namespace traffic4all.Pages
{
    public partial class MoveIncidentPage : PhoneApplicationPage
    {
        /// <summary>
        /// Applied on arrival and again when the map is recentred after the too-far check.
        /// </summary>
        private static double DEFAULT_ZOOM = 16;


        /// <summary>
        /// The same delegate is added on every OnNavigatedTo and removed on every OnNavigatedFrom,
        /// so repeated visits do not stack handlers.
        /// </summary>
        private SimpleRequest.RequestCompleted m_delegateReportedIncidentRequest;
        private ReportIncidentRequest m_reportIncident;


        public IncidentObject _incidentObject;


        public MoveIncidentPage()
        {
            m_reportIncident = new ReportIncidentRequest();
            m_delegateReportedIncidentRequest = OnReportIncidentRequestCompletedEvent;
            InitializeComponent();
        }


        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {

            base.OnNavigatedFrom(e);
            m_reportIncident.RequestCompletedEvent -= m_delegateReportedIncidentRequest;

            // GetParam falls back to this when the shared object is null.
            State["obj"] = _incidentObject;
        }


        private void GetParam()
        {

            // The shared object wins. State is read only when it is null, and a recovered value is
            // put back into the shared slot.
            _incidentObject = DetailedObjectAttributtes.Instance.Obj;

            if (_incidentObject == null)
            {
                object o = null;
                if (State.TryGetValue("obj", out o))
                {
                    try
                    {
                        // The as operator yields null for another type instead of throwing, so
                        // _incidentObject can still be null, and OnNavigatedTo then goes back.
                        _incidentObject = o as IncidentObject;
                        DetailedObjectAttributtes.Instance.Obj = _incidentObject;
                    }
                    catch { }
                }
            }
        }


        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            GetParam();
            // Any action key, whatever its value, selects the shorter save text.
            if (NavigationContext.QueryString.ContainsKey("action"))
            {
                saveIncident.Content = StringResource.TXT_SAVE;
            }
            else
            {
                saveIncident.Content = StringResource.TXT_SAVE_INCIDENT_LOCATION;
            }
            // The add comes before the null check, so the go-back path also has a matching removal
            // in OnNavigatedFrom.
            m_reportIncident.RequestCompletedEvent += m_delegateReportedIncidentRequest;
            if (_incidentObject == null)
            {
                // GoBack is queued to run after OnNavigatedTo returns. The return inside only ends
                // the lambda.
                Dispatcher.BeginInvoke(() =>
                {
                    NavigationService.GoBack();
                    return;
                });
                return;
            }

            TrafficClient.Instance.TryLogin();

            // Unknown codes fall back to the accident image, the same as AccidentCode.
            switch (_incidentObject.eventCode)
            {
                case (IncidentCode.ConstructionCode):
                    PushpinSelectLocation.Source = ImageCache.Instance.getImage("Bitmap\\Incidents\\SmallMapUgiConstruction.png");
                    break;
                case (IncidentCode.AccidentCode):
                    PushpinSelectLocation.Source = ImageCache.Instance.getImage("Bitmap\\Incidents\\SmallMapUgiAccident.png");
                    break;
                case (IncidentCode.EventCode):
                    PushpinSelectLocation.Source = ImageCache.Instance.getImage("Bitmap\\Incidents\\SmallMapUgiEvent.png");
                    break;
                default:
                    PushpinSelectLocation.Source = ImageCache.Instance.getImage("Bitmap\\Incidents\\SmallMapUgiAccident.png");
                    break;
            }



            // The map starts on the current position, and the save button later reads the map
            // centre as the new one.
            this.mapMoveIncident.Center = _incidentObject.coordinate;
            this.mapMoveIncident.ZoomLevel = DEFAULT_ZOOM;
        }


        /// <summary>
        /// True shows an indeterminate bar and disables the whole page. False hides the bar and
        /// re-enables the page.
        /// </summary>
        private void DoWait(bool wait)
        {
            if (wait)
            {
                poiOnRoutePerformanceProgressBar.Visibility = System.Windows.Visibility.Visible;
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
        /// An incident whose id is null or empty has not been reported, so a move only changes its
        /// local coordinate.
        /// </summary>
        private bool isNewIncident()
        {
            return _incidentObject.incidentId == null || _incidentObject.incidentId.Length == 0;
        }


        private void button1_Click(object sender, RoutedEventArgs e)
        {
            TrafficClient.Instance.TryLogin();
            // The check is given the map centre, which is the proposed new spot, not the
            // incident's current coordinate.
            switch (TrafficClient.Instance.checkUserLocationForUGI(this.GetNewUserCoordinates()))
                {

                case UserLocationForUGIState.UserLocationIsNotDefined:
                {

                    string msg;
                    if (isNewIncident())
                    {
                        msg = StringResource.TXT_INCIDENTS_CANT_REPORT2;
                    }
                    else
                    {

                        msg = StringResource.TXT_INCIDENTS_CANT_MOVE2;
                    }
                    Dispatcher.BeginInvoke(() =>
                    {
                        MessageBox.Show(msg);

                    });
                }
                    return;
    
                
                case UserLocationForUGIState.UserLocationIsNotCloseEnought:
                {

                    string msg;
                    if (isNewIncident())
                    {
                        msg = StringResource.TXT_INCIDENTS_CANT_REPORT;
                    }
                    else
                    {

                        msg = StringResource.TXT_INCIDENTS_CANT_MOVE3;
                    }
                    Dispatcher.BeginInvoke(() =>
                    {
                        MessageBox.Show(msg);

                    });

                    // Puts the map back on the unchanged incident position.
                    this.mapMoveIncident.Center = _incidentObject.coordinate;
                    this.mapMoveIncident.ZoomLevel = DEFAULT_ZOOM;
                }
                    return;

                default: //user can move
                    // Every state not handled above reaches this branch.
                    _incidentObject.coordinate = GetNewUserCoordinates();
                    DetailedObjectAttributtes.Instance.Obj = _incidentObject;
                    if (isNewIncident())
                    {
                        // No request is sent for an incident without an id. The shared holder is
                        // just flagged as updated.
                        DetailedObjectAttributtes.Instance.bUpdated = true;
                        Dispatcher.BeginInvoke(() =>
                        {
                            NavigationService.GoBack();
                            return;
                        });
                        return;
                    }
                    m_reportIncident.SetParams(_incidentObject.coordinate.Latitude, _incidentObject.coordinate.Longitude,
                                                DorvadexRequest.AuthTokenID, _incidentObject.eventType, _incidentObject.incidentId, _incidentObject.incidentVersion);
                    // The version is raised locally only when PerformRequest returns true and the
                    // user is logged in. The handler later overwrites it if the response carries
                    // incidentAttributes.
                    if (m_reportIncident.PerformRequest() && TrafficClient.Instance.IsLoggedIn())
                    {
                        _incidentObject.incidentVersion++;
                    }
                    Dispatcher.BeginInvoke(() =>
                    {
                        DoWait(true);
                    });

                    break;
            }
        }


        private void OnReportIncidentRequestCompletedEvent(SimpleRequest request)
        {

            // UI work is queued through the dispatcher, so the handler never touches controls
            // directly from the thread that raised the event.
            Dispatcher.BeginInvoke(() =>
            {
                DoWait(false);
            });
            try
            {
                // The cast and the store call sit in a catch-all, so a failure here is ignored and
                // the status check below still runs.
                var incidentRequest = (ReportIncidentRequest)request;
                if (_incidentObject != null && incidentRequest.incidentAttributes != null)
                {
                    _incidentObject.incidentVersion = incidentRequest.incidentAttributes.incidentVersion;
                    UgiStoreManager2.Instance.saveChangedUgi(_incidentObject,UGIStates.ugiIsOwnedByCurrentUser);



                }
            }
            catch { }

            // On success the object is handed back through the shared holder and the field is
            // cleared, so a second completion fails the null check above and saves nothing.
            if (request.httpErrorCode == HttpErrorCode.HTTP_OK)
            {

                DetailedObjectAttributtes.Instance.Obj = _incidentObject;
                DetailedObjectAttributtes.Instance.bUpdated = true;
                _incidentObject = null;
                Dispatcher.BeginInvoke(this.HandleReportIncidentCallback);
                return;
            }

            Dispatcher.BeginInvoke(() =>
            {
                ShowConnectionError(request.httpErrorCode);
            });
        }


        /// <summary>
        /// MessageBox.Show blocks until the user closes it, and only an OK result leads on to going
        /// back.
        /// </summary>
        private void HandleReportIncidentCallback()
        {

            if (MessageBox.Show(StringResource.TXT_THANK_YOU_FOR_ALERTING) == MessageBoxResult.OK)
            {
                // Goes back only if this page is still the current one, so a late message does not
                // pop some other page. The query, such as the action key, is not part of the page.
                string url = NavigationService.CurrentSource.ToString().Split('?')[0];

                if (url.Equals("/Pages/MoveIncidentPage.xaml") && NavigationService.CanGoBack)
                {
                    try
                    {
                        // CanGoBack is checked, and any exception from GoBack is still caught and
                        // ignored.
                        NavigationService.GoBack();
                    }
                    catch { }
                }
            }
        }


        private bool ShowConnectionError(HttpErrorCode code)
        {
            // Returns false without a message for no result, cancel or success. True means a
            // message was shown.
            if (code == HttpErrorCode.HTTP_NONE || code == HttpErrorCode.HTTP_ERROR_CANCEL || code == HttpErrorCode.HTTP_OK)
            {
                return false;
            }

            string msg = "";
            // Server errors, general network errors and every other code each get their own text.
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

            MessageBox.Show(msg);

            return true;
        }


        /// <summary>
        /// Reads the centre at the moment of the call, so panning the map is how the user picks the
        /// spot.
        /// </summary>
        public GeoCoordinate GetNewUserCoordinates()
        {
            return mapMoveIncident.Center;
        }

    }
}
