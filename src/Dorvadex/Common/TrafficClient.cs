/*
 * Holds the app's one traffic session: the login state, which regional server to use, the map area
 * and start time the user is viewing, and the incident lists fetched for them. Reading Instance
 * creates the object once, running InitializeRequests, which wires one reusable request object per
 * call type to its completion handler, and then LoadState, which restores values from
 * App.AppStates. Login runs as a chain: TryLogin starts device registration or a token fetch,
 * registration completion starts the token fetch, and token completion stores server addresses and
 * raises LoginSuccessFullEvent. SetArea and ForceUpdateIncidentsInRadius send incident requests
 * only while IsLoggedIn holds, and their completion handlers raise updated or failed events that
 * callers answer by reading IncidentsInBoxList or IncidentsInRadiusList.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Windows;
using Microsoft.Phone.Controls.Maps.Platform;
using Microsoft.Phone.Controls.Maps;
using traffic4all.Dorvadex.Requests;
using traffic4all.Dorvadex.Engine;
using traffic4all.DebugCode;
namespace traffic4all.Dorvadex.Common
{
    public class TrafficClient 
    {
        // Events
        public delegate void IncidentInBoxListUpdated();
        /// <summary>
        /// Raised by OnGetIncidentsInBoxRequestCompletedEvent only after an HTTP_OK response, once
        /// the tile rectangle has been updated; subscribers then read IncidentsInBoxList.
        /// </summary>
        public event IncidentInBoxListUpdated IncidentInBoxListUpdatedEvent;
        public delegate void IncidentInBoxRequestFailed(HttpErrorCode code, string msg);
        /// <summary>
        /// The message is the request's error text, then a newline, then the request URL.
        /// </summary>
        public event IncidentInBoxRequestFailed IncidentInBoxRequestFailedEvent;
        public delegate void IncidentInRadiusListUpdated();
        public event IncidentInRadiusListUpdated IncidentInRadiusListUpdatedEvent;
        public delegate void IncidentInRadiusRequestFailed(HttpErrorCode code, string msg);
        public event IncidentInRadiusRequestFailed IncidentInRadiusRequestFailedEvent;
        public delegate void LoginSuccessFull (HttpErrorCode code, string msg);
        /// <summary>
        /// Despite its name, this is raised after every token response that was not canceled, and
        /// also after a registration that left RegDeviceID null, so subscribers must check the
        /// code.
        /// </summary>
        public event LoginSuccessFull LoginSuccessFullEvent;

        #region server
        /// <summary>
        /// Filled from App.AppStates by LoadState and overwritten by every token response;
        /// GetIncidentServer and GetMapServer pick one of the four.
        /// </summary>
        public string ServerIncidentEU { get; set; }
        public string ServerIncidentNA { get; set; }
        public string ServerMapEU { get; set; }
        public string ServerMapNA { get; set; }
        //---------------------------------------------------------
        // Begin-of: server
        //---------------------------------------------------------
        private Boolean isNorthAmerica()
        {
            // Any longitude west of the border counts as North America: a map centred at -74 uses
            // the NA servers, and one at 13 uses the EU servers. mapLocation is never null here
            // because LoadState falls back to a default location.
            if (mapLocation.Longitude < LONGITUDE_NA_BORDER)
                return true;

            return false;
        }

        public String decorateSearchString(String searchString)
        {
            // Returns its input unchanged.
            return searchString;
        }

        public String GetIncidentServer()
        {       
            if (isNorthAmerica() == true)
                return ServerIncidentNA;

            return ServerIncidentEU;
        }

        public String GetMapServer()
        {
            if (isNorthAmerica() == true)
                return ServerMapNA;

            return ServerMapEU;
        }
        // End-of: server
        #endregion
        
        //---------------------------------------------------------
        // Some other things
        //---------------------------------------------------------

        public bool hideIncidents { get; set; }
        /// <summary>
        /// Restored by LoadState, where null becomes an empty string; an empty lastSearchValue
        /// forces isSearchMode to false.
        /// </summary>
        public string lastSearchValue { get; set; }
        public string lastSearchName { get; set; }
        public Rectangle lastSearchRect { get; set; }
        /// <summary>
        /// Public and static, so a change affects server choice for the whole app.
        /// </summary>
        public static double LONGITUDE_NA_BORDER = -31;
        /// <summary>
        /// Converted to meters in checkUserLocationForUGI: 4 × 1609.344 = 6437.376 m.
        /// </summary>
        public static double MAX_DISTANCE_BETWEEN_USER_AND_UGI = 4; // miles


        static public double METERS_PER_MILES = 1609.344;


        //---------------------------------------------------------
        // Singleton
        //---------------------------------------------------------

        private static double INCIDENT_DEFAULT_RADIUS = 50; // miles

        /// <summary>
        /// Lock used only by GetTraffic so that two threads cannot both construct the instance.
        /// </summary>
        private static object syncObj = new Object();
        private static TrafficClient instance;

        public static TrafficClient Instance
        {
            get
            {
                return GetTraffic();
            }
        }

        #region getter'n'setter

        public DateTime startTime { get; private set; }
        public Boolean SetStartTime(DateTime time)
        {
            // Rounds down to the quarter hour and drops the seconds, so 10:37:42 becomes 10:30:00.
            time = time.AddMinutes(-1 * (time.Minute % Utilities.Constants.ForecastTimeSliceInterval));
            time = time.AddTicks(-1 * (time.Ticks % TimeSpan.TicksPerMinute));
            // A start time in the past is replaced by the current moment, which is not rounded.
            if (time < DateTime.Now)
                time = DateTime.Now;

            // Returns false when both the new and the stored time lie in the past. For example, a
            // request for an earlier hour while startTime is also past changes nothing.
            if (time <= DateTime.Now && startTime <= DateTime.Now)
                return false; // Both time Points are in past => No update needed

            if (time == startTime)
                return false;

            // The true result tells the caller the time really changed. SetArea reads startTime to
            // suppress pin requests for far-future starts.
            this.startTime = time;
            return true;
        }
        /// <summary>
        /// Holds the rectangle of the last successful box fetch. needsNewIncidents compares new
        /// views against it.
        /// </summary>
        MapTile mapTile = new MapTile();

        /// <summary>
        /// One-shot flag: SetArea clears it before sending the forced box request.
        /// </summary>
        public Boolean bForceUpdateIncidentsInBox { get; set; }

        public Boolean SetArea(LocationRect newRect, double height)
        {
            // A NaN or infinite height is replaced with a fallback before it reaches the zoom
            // manager.
            if (double.IsNaN(height) || double.IsInfinity(height))
                height = 600;

            // The map location is updated before any check, so it follows the view even when no
            // request is sent.
            this.setMapLocation(newRect.Center);

            ZoomLevelObject zone = ZoomManager.Instance.SetZoomLevel(newRect, height);
            // The zoom manager decides whether the new view shows traffic pins at all; when it
            // does not, no incidents are fetched.
            if (zone.GetTrafficPins == false)
                return false;

            if (newRect == null)
                return false;

            if (IsLoggedIn() == false)
                return false;

            // When the chosen start time is more than five minutes ahead, the current pins are
            // kept and no box request is made.
            if (startTime > DateTime.Now.AddMinutes(5))
                return false; // Start in long time => no pin's changes

            if (bForceUpdateIncidentsInBox == true ||
                mapTile == null ||
                mapTile.needsNewIncidents(newRect) == true)
            {
                bForceUpdateIncidentsInBox = false;
                // The result reports whether a request was actually started;
                // CreateRequestGetIncidentsInBox returns false when not logged in.
                return CreateRequestGetIncidentsInBox(newRect);
            }

            return false;
            
        }


        public void StopMapRequests()
        {
            // Only the box request is canceled; a radius request in flight keeps running.
            if(m_requestGetIncidentsInBox != null)
                m_requestGetIncidentsInBox.CancelRequest();
        }

        public void setMapLocation(GeoCoordinate value)
        {
            // A null coordinate is ignored, so mapLocation keeps its previous value.
            if (value == null)
                return; // Ignore wrong amounts
            m_map_location_field = value;
        }
        private GeoCoordinate m_map_location_field;
        public GeoCoordinate mapLocation
        {
            get { return m_map_location_field; }
        }

        public Boolean hasGPSSignal { get; set; }
        public Boolean needsMapUpdate { get; set; }

        private bool _isSearchMode = false;
        /// <summary>
        /// Search mode means the map stays on the last search result instead of following GPS.
        /// </summary>
        public bool isSearchMode
        {
            get
            {
                // Reading the property with no stored search also clears the flag, so search mode
                // cannot stay on without a search value.
                if (lastSearchValue == null || lastSearchValue.Length == 0)
                    _isSearchMode = false;
                return _isSearchMode;
            }
            set
            {
                _isSearchMode = value;
                if (_isSearchMode == false)
                {
                    // Leaving search mode snaps the map back to the GPS position; a null
                    // GPSLocation is ignored by setMapLocation.
                    this.setMapLocation(GPSLocation);
                }
            }
        }

        private GeoCoordinate _GPSLocation = null;
        public GeoCoordinate GPSLocation
        {
            get
            {
                return _GPSLocation;
            }
            set
            {
                this._GPSLocation = value;
                // Each fix is also written to the persisted state as the last known location,
                // which LoadState reads back as the map location.
                if (App.AppStates != null)
                    App.AppStates.lastKnownLocation = value;
                // In search mode the fix is stored but the map stays on the search result.
                if (isSearchMode == false) // Show LastSearch in this case
                {
                    this.setMapLocation(value); // GPS tracking 
                }
            }
        }

        #region Requests

        public List<IncidentObject> IncidentsInRadiusList
        {
            get
            {
                // Returns the request object's own list, so edits to it, as in
                // UpdateChangedIncident, change the data that later reads see. Without a list,
                // each read returns a fresh empty list and edits to it are lost.
                if (m_requestGetIncidentsInRadius != null && m_requestGetIncidentsInRadius.IncidentsList != null)
                    return m_requestGetIncidentsInRadius.IncidentsList;

                return new List<IncidentObject>();
            }
        }
        public List<IncidentObject> IncidentsInBoxList
        {
            get
            {
                if (m_requestGetIncidentsInBox != null && m_requestGetIncidentsInBox.IncidentsList != null)
                    return m_requestGetIncidentsInBox.IncidentsList;

                return new List<IncidentObject>();
            }
        }
        #endregion

        private DorvadexEngine chromiumEngine = DorvadexEngine.Instance;

        #endregion


        //--------------------------------------------------------------------
        // Singleton:
        //--------------------------------------------------------------------
        #region Singleton
        private static TrafficClient GetTraffic()
        {
            //---------------------------------------------
            // Multithreading:
            //---------------------------------------------
            // http://msdn.microsoft.com/en-us/library/ff650316.aspx#cs_dotnet12
            if (instance == null)
            {
                // The second null check inside the lock stops a thread that waited on the lock
                // from creating a second instance after another thread has already done so.
                lock (syncObj)
                {
                    if (instance == null)
                    {
                        instance = new TrafficClient();
                    }
                }
            }
            return instance;
        }

        private TrafficClient()
        {
            MnLogger.Instance.Log("TrafficClient()\n", MnLogger.Level.LEVEL_ALL);
            // Requests must be wired before LoadState, because LoadState uses property setters
            // that may read session state.
            InitializeRequests();
            LoadState();
        }
        #endregion 

        #region Internal member
        /// <summary>
        /// Static and only set to true in this class, so ResetAuthCode performs its token reset at
        /// most once per process; later expired-token errors go to the failure events.
        /// </summary>
        private static Boolean requestHasFailed = false;
        #endregion


        private void LoadState()
        {
            hasGPSSignal = false;

            // Default used when no persisted state exists; otherwise it is overwritten just below.
            startTime = DateTime.Now;

            if (App.AppStates != null)
            {
                ServerMapEU = App.AppStates.ServerMapEU;
                ServerIncidentEU = App.AppStates.ServerIncidentEU;

                ServerMapNA = App.AppStates.ServerMapNA;
                ServerIncidentNA = App.AppStates.ServerIncidentNA;

                hideIncidents = App.AppStates.hideIncidents;
                startTime = App.AppStates.startTime;

                lastSearchValue = App.AppStates.lastSearch;
                lastSearchName = App.AppStates.lastSearchName;
                lastSearchRect = App.AppStates.lastSearchRect;

                // These fields are written directly, bypassing the GPSLocation setter, so nothing
                // is written back to App.AppStates and the map location is not moved.
                m_map_location_field = App.AppStates.lastKnownLocation;
                _GPSLocation = App.AppStates.lastGpsLocation;

                // This goes through the setter: a false value makes the map location equal the
                // restored GPS location, replacing the value loaded above.
                isSearchMode = App.AppStates.isSearchMode;
                needsMapUpdate = App.AppStates.hasPositionChanged;
            }

            // Defaults are filled in after the persisted values, so the properties are never null
            // once construction finishes.
            if (_GPSLocation == null)
                _GPSLocation = ServerInfo.DEFAULT_LOCATION;
            if (m_map_location_field == null)
                m_map_location_field = ServerInfo.DEFAULT_LOCATION;
            if (lastSearchName == null)
                lastSearchName = "";
            if (lastSearchValue == null)
                lastSearchValue = "";
        }

        #region event operator

        public void FilterIncidents()
        {
            // Each request filters its own list in place through FilterIncidentList; the request
            // objects exist from InitializeRequests onward.
            m_requestGetIncidentsInBox.FilterIncidentList(m_requestGetIncidentsInBox.IncidentsList);
            m_requestGetIncidentsInRadius.FilterIncidentList(m_requestGetIncidentsInRadius.IncidentsList);
        }

        public void ForceUpdateIncidentsInRadius()
        {
            // TryLogin returns false when it has just started a registration or token request. In
            // that case the failure event below tells the caller to wait for login rather than for
            // incidents.
            if (TryLogin() == true)
            {
                this.CreateRequestGetIncidentsInRadius(mapLocation);
                return;
            }

            //----------------------------------------------------
            // Error code:
            // Ich hatte das Problem, dass die App sich nicht
            // automatisch wieder verbunden hat, wenn der Auth
            // Code failed.
            //----------------------------------------------------
            if (IncidentInRadiusRequestFailedEvent != null)
                this.IncidentInRadiusRequestFailedEvent(HttpErrorCode.HTTP_ERROR_DORVADEX_TOKEN_EXPIRED, "Needs login");
        }
        public Boolean IsLoggedIn()
        {
            if (DorvadexRequest.RegDeviceID == null)
                return false;
            if (DorvadexRequest.AuthTokenID == null)
                return false;
            // Clearing the token on expiry, or when a server address is missing or shorter than
            // ten characters, makes the next TryLogin fetch a new token instead of reusing the old
            // one.
            if (DorvadexRequest.ExpirationTime.CompareTo(DateTime.Now) <= 0) // Outdated
            {
                DorvadexRequest.AuthTokenID = null;
                return false;
            }
            if (GetIncidentServer() == null || GetIncidentServer().Length < 10)
            {
                DorvadexRequest.AuthTokenID = null;
                return false;
            }
            if (GetMapServer() == null || GetMapServer().Length < 10)
            {
                DorvadexRequest.AuthTokenID = null;
                return false;
            }

            return true;
        }

        #region event for requests

        DorvadexEngine m_chromiumEngine;
        /// <summary>
        /// Each request object is created once and reused for every call of its kind. The delegate
        /// fields keep the handlers that are subscribed in InitializeRequests, and the handlers
        /// check them before acting.
        /// </summary>
        private RegisterDeviceRequest m_requestRegisterDevice;
        private SimpleRequest.RequestCompleted m_delegateRegisterDeviceRequest;

        private GetTokenRequest m_requestGetToken;
        private SimpleRequest.RequestCompleted m_delegateGetTokenRequest;

        private GetIncidentsInRadiusRequest m_requestGetIncidentsInRadius;
        private SimpleRequest.RequestCompleted m_delegateGetIncidentsInRadiusRequest;

        private GetIncidentsInBoxRequest m_requestGetIncidentsInBox;
        private SimpleRequest.RequestCompleted m_delegateGetIncidentsInBoxRequest;

        private void InitializeRequests()
        {
            m_chromiumEngine = DorvadexEngine.Instance;

            // Subscribing the handlers here makes each completion continue the chain: registration
            // leads to a token request, and a token response leads to server addresses and
            // LoginSuccessFullEvent.
            m_requestRegisterDevice = new RegisterDeviceRequest();
            m_delegateRegisterDeviceRequest = new SimpleRequest.RequestCompleted(OnRegisterDeviceRequestCompletedEvent);
            m_requestRegisterDevice.RequestCompletedEvent += m_delegateRegisterDeviceRequest;

            m_requestGetToken = new GetTokenRequest();
            m_delegateGetTokenRequest = new SimpleRequest.RequestCompleted(OnGetTokenRequestCompletedEvent);
            m_requestGetToken.RequestCompletedEvent += m_delegateGetTokenRequest;

            m_requestGetIncidentsInRadius = new GetIncidentsInRadiusRequest();
            m_delegateGetIncidentsInRadiusRequest = new SimpleRequest.RequestCompleted(OnGetIncidentsInRadiusRequestCompletedEvent);
            m_requestGetIncidentsInRadius.RequestCompletedEvent += m_delegateGetIncidentsInRadiusRequest;

            m_requestGetIncidentsInBox = new GetIncidentsInBoxRequest();
            m_delegateGetIncidentsInBoxRequest = new SimpleRequest.RequestCompleted(OnGetIncidentsInBoxRequestCompletedEvent);
            m_requestGetIncidentsInBox.RequestCompletedEvent += m_delegateGetIncidentsInBoxRequest;
        }

        public Boolean TryLogin()
        {
            // Only one step is started per call. Once registration completes, its handler starts
            // the token fetch, so a single call can still finish the whole login.
            if (DorvadexRequest.RegDeviceID == null)
            {
                CreateRequestRegisterDevice();
                return false;
            }
            if (DorvadexRequest.AuthTokenID == null)
            {
                CreateRequestGetToken();
                return false;
            }

            return true;
        }

        private void CreateRequestRegisterDevice()
        {
            m_requestRegisterDevice.SetParam(Device.Id, Device.Model, Device.SystemVersionNumber, DorvadexUtils.APP_VERSION, false);
            m_requestRegisterDevice.PerformRequest();
        }


        private void CreateRequestGetToken()
        {
            // Without a registered device ID there is nothing to exchange for a token, so the call
            // does nothing.
            if (DorvadexRequest.RegDeviceID == null)
                return;

            if (m_requestGetToken == null)
                return;

            m_requestGetToken.SetParam(DorvadexRequest.RegDeviceID, Device.Id, false);
            m_requestGetToken.PerformRequest();
        }

        private void UpdateUserName()
        {
            if (this.IsLoggedIn() == false)
                return;

            // A new request is built per call. Its anonymous handler stores the user info and
            // display name only when all of them are present.
            UserSummaryRequest userSummaryRequest = new UserSummaryRequest();
            userSummaryRequest.SetParams(DorvadexRequest.AuthTokenID);
            userSummaryRequest.RequestCompletedEvent += delegate(SimpleRequest r)
            {
                UserSummaryRequest s = r as UserSummaryRequest;

                if (s != null && s.UserInfo != null && s.UserInfo.DisplayName != null)
                {
                    App.AppStates.lastUserInfo = s.UserInfo;
                    App.AppStates.lastReporterID = s.UserInfo.DisplayName;
                    MnLogger.Instance.Log("User name: {0}", App.AppStates.lastReporterID);
                }
                   
            };
            userSummaryRequest.PerformRequest();
        }

        private Boolean CreateRequestGetIncidentsInBox(LocationRect newRect)
        {
            if (this.IsLoggedIn() == false)
                return false;

            if (m_requestGetIncidentsInBox == null)
                return false;

            // The requested area keeps the view's center but is scaled by MapTile.FACTOR on both
            // sides. With a factor of 3, for example, a 2×1 degree view asks for 6×3 degrees, so
            // small pans stay inside already fetched data.
            LocationRect extendedRect = new LocationRect(newRect.Center, newRect.Width * MapTile.FACTOR, newRect.Height * MapTile.FACTOR);

            m_requestGetIncidentsInBox.SetParams(extendedRect, DorvadexRequest.AuthTokenID);

            m_requestGetIncidentsInBox.PerformRequest();
            return true;
        }

        private Boolean CreateRequestGetIncidentsInRadius(GeoCoordinate coord)
        {
            if (this.IsLoggedIn() == false)
                return false;

            if (m_requestGetIncidentsInRadius == null)
                return false;

            // The radius is passed as the constant in miles, together with the given center and
            // the current token.
            m_requestGetIncidentsInRadius.SetParams(INCIDENT_DEFAULT_RADIUS, coord, DorvadexRequest.AuthTokenID);

            m_requestGetIncidentsInRadius.PerformRequest();
            return true;
        }

        private void OnRegisterDeviceRequestCompletedEvent(SimpleRequest request)
        {
            if (m_delegateRegisterDeviceRequest == null)
                return;

            if (m_requestRegisterDevice == null)
                return;

            // A canceled registration neither reports nor starts a token request.
            if (request.httpErrorCode == HttpErrorCode.HTTP_ERROR_CANCEL) return;

            // RegDeviceID still being null after completion means registration failed, so the
            // error is reported.
            if (DorvadexRequest.RegDeviceID == null && LoginSuccessFullEvent != null) // Never failer if true
            {
                this.LoginSuccessFullEvent(request.httpErrorCode, m_requestRegisterDevice.ErrorMsg);
            }
            // Called even after a failure; CreateRequestGetToken returns at once while no device
            // ID exists.
            CreateRequestGetToken(); // Try this request in any case 
        }

        private void OnGetTokenRequestCompletedEvent(SimpleRequest request)
        {
            if (m_delegateGetTokenRequest == null)
                return;

            if (m_requestGetToken == null)
                return;

            // Server addresses are copied before the cancel check, so a canceled token request
            // still overwrites them with whatever the request object holds.
            ServerIncidentEU = m_requestGetToken.ServerIncidentEU;
            ServerIncidentNA = m_requestGetToken.ServerIncidentNA;
            ServerMapEU = m_requestGetToken.ServerMapEU;
            ServerMapNA = m_requestGetToken.ServerMapNA;

            if (request.httpErrorCode == HttpErrorCode.HTTP_ERROR_CANCEL) return;
            // The user summary is fetched only while no reporter ID is known, and UpdateUserName
            // itself requires IsLoggedIn to pass.
            if (App.AppStates.lastReporterID == null)
            {
                this.UpdateUserName();
            }
            
            if (LoginSuccessFullEvent != null)
            {
                this.LoginSuccessFullEvent(request.httpErrorCode, m_requestGetToken.ErrorMsg);
            }
           
        }

        public Boolean ResetAuthCode()
        {
            if (requestHasFailed == false)
            {
                // Setting the expiry to now makes IsLoggedIn treat the token as expired until a
                // new token arrives. The true result tells the caller that a token fetch has
                // started and the failure can be held back.
                DorvadexRequest.ExpirationTime = DateTime.UtcNow; // Thats critical
                DorvadexRequest.AuthTokenID = null; // No autho code
                requestHasFailed = true;

                this.CreateRequestGetToken();
                return true; // Try again
            }

            return false;
        }

        public void OnGetIncidentsInRadiusRequestCompletedEvent(SimpleRequest request)
        {
            if (m_delegateGetIncidentsInRadiusRequest == null)
                return;

            if (m_requestGetIncidentsInRadius == null)
                return;

            // The code is read from the stored request object, not from the passed argument.
            HttpErrorCode errCode = m_requestGetIncidentsInRadius.httpErrorCode;
            if (errCode == HttpErrorCode.HTTP_ERROR_DORVADEX_TOKEN_EXPIRED)
            {
                // On the first expired-token error a new token is requested and no failure is
                // reported. Later ones fall through to the failure event below.
                if (ResetAuthCode() == true)
                    return;
            }

            if (errCode != HttpErrorCode.HTTP_OK)
            {
                if (IncidentInRadiusRequestFailedEvent != null)
                    this.IncidentInRadiusRequestFailedEvent(
                        errCode,
                        m_requestGetIncidentsInRadius.ErrorMsg + "\n" + m_requestGetIncidentsInRadius.RequestUrl());

                return;
            }

            if (this.IncidentInRadiusListUpdatedEvent != null)
                this.IncidentInRadiusListUpdatedEvent();
        }
       

        public void OnGetIncidentsInBoxRequestCompletedEvent(SimpleRequest request)
        {
            if (m_delegateGetIncidentsInBoxRequest == null)
                return;

            if (m_requestGetIncidentsInBox == null)
                return;

            HttpErrorCode errCode = m_requestGetIncidentsInBox.httpErrorCode;
            if (errCode == HttpErrorCode.HTTP_ERROR_DORVADEX_TOKEN_EXPIRED)
            {
                // Automatically retrigger if needed
                if (ResetAuthCode() == true)
                    return;
            }

            // Any other non-OK code, including a cancel, raises the failure event and leaves
            // mapTile unchanged.
            if (errCode != HttpErrorCode.HTTP_OK)
            {
                if (IncidentInBoxRequestFailedEvent != null)
                    this.IncidentInBoxRequestFailedEvent(
                        errCode, 
                        m_requestGetIncidentsInBox.ErrorMsg + "\n" + m_requestGetIncidentsInBox.RequestUrl() );

                return;
            }

            // The tile takes the requested rectangle only when it was fetched, so a retry after a
            // failure asks for the same area again.
            this.mapTile.rect = m_requestGetIncidentsInBox.Rect;

            if (this.IncidentInBoxListUpdatedEvent != null)
                this.IncidentInBoxListUpdatedEvent();
        }
        #endregion

        #endregion



        public void UpdateChangedIncident(IncidentObject obj)
        {
            // Incidents are matched by incidentId. Only the first match in each list is updated
            // with the new event type, version and coordinate; the other fields stay as they are.
            for (int index = 0; index < TrafficClient.Instance.IncidentsInRadiusList.Count; index++)
            {
                if (TrafficClient.Instance.IncidentsInRadiusList[index].incidentId == obj.incidentId)
                {
                    TrafficClient.Instance.IncidentsInRadiusList[index].SetEventType((int) obj.eventType);
                    TrafficClient.Instance.IncidentsInRadiusList[index].incidentVersion = obj.incidentVersion;
                    TrafficClient.Instance.IncidentsInRadiusList[index].coordinate = obj.coordinate;
                    break;
                }
            }
            // The box list is searched separately, because the same incident can appear in both
            // lists.
            for (int index = 0; index < TrafficClient.Instance.IncidentsInBoxList.Count; index++)
            {
                if (TrafficClient.Instance.IncidentsInBoxList[index].incidentId == obj.incidentId)
                {
                    TrafficClient.Instance.IncidentsInBoxList[index].SetEventType((int)obj.eventType);
                    TrafficClient.Instance.IncidentsInBoxList[index].incidentVersion = obj.incidentVersion;
                    TrafficClient.Instance.IncidentsInBoxList[index].coordinate = obj.coordinate;
                    break;
                }
            }
        }

        public UserLocationForUGIState checkUserLocationForUGI(GeoCoordinate reportLocation)
        {
            // Without a GPS fix the distance check is skipped and the location is reported as
            // undefined.
            if (reportLocation == null || hasGPSSignal == false)
                return UserLocationForUGIState.UserLocationIsNotDefined;

            // GetDistanceTo returns meters. For example, a report 5 km from the GPS position is
            // normal, while one 7 km away exceeds 6437.376 m and is not close enough.
            if (reportLocation.GetDistanceTo(GPSLocation) > TrafficClient.MAX_DISTANCE_BETWEEN_USER_AND_UGI * TrafficClient.METERS_PER_MILES)
                return UserLocationForUGIState.UserLocationIsNotCloseEnought;

            return UserLocationForUGIState.UserLocationIsNormal;
        }
    }
}
