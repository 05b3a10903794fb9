/*
 * Lets the user change the type of an existing incident. OnNavigatedTo takes the incident from the
 * shared DetailedObjectAttributtes instance, or from page State, and ticks the checkbox matching
 * its type. button1_Click sends a ReportIncidentRequest only when the type differs from the
 * starting one, and shows the wait state. The completion callback then stores the incident and
 * navigates back, or shows an error. The request subscription is added on arrival and removed on
 * leaving, and the incident is parked in State so a return visit can recover it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;


using traffic4all.Dorvadex.Common;
using traffic4all.Dorvadex.Requests;

namespace traffic4all.Pages
{
	public partial class EditIncidentPage : PhoneApplicationPage
	{
		public IncidentTypes m_curSelection { get; set; }
		public IncidentTypes m_InitIncidentType { get; set; }
		/// <summary>
		/// Kept in a field so the same delegate instance is added in OnNavigatedTo and removed in
		/// OnNavigatedFrom.
		/// </summary>
		SimpleRequest.RequestCompleted m_delegateReportedIncidentRequest;

		public IncidentObject _incidentObject;

		private ReportIncidentRequest m_reportIncident;

		public EditIncidentPage()
		{
			m_reportIncident = new ReportIncidentRequest();
			m_delegateReportedIncidentRequest = OnReportIncidentRequestCompletedEvent;
			m_curSelection = IncidentTypes.AccidentType;

			InitializeComponent();
		}

		/// <summary>
		/// Disables the whole page and shows an indeterminate progress bar while a request is
		/// pending.
		/// </summary>
		void DoWait(bool wait)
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
		/// UI changes are posted through Dispatcher. The incident takes the server's version and
		/// the chosen type before it is stored.
		/// </summary>
		private void OnReportIncidentRequestCompletedEvent(SimpleRequest request)
		{
			Dispatcher.BeginInvoke(() =>
			{
				DoWait(false);
			});

			try
			{
				ReportIncidentRequest reportIncidentRequest = (ReportIncidentRequest)request;
				if (_incidentObject != null && reportIncidentRequest.incidentAttributes != null)
				{
					_incidentObject.incidentVersion = reportIncidentRequest.incidentAttributes.incidentVersion;
					_incidentObject.SetEventType((int)m_curSelection);
				}
			}
			catch
			{
			}

			// On success the incident is republished with bUpdated set and saved as owned by the
			// current user. The field is then cleared, so OnNavigatedFrom stores null in State.
			if (request.httpErrorCode == HttpErrorCode.HTTP_OK)
			{
				DetailedObjectAttributtes.Instance.Obj = _incidentObject;
				DetailedObjectAttributtes.Instance.bUpdated = true;

				UgiStoreManager2.Instance.saveChangedUgi(_incidentObject, UGIStates.ugiIsOwnedByCurrentUser);
				_incidentObject = null;

				Dispatcher.BeginInvoke(ServerResponseOK);
			}
			else
			{
				Dispatcher.BeginInvoke(() =>
				{
					ShowConnectionError(request.httpErrorCode);
				});

			}
		}

		private void ServerResponseOK()
		{
			if (MessageBox.Show(StringResource.TXT_THANK_YOU_FOR_ALERTING) == MessageBoxResult.OK)
			{
				if (NavigationService.CanGoBack)
					NavigationService.GoBack();
			}
		}

		/// <summary>
		/// None, cancel and OK return false with no message. Other codes show a matching text, with
		/// a generic one for unknown codes.
		/// </summary>
		private bool ShowConnectionError(HttpErrorCode code)
		{
			if (code == HttpErrorCode.HTTP_NONE)
			{
				return false;
			}

			if (code == HttpErrorCode.HTTP_ERROR_CANCEL)
			{
				return false;
			}

			if (code == HttpErrorCode.HTTP_OK)
			{
				return false;
			}

			String str = "";
			if (code == HttpErrorCode.HTTP_ERROR_DORVADEX)
			{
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

		protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
		{
			base.OnNavigatedFrom(e);

			DoWait(false);
			m_reportIncident.RequestCompletedEvent -= m_delegateReportedIncidentRequest;
			// Lets GetParam restore the incident if the shared instance is empty when the page is
			// shown again.
			State["obj"] = _incidentObject;
		}

		/// <summary>
		/// The shared instance takes precedence. A State copy re-seeds it, and a failed cast leaves
		/// the field null.
		/// </summary>
		void GetParam()
		{
			_incidentObject = DetailedObjectAttributtes.Instance.Obj;
			if (_incidentObject == null)
			{
				object obj = null;
				if (State.TryGetValue("obj", out obj))
				{
					try
					{
						_incidentObject = (IncidentObject)obj;
						DetailedObjectAttributtes.Instance.Obj = _incidentObject;
					}
					catch
					{
					}
				}
			}
		}

		protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
		{
			base.OnNavigatedTo(e);

			TrafficClient.Instance.TryLogin();
			DoWait(false);
			m_reportIncident.RequestCompletedEvent += m_delegateReportedIncidentRequest;

			GetParam();
			// Without an incident there is nothing to edit, so the page goes back.
			if (_incidentObject == null)
			{
				Dispatcher.BeginInvoke(() =>
				{
					NavigationService.GoBack();
				});
				return;
			}

			m_curSelection = _incidentObject.eventType;
			m_InitIncidentType = _incidentObject.eventType;
			// Event and Construction tick checkBox3 and checkBox2. Any other type, Accident
			// included, ticks checkBox1.
			switch (_incidentObject.eventType)
			{
				case traffic4all.Dorvadex.Common.IncidentTypes.EventType:
					checkBox3.IsChecked = true;
					break;
				case traffic4all.Dorvadex.Common.IncidentTypes.ConstructionType:
					checkBox2.IsChecked = true;
					break;
				case traffic4all.Dorvadex.Common.IncidentTypes.AccidentType:
				default:
					checkBox1.IsChecked = true;
					break;
			}

		}

		private void button1_Click(object sender, RoutedEventArgs e)
		{
			TrafficClient.Instance.TryLogin();

			if (checkBox3.IsChecked == true)
			{
				m_curSelection = IncidentTypes.EventType;
			}
			else if (checkBox2.IsChecked == true)
			{
				m_curSelection = IncidentTypes.ConstructionType;
			}
			else
			{
				m_curSelection = IncidentTypes.AccidentType;
			}

			// An unchanged type sends nothing and only goes back.
			if (m_curSelection != m_InitIncidentType)
			{
				DetailedObjectAttributtes.Instance.Obj = _incidentObject;
				m_reportIncident.SetParams(_incidentObject.coordinate.Latitude, _incidentObject.coordinate.Longitude, DorvadexRequest.AuthTokenID,
					m_curSelection, _incidentObject.incidentId, _incidentObject.incidentVersion);
				// The version is bumped locally only when the request started and the user is
				// logged in. The callback overwrites it when the response carries attributes.
				if (m_reportIncident.PerformRequest())
				{
					if (TrafficClient.Instance.IsLoggedIn())
						_incidentObject.incidentVersion += 1;
				}

				Dispatcher.BeginInvoke(() =>
				{
					DoWait(true);
				});
			}
			else
			{
				Dispatcher.BeginInvoke(() =>
				{
					NavigationService.GoBack();
				});
			}
		}

		private void checkBoxIncidentType_Checked(object sender, RoutedEventArgs e)
		{
			// checkBox1 is null until InitializeComponent has set up the named elements, so
			// earlier events are ignored.
			if (checkBox1 == null)
				return;

			Dispatcher.BeginInvoke(() =>
			{
				CheckBoxReview((CheckBox)sender);
			});

		}

		/// <summary>
		/// Unchecks the other two boxes, so the three act as a single choice.
		/// </summary>
		void CheckBoxReview(CheckBox sender)
		{
			if (!sender.Equals(checkBox1)) checkBox1.IsChecked = false;
			if (!sender.Equals(checkBox2)) checkBox2.IsChecked = false;
			if (!sender.Equals(checkBox3)) checkBox3.IsChecked = false;
		}

		/// <summary>
		/// Unchecking the only ticked box leaves all three clear, so that box is rechecked after
		/// the event finishes.
		/// </summary>
		private void checkBoxIncidentType_Unchecked(object sender, RoutedEventArgs e)
		{
			if (checkBox1.IsChecked == false&& checkBox2.IsChecked == false && checkBox3.IsChecked == false)
			{
				Dispatcher.BeginInvoke(() =>
				{
					CheckDefault((CheckBox)sender);
				});
			}
		}

		private void CheckDefault(CheckBox sender)
		{
			sender.IsChecked = true;
		}

	}
} //namespace
