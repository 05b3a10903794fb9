/*
 * Page for reporting a traffic incident. The user picks exactly one of four mutually exclusive
 * type checkboxes. Clicking the button builds an IncidentObject at the GPS position and either
 * sends it with the shared ReportIncidentRequest or hands it to MoveIncidentPage to pick a
 * location. On the return from that page, OnNavigatedTo sees the updated flag and sends the
 * report. The request completes off the UI thread, so the completion handler posts its UI work
 * through Dispatcher. The selected type is saved to page State on leaving and restored on arrival,
 * and handlers are attached in OnNavigatedTo and detached in OnNavigatedFrom.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using traffic4all.DebugCode;
using traffic4all.Dorvadex.Common;
using traffic4all.Dorvadex.Requests;
using Microsoft.Phone.Tasks;

namespace traffic4all.Pages
{
    public partial class ReportIncidentPage : PhoneApplicationPage
    {
        /// <summary>
        /// The delegate is kept in a field so the same instance can be removed from the event in
        /// OnNavigatedFrom.
        /// </summary>
        private TrafficClient.LoginSuccessFull loginSuccessFullEvent;

        private SimpleRequest.RequestCompleted m_delegateReportedIncidentRequest;

        /// <summary>
        /// Set only by getCurrentDateTime.
        /// </summary>
        private DateTime m_CurrentDateTime;

        /// <summary>
        /// One request object serves every report from this page; each PerformRequest first cancels
        /// the previous request.
        /// </summary>
        private ReportIncidentRequest m_reportIncident;

        /// <summary>
        /// Incident being reported. It is null until the report button first builds one.
        /// </summary>
        private IncidentObject m_IncidentObject;

        // Constructor
        public ReportIncidentPage()
        {           
            loginSuccessFullEvent =  new TrafficClient.LoginSuccessFull(this.OnLoginSuccessFullEvent);

            m_reportIncident = new ReportIncidentRequest();
            m_delegateReportedIncidentRequest =  new SimpleRequest.RequestCompleted(this.OnReportIncidentRequestCompletedEvent);
            
            InitializeComponent();
        }

        /// <summary>
        /// Later checks overwrite earlier ones. Because the boxes are exclusive, the single checked
        /// box decides: checkBox3 checked gives code 3, and no box checked gives 1.
        /// </summary>
        void SetParam()
        {
            int code = 1;
            if (checkBox2.IsChecked == true)
            {
                code = 2;
            }
            if (checkBox3.IsChecked == true)
            {
                code = 3;
            }
            if (checkBox4.IsChecked == true)
            {
                code = 4;
            }

            // Page State keeps these values across navigation, and GetParam reads them back.
            State["code"] = code;
            State["useCurrentLocation"] = checkBoxUseCurrentLocation.IsChecked == true;
        }

        void ResetForm()
        {
            // Checking box 1 fires its Checked handler, which clears the other boxes.
            SetCheckBox(1);
            checkBoxUseCurrentLocation.IsChecked = true;
        }

        void GetParam()
        {
            object value;

            if (State.TryGetValue("code", out value))
            {
                try
                {
                    // The cast is inside the try, so a stored value that is not an int is ignored.
                    // Selecting the box is deferred to the dispatcher.
                    int code = (int)value;
                    Dispatcher.BeginInvoke(() =>
                        {
                            SetCheckBox(code);
                        });
                }
                catch
                {
                }
            }

            if (State.TryGetValue("useCurrentLocation", out value))
            {
                try
                {
                    checkBoxUseCurrentLocation.IsChecked = (bool)value;
                }
                catch { }
            }
        }
        
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            Dispatcher.BeginInvoke(() =>
            {
                DoWait(false);
            });

            // Handlers are attached on each arrival and detached in OnNavigatedFrom, so they stay
            // attached only while the page is shown.
            TrafficClient.Instance.LoginSuccessFullEvent += loginSuccessFullEvent;
            m_reportIncident.RequestCompletedEvent += m_delegateReportedIncidentRequest;

            // Without a login, a login attempt is queued, and restoring the saved state and
            // sending a pending report are skipped.
            if (!TrafficClient.Instance.IsLoggedIn())
            {
                Dispatcher.BeginInvoke(() =>
                {
                    TrafficClient.Instance.TryLogin();
                });
                return;
            }

            this.GetParam();

            // The flag is cleared first so the report is sent only once. The chosen coordinate
            // then replaces the one on the pending incident.
            if ( DetailedObjectAttributtes.Instance.bUpdated == true) 
            {
                DetailedObjectAttributtes.Instance.bUpdated = false;
                
                m_IncidentObject.coordinate = DetailedObjectAttributtes.Instance.Obj.coordinate;

                Dispatcher.BeginInvoke(() =>
                {
                    DoReportIncident();
                });               
            }
        }

        // When page is navigated from.
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Called used for peristing tasks
            base.OnNavigatedFrom(e);
            // The selection is saved before leaving, so GetParam can restore it.
            this.SetParam();
            TrafficClient.Instance.LoginSuccessFullEvent -= loginSuccessFullEvent;
            m_reportIncident.RequestCompletedEvent -= m_delegateReportedIncidentRequest;
            // The completion handler is already detached, so cancelling means no result from this
            // page's request is processed after leaving.
            m_reportIncident.CancelRequest();
            DoWait(false);
        }

        /// <summary>
        /// While waiting, the page is disabled and an indeterminate progress bar is shown.
        /// Otherwise the bar is collapsed and the page is enabled again.
        /// </summary>
        void DoWait(bool wait)
        {
            if (wait)
            {
                poiOnRoutePerformanceProgressBar.Visibility = Visibility.Visible;
                poiOnRoutePerformanceProgressBar.IsIndeterminate = true;
                this.IsEnabled = false;
            }
            else
            {
                poiOnRoutePerformanceProgressBar.Visibility = Visibility.Collapsed;
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Called from the request's completion path, which may not be the UI thread, so UI work is
        /// posted to the dispatcher.
        /// </summary>
        private void OnReportIncidentRequestCompletedEvent(SimpleRequest request)
        {
            Dispatcher.BeginInvoke(() =>
            {
                DoWait(false);
            });

            // Any code other than HTTP_OK ends here. ShowConnectionError shows no message for a
            // cancel.
            if (request.httpErrorCode != HttpErrorCode.HTTP_OK)
            {
                Dispatcher.BeginInvoke( () =>
                {
                    ShowConnectionError(request.httpErrorCode);
                });

                return;
            }

            // Captured before the version is replaced by the server's. A version of 0 or less
            // marks a first report.
            bool newInsert = (m_IncidentObject.incidentVersion <= 0);

            ReportIncidentRequest re = (ReportIncidentRequest)request;
            IncidentObject incidentAttr = re.incidentAttributes;

            // Local state changes only when the server returned a non-empty incident id.
            if (incidentAttr != null && incidentAttr.incidentId != null && incidentAttr.incidentId.Length > 0)
            {
                m_IncidentObject.incidentId = incidentAttr.incidentId;
                m_IncidentObject.incidentVersion = incidentAttr.incidentVersion;

                if (newInsert)
                {
                    // A new incident is stored as owned by the user, valid from now for 8 days:
                    // reported at 10:00 on one day, it ends at 10:00 eight days later.
                    m_IncidentObject.ugiStates = UGIStates.ugiIsOwnedByCurrentUser;
                    m_IncidentObject.startTime = System.DateTime.Now;
                    m_IncidentObject.endTime = System.DateTime.Now.AddDays(8.0);
                    UgiStoreManager2.Instance.saveChangedUgi(m_IncidentObject, UGIStates.ugiIsOwnedByCurrentUser);
                }
                else
                {
                    m_IncidentObject.ugiStates = UGIStates.ugiNoneState;
                    UgiStoreManager2.Instance.saveChangedUgi(m_IncidentObject, UGIStates.ugiNoneState);
                }
            }

            // Runs on every successful reply, whether or not an id came back.
            TrafficClient.Instance.FilterIncidents();

            Dispatcher.BeginInvoke(() =>
            {
                MessageBox.Show(StringResource.TXT_THANK_YOU_FOR_ALERTING);
            });

            Dispatcher.BeginInvoke(() =>
            {
                ResetForm();
            });
        }

        private bool ShowConnectionError(HttpErrorCode code)
        {
            // Returns false and shows nothing for HTTP_NONE, a cancel or HTTP_OK.
            if (code == HttpErrorCode.HTTP_NONE) return false;

            if (code == HttpErrorCode.HTTP_ERROR_CANCEL) return false;
            if (code == HttpErrorCode.HTTP_OK) return false;

            string str = "";

            if (code == HttpErrorCode.HTTP_ERROR_DORVADEX)
            {
                // A server error, a general network error and any other code, such as an expired
                // token, each get their own message.
                str = StringResource.TXT_SERVER_ERROR2;
            }
            else if (code == HttpErrorCode.HTTP_ERROR_GENERAL)
            {
                str = StringResource.TXT_ALERT_NO_NETWORK_01;
            }
            else
            {
                str = StringResource.TXT_ERROR;
            }

            MessageBox.Show(str);

            return true;
        }

        /// <summary>
        /// Only hides the wait indicator; the login result does not change the page here.
        /// </summary>
        private void OnLoginSuccessFullEvent(HttpErrorCode code, string msg)
        {
            Dispatcher.BeginInvoke(() =>
            {
                DoWait(false);
            });

            if (!TrafficClient.Instance.IsLoggedIn())
            {
                if (msg == null) msg = "";
            }
        }
       
        void getCurrentDateTime()
        {
            m_CurrentDateTime = System.DateTime.Now;
        }
        
       private void checkBoxIncidentType_Checked(object sender, RoutedEventArgs e)
        {
            // Returns while checkBox1 is still null, as it is before InitializeComponent has
            // assigned the named controls.
            if (checkBox1 == null)
            {
                return;
            }

            Dispatcher.BeginInvoke(() =>
            {
                CheckBoxReview((CheckBox)sender);
            });
        }

        /// <summary>
        /// Only checks a box and relies on the Checked handler to clear the others. Any code other
        /// than 2, 3 or 4, including 0 or 1, selects box 1.
        /// </summary>
        void SetCheckBox(int code)
        {
            switch (code)
            {
                case (2):
                    checkBox2.IsChecked = true;
                    break;
                case (3):
                    checkBox3.IsChecked = true;
                    break;
                case (4):
                    checkBox4.IsChecked = true;
                    break;
                default:
                    checkBox1.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Clears every type box except the sender. The location option is hidden while box 4 is
        /// chosen and shown otherwise.
        /// </summary>
        void CheckBoxReview(CheckBox sender)
        {
            if (!sender.Equals(checkBox1))
            {
                checkBox1.IsChecked = false;
            }
            if (!sender.Equals(checkBox2))
            {
                checkBox2.IsChecked = false;
            }
            if (!sender.Equals(checkBox3))
            {
                checkBox3.IsChecked = false;
            }
            if (!sender.Equals(checkBox4))
            {
                checkBoxUseCurrentLocation.Visibility = Visibility.Visible;
                checkBox4.IsChecked = false;
            }
            else
            {
                checkBoxUseCurrentLocation.Visibility = Visibility.Collapsed;
            }
        }

        private void checkBoxIncidentType_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking the only checked box re-checks it, so one type stays selected. Boxes
            // cleared by CheckBoxReview do not trigger this, because the sender is still checked
            // at that point.
            if (checkBox1.IsChecked.Value == false &&
                checkBox2.IsChecked.Value == false &&
                checkBox3.IsChecked.Value == false &&
                checkBox4.IsChecked.Value == false)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    CheckDefault((CheckBox)sender);
                });
            }
        }

        void CheckDefault(CheckBox sender)
        {
            sender.IsChecked = true;
        }

        private void buttonReportIncident_Click(object sender, RoutedEventArgs e)
        {
            // Without a login, a wait indicator, a login attempt and a general error message are
            // queued in that order, and nothing is reported.
            if (!TrafficClient.Instance.IsLoggedIn())
            {
                Dispatcher.BeginInvoke(() =>
                {
                    DoWait(true);
                });

                Dispatcher.BeginInvoke(() =>
                {
                    TrafficClient.Instance.TryLogin();
                });

                Dispatcher.BeginInvoke(() =>
                {
                    ShowConnectionError(HttpErrorCode.HTTP_ERROR_GENERAL);
                });
            }
            else
            {
                UserLocationForUGIState loc = TrafficClient.Instance.checkUserLocationForUGI(TrafficClient.Instance.GPSLocation);
                // No report is possible while the user's GPS location is undefined.
                if (loc == UserLocationForUGIState.UserLocationIsNotDefined)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        MessageBox.Show(StringResource.TXT_INCIDENTS_CANT_REPORT2);
                    });
                    return;
                }

                // Box 4 sends no incident. It starts the app's wrong-traffic flow and thanks the
                // user.
                if (checkBox4.IsChecked == true)
                {
                    App.OnTrafficIsWrongStart();

                    Dispatcher.BeginInvoke(() =>
                    {
                        MessageBox.Show(StringResource.TXT_THANK_YOU_FOR_ALERTING);
                    });

                    return;
                }

                // A fresh object for each click, placed at the current GPS position.
                m_IncidentObject = new IncidentObject();
                m_IncidentObject.coordinate = TrafficClient.Instance.GPSLocation;
                m_IncidentObject.ugiStates = UGIStates.ugiIsOwnedByCurrentUser;
                m_IncidentObject.startTime = System.DateTime.Now;

                if (App.AppStates != null && App.AppStates.lastReporterID != null)
                {
                    m_IncidentObject.displayName = App.AppStates.lastReporterID;
                }
                else
                {
                    // Used when no last reporter id is stored in the app state.
                    m_IncidentObject.displayName = "Anonymous";
                }

                // Boxes 1 to 3 map to the three incident types. If none of them is checked, an
                // error is shown and nothing is sent.
                if (checkBox1.IsChecked == true)
                {
                    m_IncidentObject.SetEventType(IncidentType.TRAFFIC_TRAFFIC_JAM_TYPE);
                }
                else if (checkBox2.IsChecked == true)
                {
                    m_IncidentObject.SetEventType(IncidentType.TRAFFIC_FUNNY_INCIDENT_TYPE);
                }
                else if (checkBox3.IsChecked == true)
                {
                    m_IncidentObject.SetEventType(IncidentType.TRAFFIC_SEVERE_INCIDENT_TYPE);
                }
                else
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        MessageBox.Show(StringResource.TXT_ERROR);
                    });

                    return;
                }
                // A location is picked on another page only when the location option is visible
                // and unchecked.
                bool needsSelectLocation = (checkBoxUseCurrentLocation.IsChecked != true) && (checkBoxUseCurrentLocation.Visibility == Visibility.Visible);

                if (needsSelectLocation)
                {
                    // The incident is handed over through the shared holder. The page reads it
                    // back in OnNavigatedTo.
                    DetailedObjectAttributtes.Instance.Obj = m_IncidentObject;
                    string action = "needsSelectLocationPage";
                    base.NavigationService.Navigate(new Uri(string.Format("/Pages/MoveIncidentPage.xaml?action={0}", action), UriKind.Relative));
                }
                else
                {
                    DoReportIncident();
                }
            }
        }

        void DoReportIncident()
        {
            // The id and version are those stored on the incident. A version of 0 or less is
            // treated as a first report when the reply arrives.
            m_reportIncident.SetParams(m_IncidentObject.coordinate.Latitude,
                                m_IncidentObject.coordinate.Longitude,
                                DorvadexRequest.AuthTokenID,
                                m_IncidentObject.eventType,
                                m_IncidentObject.incidentId,
                                m_IncidentObject.incidentVersion);

            // The returned flag is not checked. Failures arrive through the completion handler.
            m_reportIncident.PerformRequest();

            // The wait indicator is posted after the request starts. The completion handler hides
            // it again.
            Dispatcher.BeginInvoke(() =>
            {
                DoWait(true);
            });
        }
    }
}
