using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Globalization;
using System.Threading;
using traffic4all.DebugCode;
using System.Device.Location;
using traffic4all.Dorvadex;
using System.Windows.Threading;
using System.Collections.Generic;
using traffic4all.Dorvadex.Common;
using traffic4all.Settings;
using traffic4all.Utils;

namespace traffic4all
{
    public partial class App : Application
    {
        /// <summary>
        /// Shared state for the whole app; the lifecycle handlers below assume it is set, so it is
        /// created in the constructor when still null.
        /// </summary>
        public static States AppStates = null;

        /// <summary>
        /// Provide easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }
        //Stores current and previous culture for xaml updates
        public static CultureInfo previousCultureInfo = null;
        public static CultureInfo startupCultureInfo = null;
        //FORECAST EVENTS
        public delegate void ForecastTimeSelectedDelegate(DateTime time);
        public static event ForecastTimeSelectedDelegate ForecastTimeSelected = delegate { };

        public static void OnForecastTimeSelected(DateTime time)
        {
            ForecastTimeSelected(time);
        }

        public static event EventHandler ShowForecastSlider = delegate { };
        public static void OnShowForecastSlider(DateTime time)
        {
            // The time is passed as the sender, so handlers must cast sender to DateTime.
            ShowForecastSlider(time, EventArgs.Empty);
        }

        public static event EventHandler HideForecastSlider = delegate { };

        public static void OnHideForecastSlider()
        {
            HideForecastSlider(null, EventArgs.Empty);
        }
        //DEVICE ORIENTATION
        public static event EventHandler<OrientationChangedEventArgs> OrientationChanged = delegate { };
        public static void OnOrientationChanged(object sender, OrientationChangedEventArgs args)
        {
            OrientationChanged(sender, args);
        }
        //zoom level changed
        public static event EventHandler ZoomLevelChanged = delegate { }; 
        public static double ZoomLevel = 0;
        public static void OnZoomLevelChanged(double value)
        {
            // The new zoom value travels as the sender; ZoomLevel itself is not updated here.
            ZoomLevelChanged(value, EventArgs.Empty);
        }

        private bool phoneApplicationInitialized = false;

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();


            // Phone-specific initialization
            InitializePhoneApplication();

            if (AppStates == null)
            {
                MnLogger.Instance.Log("AppStates is NULL",
                        MnLogger.Level.LEVEL_ALL);
                AppStates = new States();
            }
            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Current.Host.Settings.EnableFrameRateCounter = true;  
            }
              
            // Prevent the screen from turning off while this application is running
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;  

