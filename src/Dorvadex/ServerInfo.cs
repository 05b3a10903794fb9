/*
 * Holds static server paths and default map centers for the EU and NA regions, plus the gateway
 * address and vendor values used for requests.
 */
using System.Device.Location;

namespace traffic4all.Dorvadex
{
    public class ServerInfo
    {
        // tile server of EU changed to access regional incidents
        public static string SERVER_PATH_MAPTILES_EU = "ServerPath/type-TTS/region-EU";
        public static string SERVER_PATH_INCIDENTS_EU = "ServerPath/type-Mobile/region-EU";
        public static GeoCoordinate DEFAULT_LOCATION_EU = new GeoCoordinate(49.798525, 9.942884);  //Riemenschneiderpl     


        public static string SERVER_PATH_MAPTILES_NA = "ServerPath/type-TTS/region-NA";
        public static string SERVER_PATH_INCIDENTS_NA = "ServerPath/type-Mobile/region-NA";
        public static GeoCoordinate DEFAULT_LOCATION_NA = new GeoCoordinate(40.756522, -73.986354);  //Manhattan

        /// <summary>
        /// The active fields start as the EU ones. Since they are plain static fields, other code
        /// can switch them, and DEFAULT_LOCATION shares the same GeoCoordinate object as
        /// DEFAULT_LOCATION_EU.
        /// </summary>
        public static string SERVER_PATH_MAPTILES = SERVER_PATH_MAPTILES_EU;
        public static string SERVER_PATH_INCIDENTS = SERVER_PATH_INCIDENTS_EU;
        public static GeoCoordinate DEFAULT_LOCATION = DEFAULT_LOCATION_EU;

        public static string DorvadexBaseURL = "http://eu-api.mobile.dorvadex.com/MobileGateway/Mobile.ashx";
        public static string DorvadexVendorId = "VENDOR_ID_PLACEHOLDER";
        public static string DorvadexVendorToken = "VENDOR_TOKEN_PLACEHOLDER";
    }
}
