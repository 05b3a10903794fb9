/*
 * Carries the settings and session values the app needs after a restart, and moves them between
 * the live objects and isolated storage. StoreIsolated first runs StoreStates to copy current
 * values from the request class statics, the TrafficClient singleton and the incident store into
 * the fields. It then writes each field under a fixed key through SettingsManager and saves.
 * LoadIsolated reads the same keys back and runs LoadStates, which pushes network and server
 * values into the request statics and reloads the incident store from ugiList. A key missing from
 * storage leaves its field at its current value.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Windows;
using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Controls.Maps.Platform;
using MNSettingsManager;
using traffic4all.DebugCode;
using traffic4all.Dorvadex;
using traffic4all.Dorvadex.Common;
using traffic4all.Dorvadex.Requests;
using System.IO.IsolatedStorage;



// States object contains all settings to reinit the Control after new start
namespace traffic4all.Settings
{
    public class States
    {
        public enum DistanceUnitSetting
        {
            UNIT_AUTOMATIC = 0, // auto recognize the unit liek it was by android
            UNIT_KILOMETERS = 1,
            UNIT_MILES = 2
        }

        // Settings
        public int SelectedLanguageIndex;
        public int SettingsUnit;

        // Network Settings
        public string RegDeviceID;
        public string AuthTokenID;
        public DateTime ExpirationTime;

        // Server Addresses
        public string serverIncidents;
        public string serverMapTiles;

        public string ServerMapEU;
        public string ServerMapNA;

        public string ServerIncidentEU;
        public string ServerIncidentNA;

        // TrafficClient
        public GeoCoordinate lastKnownLocation;
        public string lastSearch;
        public string lastSearchName;
        public Rectangle lastSearchRect;
        public bool hideIncidents;
        public DateTime startTime;
        public bool isSearchMode;
        public bool hasPositionChanged;
        /// <summary>
        /// Created up front so it stays non-null when no stored VehicleId exists, since a missing
        /// key leaves the field untouched.
        /// </summary>
        public StoredVehicleId VehicleId = new StoredVehicleId();

        public GeoCoordinate lastGpsLocation;
        public string lastReporterID;
        public UGIContributor lastUserInfo;
        public List<IncidentObject> ugiList;

        public string PreviousCultureInfoId;
        public string StarutpCultureInfoId;
        public bool bUserIdleDetectionEnabled;
        public bool bMainPageExternalNavigation = false;
        /// <summary>
        /// Starts true, and this is the value kept when the key was never saved.
        /// </summary>
        public bool bLocationServicesEnabled = true;

        //from old IsolatedStorageSettings
        public void StoreIsolated()
        {
            // Runs first so the fields hold current values before they are written.
            StoreStates();
            MnLogger.Instance.Log("StoreIsolated()", MnLogger.Level.LEVEL_ALL);
            // Several keys differ from their field names (StartupCultureInfoId,
            // Traffic4AllSelectedLanguageIndex, DistanceUnit, ReporterID, showIncidents).
            // LoadIsolated must use the same strings, and renaming a key stops earlier saved
            // values from being found.
            SettingsManager.Instance.AddOrUpdateValue("PreviousCultureInfoId", PreviousCultureInfoId);
            SettingsManager.Instance.AddOrUpdateValue("StartupCultureInfoId", StarutpCultureInfoId);
            SettingsManager.Instance.AddOrUpdateValue("Traffic4AllSelectedLanguageIndex", SelectedLanguageIndex);
            SettingsManager.Instance.AddOrUpdateValue("DistanceUnit", SettingsUnit);
            SettingsManager.Instance.AddOrUpdateValue("RegDeviceID", RegDeviceID);
            SettingsManager.Instance.AddOrUpdateValue("AuthTokenID", AuthTokenID);
            SettingsManager.Instance.AddOrUpdateValue("ExpirationTime", ExpirationTime);
            SettingsManager.Instance.AddOrUpdateValue("serverMapTiles", serverMapTiles);
            SettingsManager.Instance.AddOrUpdateValue("serverIncidents", serverIncidents);
            SettingsManager.Instance.AddOrUpdateValue("ServerMapEU", ServerMapEU);
            SettingsManager.Instance.AddOrUpdateValue("ServerIncidentEU", ServerIncidentEU);
            SettingsManager.Instance.AddOrUpdateValue("ServerMapNA", ServerMapNA);
            SettingsManager.Instance.AddOrUpdateValue("ServerIncidentNA", ServerIncidentNA);
            // Objects such as GeoCoordinate, Rectangle, UGIContributor, the incident list and
            // StoredVehicleId are stored as they are, so the settings store must be able to
            // serialize them when Save runs.
            SettingsManager.Instance.AddOrUpdateValue("lastGpsLocation", lastGpsLocation);
            SettingsManager.Instance.AddOrUpdateValue("lastSearch", lastSearch);
            SettingsManager.Instance.AddOrUpdateValue("lastSearchName", lastSearchName);
            SettingsManager.Instance.AddOrUpdateValue("lastSearchRect", lastSearchRect);
            SettingsManager.Instance.AddOrUpdateValue("showIncidents", hideIncidents);
            SettingsManager.Instance.AddOrUpdateValue("ReporterID", lastReporterID);
            SettingsManager.Instance.AddOrUpdateValue("lastUserInfo", lastUserInfo);
            SettingsManager.Instance.AddOrUpdateValue("ugiList", ugiList);
            SettingsManager.Instance.AddOrUpdateValue("VehicleId", VehicleId);
            SettingsManager.Instance.AddOrUpdateValue("bUserIdleDetectionEnabled", bUserIdleDetectionEnabled);
            SettingsManager.Instance.AddOrUpdateValue("bLocationServicesEnabled", bLocationServicesEnabled);
            // Persists the values written above; SettingsManager logs and swallows an
            // IsolatedStorageException here.
            SettingsManager.Instance.Save();
        }

        /// <summary>
        /// Restores the fields using the keys written by StoreIsolated, then applies them through
        /// LoadStates(true). Each GetValue returns without touching the field when the key is
        /// absent, so the defaults set in field initializers survive a first run.
        /// </summary>
        public void LoadIsolated()
        {
            MnLogger.Instance.Log("LoadIsolated()", MnLogger.Level.LEVEL_ALL);
            SettingsManager.Instance.GetValue<string>("PreviousCultureInfoId", ref PreviousCultureInfoId);
            SettingsManager.Instance.GetValue<string>("StartupCultureInfoId", ref StarutpCultureInfoId);
            SettingsManager.Instance.GetValue<int>("Traffic4AllSelectedLanguageIndex", ref SelectedLanguageIndex);
            SettingsManager.Instance.GetValue<int>("DistanceUnit", ref SettingsUnit);
            SettingsManager.Instance.GetValue<string>("RegDeviceID", ref RegDeviceID);
            SettingsManager.Instance.GetValue<string>("AuthTokenID", ref AuthTokenID);
            SettingsManager.Instance.GetValue<DateTime>("ExpirationTime", ref ExpirationTime);
            SettingsManager.Instance.GetValue<string>("serverMapTiles", ref serverMapTiles);
            SettingsManager.Instance.GetValue<string>("serverIncidents", ref serverIncidents);
            SettingsManager.Instance.GetValue<string>("ServerMapEU", ref ServerMapEU);
            SettingsManager.Instance.GetValue<string>("ServerIncidentEU", ref ServerIncidentEU);
            SettingsManager.Instance.GetValue<string>("ServerMapNA", ref ServerMapNA);
            SettingsManager.Instance.GetValue<string>("ServerIncidentNA", ref ServerIncidentNA);
            SettingsManager.Instance.GetValue<GeoCoordinate>("lastGpsLocation", ref lastGpsLocation);
            SettingsManager.Instance.GetValue<string>("lastSearch", ref lastSearch);
            SettingsManager.Instance.GetValue<string>("lastSearchName", ref lastSearchName);
            SettingsManager.Instance.GetValue<Rectangle>("lastSearchRect", ref lastSearchRect);
            SettingsManager.Instance.GetValue<bool>("showIncidents", ref hideIncidents);
            SettingsManager.Instance.GetValue<string>("ReporterID", ref lastReporterID);
            SettingsManager.Instance.GetValue<UGIContributor>("lastUserInfo", ref lastUserInfo);
            // A missing list leaves ugiList as it was. If that is null, LoadStates hands null to
            // the store, which then keeps its current contents.
            SettingsManager.Instance.GetValue<List<IncidentObject>>("ugiList", ref ugiList);
            SettingsManager.Instance.GetValue<StoredVehicleId>("VehicleId", ref VehicleId);
            SettingsManager.Instance.GetValue<bool>("bUserIdleDetectionEnabled", ref bUserIdleDetectionEnabled);
            SettingsManager.Instance.GetValue<bool>("bLocationServicesEnabled", ref bLocationServicesEnabled);
            // Passing true marks the values as coming from storage, which turns search mode off.
            LoadStates(true);
        }

        /// <summary>
        /// Copies the network and server fields into the request class statics, so later requests
        /// use the restored tokens and paths, and reloads the incident store; isIsolated only
        /// controls whether isSearchMode is reset.
        /// </summary>
        public void LoadStates(bool isIsolated)
        {
            MnLogger.Instance.Log("LoadStates()", MnLogger.Level.LEVEL_ALL);
            // network
            DorvadexRequest.RegDeviceID = RegDeviceID;
            DorvadexRequest.AuthTokenID = AuthTokenID;
            DorvadexRequest.ExpirationTime = ExpirationTime;

            // servers
            DorvadexRequest.serverIncidents = serverIncidents;
            DorvadexRequest.serverMapTiles = serverMapTiles;

            // Only the storage path resets it; a LoadStates(false) call keeps whatever
            // isSearchMode already holds.
            if (isIsolated)
            {
                // don't restore search rect value this will request problems with uri speciffic url cropping
                isSearchMode = false;
            }

            // Ugi list
            UgiStoreManager2.Instance.loadAllUgi(ugiList);
        }

        /// <summary>
        /// Pulls current values into the fields without writing anything to storage. It is the
        /// reverse of LoadStates, plus map, search and display state from TrafficClient and a fresh
        /// list of unexpired incidents from the store.
        /// </summary>
        public void StoreStates()
        {
            MnLogger.Instance.Log("StoreStates()", MnLogger.Level.LEVEL_ALL);
            // Networks
            RegDeviceID = DorvadexRequest.RegDeviceID;
            AuthTokenID = DorvadexRequest.AuthTokenID;
            ExpirationTime = DorvadexRequest.ExpirationTime;

            // Servers
            serverIncidents = DorvadexRequest.serverIncidents;
            serverMapTiles = DorvadexRequest.serverMapTiles;

            // Per-region server values come from TrafficClient, while the active pair above comes
            // from the request statics.
            ServerMapEU = TrafficClient.Instance.ServerMapEU;
            ServerIncidentEU = TrafficClient.Instance.ServerIncidentEU;

            ServerMapNA = TrafficClient.Instance.ServerMapNA;
            ServerIncidentNA = TrafficClient.Instance.ServerIncidentNA;

            // TrafficClient
            lastKnownLocation = TrafficClient.Instance.mapLocation;
            lastGpsLocation = TrafficClient.Instance.GPSLocation;
            isSearchMode = TrafficClient.Instance.isSearchMode;

            hasPositionChanged = TrafficClient.Instance.needsMapUpdate;
            lastSearch = TrafficClient.Instance.lastSearchValue;
            lastSearchName = TrafficClient.Instance.lastSearchName;
            lastSearchRect = TrafficClient.Instance.lastSearchRect;

            hideIncidents = TrafficClient.Instance.hideIncidents;
            startTime = TrafficClient.Instance.startTime;

            // ugi
            ugiList = UgiStoreManager2.Instance.getAllUgi();
        }
    }
}