            // Create the geocoordinate watcher.  
            LocationServices = new GeoCoordinateWatcher(GeoPositionAccuracy.High);
            //Update position in at least 30m change
            LocationServices.MovementThreshold = 30;
        }

        /// <summary>
        /// Index 0 means no language chosen, so the phone's UI culture is matched to a supported
        /// language, with the default culture as fallback.
        /// </summary>
        private void LoadLanguageAtStart()
        {

            //loading already used language settings
            int langIndex = AppStates.SelectedLanguageIndex;
            if (langIndex == 0)
            {
                int langInd = Utils.Utils.GetLanguageIndexByCultureCode(System.Threading.Thread.CurrentThread.CurrentUICulture.ToString());

                if (langInd != -1)
                {
                    String cultureCode = Utils.Utils.GetCultureCodeByLanguageIndex(langInd);
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureCode);
                }
                else
                    Thread.CurrentThread.CurrentUICulture
                        = new System.Globalization.CultureInfo(traffic4all.Dorvadex.DorvadexUtils.defaultCulture);
            }
            else
            {
                String cultureCode = Utils.Utils.GetCultureCodeByLanguageIndex(langIndex);
                if (!string.IsNullOrEmpty(cultureCode))
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureCode);
                else
                    Thread.CurrentThread.CurrentUICulture
                        = new CultureInfo(DorvadexUtils.defaultCulture);
            }
            
            // Recorded after the culture is applied, so it always names the culture now in use.
            previousCultureInfo = Thread.CurrentThread.CurrentUICulture;
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            //We came back from a tombstone
            if (PhoneApplicationService.Current.State.ContainsKey("AppStates"))
            {
                // A wrong type yields null here, and the log line below would then throw before
                // the null check.
                AppStates = PhoneApplicationService.Current.State["AppStates"]
                as States;
                // Removed so that Deactivated can Add the key again without a duplicate-key
                // exception.
                PhoneApplicationService.Current.State.Remove("AppStates");
                MnLogger.Instance.Log("Resumed AppStates" + AppStates.ToString(),
                       MnLogger.Level.LEVEL_ALL);

                //Begin storing states
                if (AppStates != null)
                {
                    AppStates.LoadStates(false);
                }
                // Location tracking restarts only after a tombstone; on a plain resume the watcher
                // was stopped by Deactivated and is not started here.
                AppStartup();
            }
            // Runs on every activation and needs AppStates to be set.
            LoadLanguageAtStart();
            String cultureId = AppStates.StarutpCultureInfoId;
            if (cultureId != null)
                startupCultureInfo = new System.Globalization.CultureInfo(cultureId);
            cultureId = AppStates.PreviousCultureInfoId;
            if (cultureId != null)
                previousCultureInfo = new System.Globalization.CultureInfo(cultureId);
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // Runs before the null check below, so it throws if AppStates or previousCultureInfo
            // is null.
            AppStates.PreviousCultureInfoId = previousCultureInfo.ToString();
            // Store resources in memory if we go to tombstone


            if (AppStates != null)
            {
                AppStates.StoreStates();
            }
            // Ensure that required application state is persisted here.
            PhoneApplicationService.Current.State.Add("AppStates", AppStates);
            // Tracking is stopped every time the app goes to the background.
            AppShutdown();


        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            // Store resources in isolated storage, this is needed since shutdown code
            // won't be called when we close the app by pressing 'Yes' after back button

            if (AppStates != null)
            {

                // Closing gets no Deactivated call, so state goes straight to isolated storage.
                AppStates.StoreIsolated();
            }
            AppShutdown();
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                MnLogger.Instance.Log(e.ExceptionObject.ToString(),
                           MnLogger.Level.LEVEL_ALL);
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
            // Store resources in isolated storage, this is needed since shutdown code
            // won't be called when unhandled exceptions
            if (AppStates != null)
            {
                // State is saved even though the app may end after this exception.
                AppStates.StoreIsolated();
            }

            // The exception is not marked handled, so the runtime may still end the app.
            MessageBox.Show(StringResource.TXT_ERROR); 
        }


        #region Phone application initialization

        public static GeoCoordinateWatcher LocationServices { get; set; }

        
        /// <summary>
        /// Location tracking follows the app lifecycle: started on launch and after a tombstone,
        /// stopped on deactivation and closing.
        /// </summary>
        void AppStartup()
        {
            
            StartLocationServices();
        }

        void AppShutdown()
        {
            
            StopLocationServices();
        }

        public static void StopLocationServices()
        {
            // Sending position data stops before the watcher, so nothing is sent after tracking
            // ends.
            PointHeadingSpeedManager.StopSendingPhsData();
            LocationServices.Stop();  
        }

        public static void StartLocationServices()
        {
            // When the user has turned location off, neither the watcher nor sending starts.
            if (AppStates.bLocationServicesEnabled)
            {
                LocationServices.Start();
                PointHeadingSpeedManager.StartSendingPhsData();
            }
        }
        public static event EventHandler TrafficIsWrongStart = delegate { };
        /// <summary>
        /// Starts the 120-second timer that raises TrafficIsWrongEnded; each call starts it again.
        /// </summary>
        public static void OnTrafficIsWrongStart()
        {
            if (trafficTimer == null)
            {
                trafficTimer = new DispatcherTimer();
                trafficTimer.Interval = TimeSpan.FromSeconds(120);
                trafficTimer.Tick += (o, e) =>
                {
                    OnTrafficIsWrongEnded();
                    // OnTrafficIsWrongEnded has already stopped the timer; this stop does nothing
                    // more.
                    trafficTimer.Stop();
                };
            }
            trafficTimer.Start();
            TrafficIsWrongStart(null, EventArgs.Empty);
            
                    
        }
        public static event EventHandler TrafficIsWrongEnded = delegate { };
        private static DispatcherTimer trafficTimer = null;
        public static void OnTrafficIsWrongEnded()
        {
            
            // Throws if called before OnTrafficIsWrongStart has created the timer.
            trafficTimer.Stop();
            TrafficIsWrongEnded(null, EventArgs.Empty);
            }

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // Guards against creating a second frame if this runs again.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
          

            if (AppStates != null)
            {
                // Saved settings must be loaded first, because the language and location checks
                // below read them.
                AppStates.LoadIsolated();
            }

            // The phone's own culture is captured before LoadLanguageAtStart replaces it with the
            // saved choice.
            startupCultureInfo = Thread.CurrentThread.CurrentUICulture;

            // check & load selected language via settings page
            AppStates.StarutpCultureInfoId = startupCultureInfo.ToString();
            LoadLanguageAtStart();

            //All start up code is here
            AppStartup();
        }
     
    }
}
