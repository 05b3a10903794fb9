/*
 * A settings page that shows the user's reporter name, submission count and ranking, a numbered
 * list of top contributors, and choices for distance unit, language and location services. Server
 * requests are wired up in OnNavigatedTo and cancelled and unhooked in OnNavigatedFrom; when the
 * client is not logged in, a login is tried first and its success handler sends the same requests.
 * Completion handlers may run off the UI thread, so each one pushes its UI work through the
 * Dispatcher and ends the wait state that DoWait(true) starts. User info is cached in
 * App.AppStates.lastUserInfo, and FillUserInfo redraws from that cache. A language change takes
 * effect only after a user tap sets m_bLanguageChanged, which keeps programmatic selection changes
 * from re-running ChangeLanguage.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Threading;

using traffic4all.Dorvadex.Requests;
using traffic4all.Dorvadex.Common;
using traffic4all.Utils;
using System.Globalization;

namespace traffic4all.Pages
{
    public partial class SettingsPage : PhoneApplicationPage
    {
        /// <summary>
        /// The backing list for ReportersListBox; FillTopReportersList replaces it with a new list
        /// on each refresh.
        /// </summary>
        List<MNListItemString> listReporters;

        UserSummaryRequest m_userSummaryRequest;
        /// <summary>
        /// The delegates are kept in fields so that OnNavigatedFrom removes the same handlers that
        /// OnNavigatedTo added.
        /// </summary>
        SimpleRequest.RequestCompleted m_delegateUserInfoRequest;
        UserUpdateRequest m_userUpdateRequest;
        SimpleRequest.RequestCompleted m_delegateUserUpdateRequest;
        TopContributorsRequest m_topContributorsRequest;
        SimpleRequest.RequestCompleted m_delegateTopUsersRequest;
        TrafficClient.LoginSuccessFull m_loginSuccessFullEvent;

        /// <summary>
        /// Set by a tap on the language list and cleared by ChangeLanguage; a selection change
        /// switches the UI culture only while it is true.
        /// </summary>
        bool m_bLanguageChanged = false;

        public SettingsPage()
        {
            InitializeComponent();

            m_userSummaryRequest  = new UserSummaryRequest();
            m_delegateUserInfoRequest = new SimpleRequest.RequestCompleted(OnUserInfoRequestCompletedEvent);
            m_userUpdateRequest = new UserUpdateRequest();
            m_delegateUserUpdateRequest = new SimpleRequest.RequestCompleted(OnUserUpdateRequestEvent);
            m_topContributorsRequest = new TopContributorsRequest();
            m_delegateTopUsersRequest = new SimpleRequest.RequestCompleted(OnUserTopContributorsRequestEvent);
            listReporters = new List<MNListItemString>();

            m_loginSuccessFullEvent = new TrafficClient.LoginSuccessFull(OnLoginSuccessFullEvent);

            string txt = StringResource.TXT_INCIDENTS_REPORTED;
            // Hides the format item until user info arrives; FillUserInfo later reformats the text
            // from the resource string.
            txt = txt.Replace("{0}", " "); // remove
            IncidentsReportedTextBlock.Text = txt;
            txt = StringResource.TXT_USER_RANKING;
            txt = txt.Replace("{0:0}", " ");
            UserRakingTextBlock.Text = txt;

            // Records the UI culture in effect when the page is built, before ChangeLanguage may
            // replace it.
            App.previousCultureInfo = Thread.CurrentThread.CurrentUICulture;
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e) // Activated
        {
            base.OnNavigatedTo(e);

            // Handlers are added on every navigation to the page and removed in OnNavigatedFrom,
            // so they do not pile up across visits.
            TrafficClient.Instance.LoginSuccessFullEvent += m_loginSuccessFullEvent;
            m_userSummaryRequest.RequestCompletedEvent += m_delegateUserInfoRequest;
            m_userUpdateRequest.RequestCompletedEvent += m_delegateUserUpdateRequest;
            m_topContributorsRequest.RequestCompletedEvent += m_delegateTopUsersRequest;

            // Shows any cached user info at once, before fresh data comes back from the server.
            FillUserInfo();

            // default user info is: "Anonymous". Or saved state reporter id
            string reporterID = StringResource.TXT_REPORT_AMONYMOUS;
            if (App.AppStates.lastReporterID != null)
            {
                reporterID = App.AppStates.lastReporterID;
            }
            if (App.AppStates.lastReporterID != null)
            {
                UserNameTextBox.Text = App.AppStates.lastReporterID;
                // Selecting a zero-length range at the end of the text puts the caret after the
                // last character.
                UserNameTextBox.Select(reporterID.Length, 0);
            }

            // get user info - and contributors from service
            if (TrafficClient.Instance.IsLoggedIn() == false)
            {
                // When the client is not logged in, the info requests are not sent here;
                // OnLoginSuccessFullEvent sends them after a successful login.
                this.Dispatcher.BeginInvoke(() =>
                {
                    TrafficClient.Instance.TryLogin();
                });
            }
            else
            {
                if (m_topContributorsRequest != null)
                {
                    // Both requests take the current auth token, so they are set up only on the
                    // branch where the client is already logged in.
                    m_topContributorsRequest.SetParams(DorvadexRequest.AuthTokenID);
                    m_userSummaryRequest.SetParams(DorvadexRequest.AuthTokenID);
                    this.Dispatcher.BeginInvoke(() =>
                    {
                        m_topContributorsRequest.PerformRequest();
                        m_userSummaryRequest.PerformRequest();
                    });
                }
            }
        }

        // Probably comes back on thread pool thread.
        void OnUserInfoRequestCompletedEvent(SimpleRequest request)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                this.DoWait(false);
            });

            // A cancelled request is handled like a success: the page redraws from whatever is
            // cached instead of showing an error.
            if (request.httpErrorCode == HttpErrorCode.HTTP_OK || request.httpErrorCode == HttpErrorCode.HTTP_ERROR_CANCEL)
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    // A null result leaves the earlier cached info in place.
                    if (m_userSummaryRequest.UserInfo != null) App.AppStates.lastUserInfo = m_userSummaryRequest.UserInfo;
                    FillUserInfo();
                });
            }
            else
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    ShowConnectionError(request.httpErrorCode);
                });
            }
        }

        /// <summary>
        /// Returns true only when a message box was shown; HTTP_NONE, cancel and OK return false
        /// with no message.
        /// </summary>
        bool ShowConnectionError(HttpErrorCode code)
        {
            if (code == HttpErrorCode.HTTP_NONE)
            {
                return false;
            }

            // Don't show if cancelled
            if (code == HttpErrorCode.HTTP_ERROR_CANCEL) return false;
            if (code == HttpErrorCode.HTTP_OK) return false;
            String msg = "";
            // Server errors and general errors each get their own message; any other code falls
            // back to a generic error text.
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


        private void FillUserInfo()
        {
            // Fill User Info
            UGIContributor ui = App.AppStates.lastUserInfo;
            // Without cached info the page keeps its current texts, such as the placeholders set
            // in the constructor.
            if (ui == null) return;

            // A null or empty display name leaves the name field and lastReporterID unchanged.
            if (ui.DisplayName != null && ui.DisplayName.Length > 0)
            {
                string displayName = ui.DisplayName;
                ReporterIdTextBlock.Text = StringResource.TXT_REPORTER_ID + " : " + displayName;
                UserNameTextBox.Text = displayName;
                UserNameTextBox.Select(displayName.Length, 0);        
                App.AppStates.lastReporterID = displayName;
            }

            // string resources use "%d" as placeholder, replace it with a .NET format item
            string txt = StringResource.TXT_INCIDENTS_REPORTED;
            // For example, a resource reading "%d incidents" becomes "{0} incidents" and, with 12
            // submissions, shows "12 incidents"; if String.Format throws, the old text stays.
            txt = txt.Replace("%d", "{0}");   
            try
            {
                IncidentsReportedTextBlock.Text = String.Format(txt, Convert.ToString( ui.Submissions ) );
            }
            catch {}

            txt = StringResource.TXT_USER_RANKING;
            // The count is passed already converted to a string, so the ":0" part has no effect: a
            // ranking of 7 shows as "7".
            txt = txt.Replace("%d", "{0:0}");
            try
            {
                UserRakingTextBlock.Text = String.Format(txt, Convert.ToString( ui.Ranking ) );
            }
            catch { }            
        }

        // Probably comes back on thread pool thread.
        void OnUserUpdateRequestEvent(SimpleRequest request)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                this.DoWait(false);
            });

            // Cancel is grouped with OK here, so UpdateUserInfo takes over the typed name for a
            // cancelled request as well.
            if (request.httpErrorCode == HttpErrorCode.HTTP_OK || request.httpErrorCode == HttpErrorCode.HTTP_ERROR_CANCEL)
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    UpdateUserInfo();
                });
            }
            else if (request.ErrorMsg != null && request.ErrorMsg.Contains("DisplayName is not allowed"))
            {
                // The server's rejection of a display name is recognised by this text in the error
                // message and gets its own explanation instead of the generic error.
                this.Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show(StringResource.TXT_REPORTER_ID2);
                });                
            }
            else
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    ShowConnectionError(request.httpErrorCode);
                });
            }            
        }

        private void UpdateUserInfo()
        {
            // Takes the name from the text box rather than from the server reply, and also updates
            // the cached info so a later FillUserInfo shows the new name.
            ReporterIdTextBlock.Text = StringResource.TXT_REPORTER_ID + " : " + UserNameTextBox.Text;
            App.AppStates.lastReporterID = UserNameTextBox.Text;
            if (App.AppStates.lastUserInfo != null) App.AppStates.lastUserInfo.DisplayName = UserNameTextBox.Text;

            this.Dispatcher.BeginInvoke(() =>
            {
                this.DoWait(false);
            });
        }

        // Probably comes back on thread pool thread.
        void OnUserTopContributorsRequestEvent(SimpleRequest request)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                this.DoWait(false);
            });

            // Only success or cancel leads to a redraw; other errors end the wait state without a
            // message.
            if (request.httpErrorCode == HttpErrorCode.HTTP_OK || request.httpErrorCode == HttpErrorCode.HTTP_ERROR_CANCEL)
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    FillTopReportersList();
                });
            }                        
        }

        private void FillTopReportersList()
        {
            // Cleared first so that a missing result leaves the list box blank instead of showing
            // the old list.
            ReportersListBox.ItemsSource = null;

            if (m_topContributorsRequest.UserInfoList == null) return;
            // Copies the request's list, so the numbering below works on a snapshot of it.
            List<UGIContributor> contributorList = new List<UGIContributor>(m_topContributorsRequest.UserInfoList);

            // fill the list box
            if (contributorList == null) return;

            listReporters = new List<MNListItemString>();
            for (int i = 0; i < contributorList.Count; ++i)
            {
                MNListItemString item = new MNListItemString();
                // Numbering is 1-based: the first contributor is shown as "1) " followed by the
                // name.
                item.Text1 = Convert.ToString(i + 1) + ") " + contributorList[i].DisplayName;
                listReporters.Add(item);
            }
            ReportersListBox.ItemsSource = listReporters;            
        }

        // Probably comes back on thread pool thread.
        void OnLoginSuccessFullEvent(HttpErrorCode code, string msg)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                this.DoWait(false);
            });

            // show a message that login failed
            if (TrafficClient.Instance.IsLoggedIn() == false)
            {
                if (msg == null) msg = "";
                // On failure, the error code alone selects the message that is shown.
                this.Dispatcher.BeginInvoke(() =>
                {
                    ShowConnectionError(code);
                });
                return;
            }

            // ok - get the info!            
            if (m_userSummaryRequest != null)
            {
                // Unlike OnNavigatedTo, these requests are started directly on the callback's
                // thread, not through the Dispatcher.
                m_userSummaryRequest.SetParams(DorvadexRequest.AuthTokenID);
                m_userSummaryRequest.PerformRequest();
            }
            if (m_topContributorsRequest != null)
            {
                m_topContributorsRequest.SetParams(DorvadexRequest.AuthTokenID);
                m_topContributorsRequest.PerformRequest();
            }

        }

        private void SearchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)//Check if Enter! Key is pressed
            {                
                // Update Reporter ID/Username
                UpdateReporterID();
            }
        }

        private void SearchRectangle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UpdateReporterID();
        }

        private void UpdateReporterID()
        {
            // An empty name sends nothing and leaves the page enabled.
            if (UserNameTextBox.Text.Length > 0)
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    // Disables the whole page until a completion handler calls DoWait(false).
                    this.DoWait(true);
                });

                m_userUpdateRequest.SetParams(DorvadexRequest.AuthTokenID, UserNameTextBox.Text);
                this.Dispatcher.BeginInvoke(() =>
                {
                    m_userUpdateRequest.PerformRequest();
                });
            }
        }

        /// <summary>
        /// Touches controls, so the completion handlers call it through the Dispatcher to run it on
        /// the UI thread.
        /// </summary>
        private void DoWait(bool wait)
        {
            if (wait)
            {
                performanceProgressBar.Visibility = System.Windows.Visibility.Visible;
                performanceProgressBar.IsIndeterminate = true;
                this.IsEnabled = false;
            }
            else
            {
                performanceProgressBar.Visibility = System.Windows.Visibility.Collapsed;                
                this.IsEnabled = true;
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e) // Deactivated
        {
            base.OnNavigatedFrom(e);

            // Stop Any Requests..
            m_topContributorsRequest.CancelRequest();
            m_userSummaryRequest.CancelRequest();
            m_userUpdateRequest.CancelRequest();
            // Handlers are removed after the pending requests are cancelled; the same request
            // objects are subscribed again when the page is shown next.
            TrafficClient.Instance.LoginSuccessFullEvent -= m_loginSuccessFullEvent;
            m_userSummaryRequest.RequestCompletedEvent -= m_delegateUserInfoRequest;
            m_userUpdateRequest.RequestCompletedEvent -= m_delegateUserUpdateRequest;
            m_topContributorsRequest.RequestCompletedEvent -= m_delegateTopUsersRequest;
        }

        private void UsersInfoPivotItem_Loaded(object sender, RoutedEventArgs e)
        {
          // Setting SelectedIndex raises ListDistanceUnit_SelectionChanged, which writes the same
          // index back to SettingsUnit.
          ListDistanceUnit.SelectedIndex = App.AppStates.SettingsUnit;
          LoadDistanceUnitValues();          
        }

        private void LoadDistanceUnitValues()
        {
          // Kilometres by default and miles when RegionInfo reports a non-metric region, in the
          // form "automatic text (unit text)".
          string automaticUnitString = String.Format("{0} ({1})", StringResource.TXT_AUTOMATIC_MODE, StringResource.TXT_KILOMETER);
          if (RegionInfo.CurrentRegion.IsMetric == false)
          {
            automaticUnitString = String.Format("{0} ({1})", StringResource.TXT_AUTOMATIC_MODE, StringResource.TXT_MILE);
          }
          // Only the label of item 0 is replaced; the other entries are left as they are.
          ListDistanceUnit.Items[0] = automaticUnitString;          
        }

        private void ListDistanceUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
          if (ListDistanceUnit != null)
          {
            // Stores the list position, not a unit value, so SettingsUnit depends on the order of
            // the list's items.
            App.AppStates.SettingsUnit = ListDistanceUnit.SelectedIndex;            
          }
        }


        private void LanguagesNamesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
          ChangeLanguage();
        }

        /// <summary>
        /// Marks the next selection change as user-made; without this flag ChangeLanguage ignores
        /// it.
        /// </summary>
        private void LanguagesNamesList_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
          m_bLanguageChanged = true;
        }

        private void ChangeLanguage()
        {          
          int index = LanguagesNamesList.SelectedIndex;
          // -1 means nothing is selected, so there is no language to apply.
          if (index == -1)
          {
            return;
          }

          // Programmatic changes, such as LoadLanguageSettings setting SelectedIndex after a
          // switch, arrive with the flag false and stop here.
          if (m_bLanguageChanged == false)
          {
            return;
          }

          // Cleared before any culture change, so the SelectionChanged raised by
          // LoadLanguageSettings below is ignored; the flag is also cleared when a lookup fails
          // and the method returns early.
          m_bLanguageChanged = false;

          if (index == 0)  // "Automatic Mode" selected, use default language settings
          {
            // Maps the culture the app started with to a supported language; a culture with no
            // entry falls back to en-US.
            int indexLanguage = Utils.Utils.GetLanguageIndexByCultureCode(App.startupCultureInfo.ToString());
            if (indexLanguage != -1)
            {
              String cultureCode = Utils.Utils.GetCultureCodeByLanguageIndex(indexLanguage);
              Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureCode);
            }
            else // default language is English
            {
              Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            }         
            App.AppStates.SelectedLanguageIndex = 0;
          }
          else // Language was selected by the user
          {
            Dictionary<int, string> dictionaryLanguages = Utils.Utils.GetLanguageDictionary();
            string valueLanguage;
            // An index missing from the dictionary or mapped to an empty name leaves the culture
            // and the saved index unchanged.
            if (dictionaryLanguages.TryGetValue(index, out valueLanguage))
            {
              if (String.IsNullOrEmpty(valueLanguage))
              {                
                return;
              }
              String cultureCode = Utils.Utils.GetCultureCodeByLanguageIndex(index);
              Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureCode);
              App.AppStates.SelectedLanguageIndex = index;
            }
            else
            {              
              return; // invalid value selected
            }
          }


          // After the culture switch, the string resources are reset and every culture-dependent
          // text on the page is rebuilt.
          ResetResources();
          
          FillUserInfo();
          LoadDistanceUnitValues();
          LoadLanguageSettings();
          LoadLocationServicesToggle();

          UpdateLayout();
        }

        private void ResetResources()
        {
          // The application resource "StringResource" must be a LocalizedStrings for this cast to
          // succeed.
          LocalizedStrings localizedStrings = (LocalizedStrings)Application.Current.Resources["StringResource"];
          localizedStrings.ResetResources();
        }

        private void LoadLanguageSettings()
        {
          LanguagesNamesList.ItemsSource = Utils.Utils.GetLanguageSettingsListPickerItemSource();
          // Setting SelectedIndex after replacing ItemsSource restores the saved language choice.
          LanguagesNamesList.SelectedIndex = App.AppStates.SelectedLanguageIndex;          
        }

        private void LanguagesNamesList_Loaded(object sender, RoutedEventArgs e)
        {
          LoadLanguageSettings();
        }

        private void LocationServicesToggle_Loaded(object sender, RoutedEventArgs e)
        {
          // Setting IsChecked raises Checked or Unchecked, which queue another
          // LoadLocationServicesToggle; since the state already matches, that call only sets the
          // label.
          LocationServicesToggle.IsChecked = App.AppStates.bLocationServicesEnabled;
          LoadLocationServicesToggle();
        }

        private void LocationServicesToggle_Checked(object sender, RoutedEventArgs e)
        {          
          this.Dispatcher.BeginInvoke(() =>
          {
            LoadLocationServicesToggle();            
          });
        }
             
        private void LocationServicesToggle_Unchecked(object sender, RoutedEventArgs e)
        {
          this.Dispatcher.BeginInvoke(() =>
          {
            LoadLocationServicesToggle();
          });
        }

        private void LoadLocationServicesToggle()
        {
          // Location services are started or stopped only when the toggle differs from the saved
          // flag, so repeated calls with the same state just refresh the ON/OFF label.
          if (LocationServicesToggle.IsChecked == true)
          {
            LocationServicesToggle.Content = StringResource.TXT_ON;
            if (App.AppStates.bLocationServicesEnabled == false) // Changed from disabled to enabled
            {              
              App.AppStates.bLocationServicesEnabled = true;
              // Turning the services on also flags that the map needs an update.
              TrafficClient.Instance.needsMapUpdate = true;
              App.StartLocationServices();              
            }
          }
          else
          {
            LocationServicesToggle.Content = StringResource.TXT_OFF;
            if (App.AppStates.bLocationServicesEnabled == true) // Changed from enabled to disabled
            {              
              App.AppStates.bLocationServicesEnabled = false;
              App.StopLocationServices();              
            }
          }
        }

        private void privacyButton_Click(object sender, RoutedEventArgs e)
        {
          NavigationService.Navigate(new System.Uri("/Pages/PrivacyPage.xaml", UriKind.RelativeOrAbsolute));
        }

    }
}
