namespace traffic4all {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class StringResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
		internal StringResource() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("traffic4all.StringResource", typeof(StringResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string Authoritative {
            get {
                return ResourceManager.GetString(nameof(Authoritative), resourceCulture);
            }
        }

        public static string Confirmed {
            get {
                return ResourceManager.GetString(nameof(Confirmed), resourceCulture);
            }
        }

        public static string FRESH_1108 {
            get {
                return ResourceManager.GetString(nameof(FRESH_1108), resourceCulture);
            }
        }
        
        public static string FRESH_1109 {
            get {
                return ResourceManager.GetString(nameof(FRESH_1109), resourceCulture);
            }
        }
        
        public static string LEGEND_PNG_PATH {
            get {
                return ResourceManager.GetString(nameof(LEGEND_PNG_PATH), resourceCulture);
            }
        }

        public static string Neutral {
            get {
                return ResourceManager.GetString(nameof(Neutral), resourceCulture);
            }
        }

        public static string Questionable {
            get {
                return ResourceManager.GetString(nameof(Questionable), resourceCulture);
            }
        }

        public static string Trusted {
            get {
                return ResourceManager.GetString(nameof(Trusted), resourceCulture);
            }
        }
        
        public static string TXT_ABOUT {
            get {
                return ResourceManager.GetString(nameof(TXT_ABOUT), resourceCulture);
            }
        }
        
        public static string TXT_ADVERTISEMENT_HL_SMALL {
            get {
                return ResourceManager.GetString(nameof(TXT_ADVERTISEMENT_HL_SMALL), resourceCulture);
            }
        }

        public static string TXT_ADVERTISEMENT_HL_UPGRADE {
            get {
                return ResourceManager.GetString(nameof(TXT_ADVERTISEMENT_HL_UPGRADE), resourceCulture);
            }
        }
        
        public static string TXT_ADVERTISEMENT_TEXT_UPGRADE {
            get {
                return ResourceManager.GetString(nameof(TXT_ADVERTISEMENT_TEXT_UPGRADE), resourceCulture);
            }
        }
        
        public static string TXT_ALERT_NO_NETWORK_01 {
            get {
                return ResourceManager.GetString(nameof(TXT_ALERT_NO_NETWORK_01), resourceCulture);
            }
        }
        
        public static string TXT_ALL_CLEAR {
            get {
                return ResourceManager.GetString(nameof(TXT_ALL_CLEAR), resourceCulture);
            }
        }
        
        public static string TXT_APPBAR_DORVARIA_IN_MARKETPLACE {
            get {
                return ResourceManager.GetString(nameof(TXT_APPBAR_DORVARIA_IN_MARKETPLACE), resourceCulture);
            }
        }
        
        public static string TXT_APPLICATION_NEEDS_GPS {
            get {
                return ResourceManager.GetString(nameof(TXT_APPLICATION_NEEDS_GPS), resourceCulture);
            }
        }
        
        public static string TXT_APPLICATION_NEEDS_GPS2 {
            get {
                return ResourceManager.GetString(nameof(TXT_APPLICATION_NEEDS_GPS2), resourceCulture);
            }
        }
        
        public static string TXT_APPLICATION_STAYS_OPEN {
            get {
                return ResourceManager.GetString(nameof(TXT_APPLICATION_STAYS_OPEN), resourceCulture);
            }
        }

        public static string TXT_AT_ON {
            get {
                return ResourceManager.GetString(nameof(TXT_AT_ON), resourceCulture);
            }
        }
        
        public static string TXT_AUTOMATIC_MODE {
            get {
                return ResourceManager.GetString(nameof(TXT_AUTOMATIC_MODE), resourceCulture);
            }
        }
        
        public static string TXT_BACK {
            get {
                return ResourceManager.GetString(nameof(TXT_BACK), resourceCulture);
            }
        }
        
        public static string TXT_BLUETOOTH_BTN_INCOMINGSMS_CANCEL {
            get {
                return ResourceManager.GetString(nameof(TXT_BLUETOOTH_BTN_INCOMINGSMS_CANCEL), resourceCulture);
            }
        }
        
        public static string TXT_BREADCRUMB_ERROR_NO_CURRENT_POS_02 {
            get {
                return ResourceManager.GetString(nameof(TXT_BREADCRUMB_ERROR_NO_CURRENT_POS_02), resourceCulture);
            }
        }
        
        public static string TXT_BTN_POPUP_TALVOZO_INFO_PRIVACY {
            get {
                return ResourceManager.GetString(nameof(TXT_BTN_POPUP_TALVOZO_INFO_PRIVACY), resourceCulture);
            }
        }
        
        public static string TXT_BTN_QUIT {
            get {
                return ResourceManager.GetString(nameof(TXT_BTN_QUIT), resourceCulture);
            }
        }
        
        public static string TXT_CENTER {
            get {
                return ResourceManager.GetString(nameof(TXT_CENTER), resourceCulture);
            }
        }
        
        public static string TXT_CLEAR {
            get {
                return ResourceManager.GetString(nameof(TXT_CLEAR), resourceCulture);
            }
        }
        
        public static string TXT_COMMUNITY {
            get {
                return ResourceManager.GetString(nameof(TXT_COMMUNITY), resourceCulture);
            }
        }
        
        public static string TXT_COMMUNITY_GRADING {
            get {
                return ResourceManager.GetString(nameof(TXT_COMMUNITY_GRADING), resourceCulture);
            }
        }
        
        public static string TXT_COMMUNITY_INCIDENTS_LIST {
            get {
                return ResourceManager.GetString(nameof(TXT_COMMUNITY_INCIDENTS_LIST), resourceCulture);
            }
        }
        
        public static string TXT_COMMUNITY_REPORTED {
            get {
                return ResourceManager.GetString(nameof(TXT_COMMUNITY_REPORTED), resourceCulture);
            }
        }
        
        public static string TXT_CONFIRM {
            get {
                return ResourceManager.GetString(nameof(TXT_CONFIRM), resourceCulture);
            }
        }

        public static string TXT_CONTACT_COUNTRY_UNKNOWN {
            get {
                return ResourceManager.GetString(nameof(TXT_CONTACT_COUNTRY_UNKNOWN), resourceCulture);
            }
        }
                
        public static string TXT_COORDINATES_CANT_BE_DEFINED {
            get {
                return ResourceManager.GetString(nameof(TXT_COORDINATES_CANT_BE_DEFINED), resourceCulture);
            }
        }

        public static string TXT_COPYRIGHT_DORVADEX {
            get {
                return ResourceManager.GetString(nameof(TXT_COPYRIGHT_DORVADEX), resourceCulture);
            }
        }

        public static string TXT_CURRENT_GPSPOS {
            get {
                return ResourceManager.GetString(nameof(TXT_CURRENT_GPSPOS), resourceCulture);
            }
        }
        
        public static string TXT_CURRENT_LOCATION {
            get {
                return ResourceManager.GetString(nameof(TXT_CURRENT_LOCATION), resourceCulture);
            }
        }
        
        public static string TXT_CURRENT_LOCATION1 {
            get {
                return ResourceManager.GetString(nameof(TXT_CURRENT_LOCATION1), resourceCulture);
            }
        }
        
        public static string TXT_DAYS_AGO {
            get {
                return ResourceManager.GetString(nameof(TXT_DAYS_AGO), resourceCulture);
            }
        }
        
        public static string TXT_DELAY_5 {
            get {
                return ResourceManager.GetString(nameof(TXT_DELAY_5), resourceCulture);
            }
        }
        
        public static string TXT_DELAY_TIME {
            get {
                return ResourceManager.GetString(nameof(TXT_DELAY_TIME), resourceCulture);
            }
        }
        
        public static string TXT_DELETE {
            get {
                return ResourceManager.GetString(nameof(TXT_DELETE), resourceCulture);
            }
        }
        
        public static string TXT_DELETE_INCIDENT {
            get {
                return ResourceManager.GetString(nameof(TXT_DELETE_INCIDENT), resourceCulture);
            }
        }
        
        public static string TXT_DELETE_INCIDENT2 {
            get {
                return ResourceManager.GetString(nameof(TXT_DELETE_INCIDENT2), resourceCulture);
            }
        }
        
        public static string TXT_DEVICE_WILL_NOT_SLEEP {
            get {
                return ResourceManager.GetString(nameof(TXT_DEVICE_WILL_NOT_SLEEP), resourceCulture);
            }
        }
        
        public static string TXT_DISPLAY_COMMUNITY_INCIDENTS {
            get {
                return ResourceManager.GetString(nameof(TXT_DISPLAY_COMMUNITY_INCIDENTS), resourceCulture);
            }
        }
        
        public static string TXT_UNABLE_TO_GET_COMMUNITY_INFORMATION {
            get {
                return ResourceManager.GetString(nameof(TXT_UNABLE_TO_GET_COMMUNITY_INFORMATION), resourceCulture);
            }
        }

        public static string TXT_DISPLAY_INCIDENTS {
            get {
                return ResourceManager.GetString(nameof(TXT_DISPLAY_INCIDENTS), resourceCulture);
            }
        }
        
        public static string TXT_DRAG_INCIDENT {
            get {
                return ResourceManager.GetString(nameof(TXT_DRAG_INCIDENT), resourceCulture);
            }
        }
        
        public static string TXT_EDIT {
            get {
                return ResourceManager.GetString(nameof(TXT_EDIT), resourceCulture);
            }
        }
        
        public static string TXT_EDIT_INCIDENT {
            get {
                return ResourceManager.GetString(nameof(TXT_EDIT_INCIDENT), resourceCulture);
            }
        }
        
        public static string TXT_EDIT_INCIDENT2 {
            get {
                return ResourceManager.GetString(nameof(TXT_EDIT_INCIDENT2), resourceCulture);
            }
        }
        
        public static string TXT_ENTER_REPORTER_ID {
            get {
                return ResourceManager.GetString(nameof(TXT_ENTER_REPORTER_ID), resourceCulture);
            }
        }
        
        public static string TXT_ERROR {
            get {
                return ResourceManager.GetString(nameof(TXT_ERROR), resourceCulture);
            }
        }
        
        public static string TXT_EXPECTED_DELAY {
            get {
                return ResourceManager.GetString(nameof(TXT_EXPECTED_DELAY), resourceCulture);
            }
        }
        
        public static string TXT_EXTRAS {
            get {
                return ResourceManager.GetString(nameof(TXT_EXTRAS), resourceCulture);
            }
        }
        
        public static string TXT_FORECAST {
            get {
                return ResourceManager.GetString(nameof(TXT_FORECAST), resourceCulture);
            }
        }
        
        public static string TXT_HOURS_AGO {
            get {
                return ResourceManager.GetString(nameof(TXT_HOURS_AGO), resourceCulture);
            }
        }
        
        public static string TXT_INAPP_NO_AVAILABLE_PRODUCTS {
            get {
                return ResourceManager.GetString(nameof(TXT_INAPP_NO_AVAILABLE_PRODUCTS), resourceCulture);
            }
        }
        
        public static string TXT_INCIDENT {
            get {
                return ResourceManager.GetString(nameof(TXT_INCIDENT), resourceCulture);
            }
        }
        
        public static string TXT_INCIDENT_ALREADY_REVIEWED {
            get {
                return ResourceManager.GetString(nameof(TXT_INCIDENT_ALREADY_REVIEWED), resourceCulture);
            }
        }
        
        public static string TXT_INCIDENT_CHANGED {
            get {
                return ResourceManager.GetString(nameof(TXT_INCIDENT_CHANGED), resourceCulture);
            }
        }
        
        public static string TXT_INCIDENT_CLEARED {
            get {
                return ResourceManager.GetString(nameof(TXT_INCIDENT_CLEARED), resourceCulture);
            }
        }
        
        public static string TXT_INCIDENT_CONFIRM {
            get {
                return ResourceManager.GetString(nameof(TXT_INCIDENT_CONFIRM), resourceCulture);
            }
        }
        
        public static string TXT_INCIDENT_DELETED {
            get {
                return ResourceManager.GetString(nameof(TXT_INCIDENT_DELETED), resourceCulture);
            }
        }
        
        public static string TXT_INCIDENT_GRADED {
            get {
                return ResourceManager.GetString(nameof(TXT_INCIDENT_GRADED), resourceCulture);
            }
        }
        
        public static string TXT_INCIDENT_MOVED {
            get {
                return ResourceManager.GetString(nameof(TXT_INCIDENT_MOVED), resourceCulture);
            }
        }
        
        public static string TXT_INCIDENT_REPORTED {
            get {
                return ResourceManager.GetString(nameof(TXT_INCIDENT_REPORTED), resourceCulture);
            }
        }
        
        public static string TXT_INCIDENT_SHARED1 {
            get {
                return ResourceManager.GetString(nameof(TXT_INCIDENT_SHARED1), resourceCulture);
            }
        }
        
        public static string TXT_INCIDENT_UPDATED {
            get {
                return ResourceManager.GetString(nameof(TXT_INCIDENT_UPDATED), resourceCulture);
            }
        }
        
        public static string TXT_INCIDENTS {
            get {
                return ResourceManager.GetString(nameof(TXT_INCIDENTS), resourceCulture);
            }
        }
        
        public static string TXT_INCIDENTS_AROUND_LOCATION {
            get {
                return ResourceManager.GetString(nameof(TXT_INCIDENTS_AROUND_LOCATION), resourceCulture);
            }
        }
        
        public static string TXT_INCIDENTS_AROUND_YOU {
            get {
                return ResourceManager.GetString(nameof(TXT_INCIDENTS_AROUND_YOU), resourceCulture);
            }
        }
        
        public static string TXT_INCIDENTS_CANT_MOVE {
            get {
                return ResourceManager.GetString(nameof(TXT_INCIDENTS_CANT_MOVE), resourceCulture);
            }
        }
        
        public static string TXT_INCIDENTS_CANT_MOVE2 {
            get {
                return ResourceManager.GetString(nameof(TXT_INCIDENTS_CANT_MOVE2), resourceCulture);
            }
        }
        
        public static string TXT_INCIDENTS_CANT_MOVE3 {
            get {
                return ResourceManager.GetString(nameof(TXT_INCIDENTS_CANT_MOVE3), resourceCulture);
            }
        }
        
        public static string TXT_INCIDENTS_CANT_REPORT {
            get {
                return ResourceManager.GetString(nameof(TXT_INCIDENTS_CANT_REPORT), resourceCulture);
            }
        }
        
        public static string TXT_INCIDENTS_CANT_REPORT2 {
            get {
                return ResourceManager.GetString(nameof(TXT_INCIDENTS_CANT_REPORT2), resourceCulture);
            }
        }
        
        public static string TXT_INCIDENTS_REPORTED {
            get {
                return ResourceManager.GetString(nameof(TXT_INCIDENTS_REPORTED), resourceCulture);
            }
        }
        
        public static string TXT_INCIDENTS_REPORTED2 {
            get {
                return ResourceManager.GetString(nameof(TXT_INCIDENTS_REPORTED2), resourceCulture);
            }
        }
        
        public static string TXT_INITIAL_LANGUAGE_SELECTION_DUTCH {
            get {
                return ResourceManager.GetString(nameof(TXT_INITIAL_LANGUAGE_SELECTION_DUTCH), resourceCulture);
            }
        }
        
        public static string TXT_INITIAL_LANGUAGE_SELECTION_ENGLISH {
            get {
                return ResourceManager.GetString(nameof(TXT_INITIAL_LANGUAGE_SELECTION_ENGLISH), resourceCulture);
            }
        }
        
        public static string TXT_INITIAL_LANGUAGE_SELECTION_FRENCH {
            get {
                return ResourceManager.GetString(nameof(TXT_INITIAL_LANGUAGE_SELECTION_FRENCH), resourceCulture);
            }
        }
        
        public static string TXT_INITIAL_LANGUAGE_SELECTION_GERMAN {
            get {
                return ResourceManager.GetString(nameof(TXT_INITIAL_LANGUAGE_SELECTION_GERMAN), resourceCulture);
            }
        }
        
        public static string TXT_INITIAL_LANGUAGE_SELECTION_USENGLISH {
            get {
                return ResourceManager.GetString(nameof(TXT_INITIAL_LANGUAGE_SELECTION_USENGLISH), resourceCulture);
            }
        }
        
        public static string TXT_KILOMETER {
            get {
                return ResourceManager.GetString(nameof(TXT_KILOMETER), resourceCulture);
            }
        }
        
        public static string TXT_KM_AWAY {
            get {
                return ResourceManager.GetString(nameof(TXT_KM_AWAY), resourceCulture);
            }
        }
        
        public static string TXT_LANGUAGE_SELECTION {
            get {
                return ResourceManager.GetString(nameof(TXT_LANGUAGE_SELECTION), resourceCulture);
            }
        }
        
        public static string TXT_LAST_EDIT {
            get {
                return ResourceManager.GetString(nameof(TXT_LAST_EDIT), resourceCulture);
            }
        }
        
        public static string TXT_LEAVE_AT {
            get {
                return ResourceManager.GetString(nameof(TXT_LEAVE_AT), resourceCulture);
            }
        }
        
        public static string TXT_LESS_THAN_10_MIN {
            get {
                return ResourceManager.GetString(nameof(TXT_LESS_THAN_10_MIN), resourceCulture);
            }
        }
        
        public static string TXT_LESS_THAN_5_MIN {
            get {
                return ResourceManager.GetString(nameof(TXT_LESS_THAN_5_MIN), resourceCulture);
            }
        }
        
        public static string TXT_LIVE_POLICE {
            get {
                return ResourceManager.GetString(nameof(TXT_LIVE_POLICE), resourceCulture);
            }
        }
        
        public static string TXT_LOCATION_CURRENT {
            get {
                return ResourceManager.GetString(nameof(TXT_LOCATION_CURRENT), resourceCulture);
            }
        }
        
        public static string TXT_MAP_OPTION_GENERAL {
            get {
                return ResourceManager.GetString(nameof(TXT_MAP_OPTION_GENERAL), resourceCulture);
            }
        }
        
        public static string TXT_MAP_SETTINGS {
            get {
                return ResourceManager.GetString(nameof(TXT_MAP_SETTINGS), resourceCulture);
            }
        }
        
        public static string TXT_METERS_AWAY {
            get {
                return ResourceManager.GetString(nameof(TXT_METERS_AWAY), resourceCulture);
            }
        }
        
        public static string TXT_MILE {
            get {
                return ResourceManager.GetString(nameof(TXT_MILE), resourceCulture);
            }
        }
        
        public static string TXT_MILES_AWAY {
            get {
                return ResourceManager.GetString(nameof(TXT_MILES_AWAY), resourceCulture);
            }
        }
        
        public static string TXT_MINS_AGO {
            get {
                return ResourceManager.GetString(nameof(TXT_MINS_AGO), resourceCulture);
            }
        }

        public static string TXT_MOVE_INCIDENTS {
            get {
                return ResourceManager.GetString(nameof(TXT_MOVE_INCIDENTS), resourceCulture);
            }
        }
        
        public static string TXT_NO_INCIDENTS_FOUND {
            get {
                return ResourceManager.GetString(nameof(TXT_NO_INCIDENTS_FOUND), resourceCulture);
            }
        }
        
        public static string TXT_NO_INCIDENTS_FOUND_AROUND_YOU {
            get {
                return ResourceManager.GetString(nameof(TXT_NO_INCIDENTS_FOUND_AROUND_YOU), resourceCulture);
            }
        }
        
        public static string TXT_NOW {
            get {
                return ResourceManager.GetString(nameof(TXT_NOW), resourceCulture);
            }
        }
        
        public static string TXT_NR_OF_INCIDENTS {
            get {
                return ResourceManager.GetString(nameof(TXT_NR_OF_INCIDENTS), resourceCulture);
            }
        }
        
        public static string TXT_OFF {
            get {
                return ResourceManager.GetString(nameof(TXT_OFF), resourceCulture);
            }
        }
        
        public static string TXT_ON {
            get {
                return ResourceManager.GetString(nameof(TXT_ON), resourceCulture);
            }
        }
        
        public static string TXT_OPT_PRODUCT_INFORMATION {
            get {
                return ResourceManager.GetString(nameof(TXT_OPT_PRODUCT_INFORMATION), resourceCulture);
            }
        }
        
        public static string TXT_PIN_TO_START {
            get {
                return ResourceManager.GetString(nameof(TXT_PIN_TO_START), resourceCulture);
            }
        }
        
        public static string TXT_POWERED_BY {
            get {
                return ResourceManager.GetString(nameof(TXT_POWERED_BY), resourceCulture);
            }
        }
        
        public static string TXT_Presets_LBL_EditPresets_EnterName {
            get {
                return ResourceManager.GetString(nameof(TXT_Presets_LBL_EditPresets_EnterName), resourceCulture);
            }
        }
        
        public static string TXT_PRIVACY_T4A {
            get {
                return ResourceManager.GetString(nameof(TXT_PRIVACY_T4A), resourceCulture);
            }
        }
        
        public static string TXT_PRODUCT_WEBSITE {
            get {
                return ResourceManager.GetString(nameof(TXT_PRODUCT_WEBSITE), resourceCulture);
            }
        }
        
        public static string TXT_PURCHASE_FULL_VERSOIN {
            get {
                return ResourceManager.GetString(nameof(TXT_PURCHASE_FULL_VERSOIN), resourceCulture);
            }
        }
        
        public static string TXT_REFRESH {
            get {
                return ResourceManager.GetString(nameof(TXT_REFRESH), resourceCulture);
            }
        }
        
        public static string TXT_REPORT {
            get {
                return ResourceManager.GetString(nameof(TXT_REPORT), resourceCulture);
            }
        }
        
        public static string TXT_REPORT_AMONYMOUS {
            get {
                return ResourceManager.GetString(nameof(TXT_REPORT_AMONYMOUS), resourceCulture);
            }
        }
        
        public static string TXT_REPORT_AMONYMOUS2 {
            get {
                return ResourceManager.GetString(nameof(TXT_REPORT_AMONYMOUS2), resourceCulture);
            }
        }
        
        public static string TXT_REPORT_INCIDENT {
            get {
                return ResourceManager.GetString(nameof(TXT_REPORT_INCIDENT), resourceCulture);
            }
        }
        
        public static string TXT_REPORT_INCIDENT_LOCATION {
            get {
                return ResourceManager.GetString(nameof(TXT_REPORT_INCIDENT_LOCATION), resourceCulture);
            }
        }
        
        public static string TXT_REPORT_UNKNOWN {
            get {
                return ResourceManager.GetString(nameof(TXT_REPORT_UNKNOWN), resourceCulture);
            }
        }
        
        public static string TXT_REPORTED_1_H {
            get {
                return ResourceManager.GetString(nameof(TXT_REPORTED_1_H), resourceCulture);
            }
        }
        
        public static string TXT_REPORTED_BY {
            get {
                return ResourceManager.GetString(nameof(TXT_REPORTED_BY), resourceCulture);
            }
        }
        
        public static string TXT_REPORTED_MIN_AGO {
            get {
                return ResourceManager.GetString(nameof(TXT_REPORTED_MIN_AGO), resourceCulture);
            }
        }
        
        public static string TXT_REPORTER_ID {
            get {
                return ResourceManager.GetString(nameof(TXT_REPORTER_ID), resourceCulture);
            }
        }
        
        public static string TXT_REPORTER_ID2 {
            get {
                return ResourceManager.GetString(nameof(TXT_REPORTER_ID2), resourceCulture);
            }
        }
        
        public static string TXT_REPORTER_ID3 {
            get {
                return ResourceManager.GetString(nameof(TXT_REPORTER_ID3), resourceCulture);
            }
        }
        
        public static string TXT_REPORTER_ID4 {
            get {
                return ResourceManager.GetString(nameof(TXT_REPORTER_ID4), resourceCulture);
            }
        }
        
        public static string TXT_REPORTER_INFORMATION {
            get {
                return ResourceManager.GetString(nameof(TXT_REPORTER_INFORMATION), resourceCulture);
            }
        }
        
        public static string TXT_ROUTEPLANNING_BTN_EDITROUTE_DONE {
            get {
                return ResourceManager.GetString(nameof(TXT_ROUTEPLANNING_BTN_EDITROUTE_DONE), resourceCulture);
            }
        }
        
        public static string TXT_SAVE {
            get {
                return ResourceManager.GetString(nameof(TXT_SAVE), resourceCulture);
            }
        }
        
        public static string TXT_SAVE_INCIDENT_LOCATION {
            get {
                return ResourceManager.GetString(nameof(TXT_SAVE_INCIDENT_LOCATION), resourceCulture);
            }
        }
        
        public static string TXT_SAVE_INCIDENT_TYPE {
            get {
                return ResourceManager.GetString(nameof(TXT_SAVE_INCIDENT_TYPE), resourceCulture);
            }
        }
        
        public static string TXT_SELECT_ADDRESS {
            get {
                return ResourceManager.GetString(nameof(TXT_SELECT_ADDRESS), resourceCulture);
            }
        }
        
        public static string TXT_SELECT_INCIDENT_LOCATION {
            get {
                return ResourceManager.GetString(nameof(TXT_SELECT_INCIDENT_LOCATION), resourceCulture);
            }
        }
        
        public static string TXT_SELECT_LOCATION {
            get {
                return ResourceManager.GetString(nameof(TXT_SELECT_LOCATION), resourceCulture);
            }
        }
        
        public static string TXT_SELECT_ON_MAP {
            get {
                return ResourceManager.GetString(nameof(TXT_SELECT_ON_MAP), resourceCulture);
            }
        }
        
        public static string TXT_SELECT_REPORTER_ID {
            get {
                return ResourceManager.GetString(nameof(TXT_SELECT_REPORTER_ID), resourceCulture);
            }
        }
        
        public static string TXT_SERVER_ERROR1 {
            get {
                return ResourceManager.GetString(nameof(TXT_SERVER_ERROR1), resourceCulture);
            }
        }
        
        public static string TXT_SERVER_ERROR2 {
            get {
                return ResourceManager.GetString(nameof(TXT_SERVER_ERROR2), resourceCulture);
            }
        }
        
        public static string TXT_SETTINGS {
            get {
                return ResourceManager.GetString(nameof(TXT_SETTINGS), resourceCulture);
            }
        }
        
        public static string TXT_SHOW_COMMUNITY {
            get {
                return ResourceManager.GetString(nameof(TXT_SHOW_COMMUNITY), resourceCulture);
            }
        }
        
        public static string TXT_SHOW_INCIDENTS {
            get {
                return ResourceManager.GetString(nameof(TXT_SHOW_INCIDENTS), resourceCulture);
            }
        }
        
        public static string TXT_SYSTEM_BTN_GENERAL_CLOSE {
            get {
                return ResourceManager.GetString(nameof(TXT_SYSTEM_BTN_GENERAL_CLOSE), resourceCulture);
            }
        }
        
        public static string TXT_THANK_YOU_FOR_ALERTING {
            get {
                return ResourceManager.GetString(nameof(TXT_THANK_YOU_FOR_ALERTING), resourceCulture);
            }
        }
        
        public static string TXT_THE_ADDRESS_DONT_EXIST {
            get {
                return ResourceManager.GetString(nameof(TXT_THE_ADDRESS_DONT_EXIST), resourceCulture);
            }
        }
        
        public static string TXT_TMC_SORTING_ORDER_DISTANCE {
            get {
                return ResourceManager.GetString(nameof(TXT_TMC_SORTING_ORDER_DISTANCE), resourceCulture);
            }
        }
        
        public static string TXT_TOP_REPORTERS {
            get {
                return ResourceManager.GetString(nameof(TXT_TOP_REPORTERS), resourceCulture);
            }
        }
        
        public static string TXT_TOP_REPORTERS2 {
            get {
                return ResourceManager.GetString(nameof(TXT_TOP_REPORTERS2), resourceCulture);
            }
        }
        
        public static string TXT_TRAFFIC_ABOUT {
            get {
                return ResourceManager.GetString(nameof(TXT_TRAFFIC_ABOUT), resourceCulture);
            }
        }
        
        public static string TXT_TRAFFIC_ACCIDENT {
            get {
                return ResourceManager.GetString(nameof(TXT_TRAFFIC_ACCIDENT), resourceCulture);
            }
        }
        
        public static string TXT_TRAFFIC_AUTHORITATIVE {
            get {
                return ResourceManager.GetString(nameof(TXT_TRAFFIC_AUTHORITATIVE), resourceCulture);
            }
        }
        
        public static string TXT_TRAFFIC_BY_DORVARIA {
            get {
                return ResourceManager.GetString(nameof(TXT_TRAFFIC_BY_DORVARIA), resourceCulture);
            }
        }
        
        public static string TXT_TRAFFIC_COLOR_WRONG {
            get {
                return ResourceManager.GetString(nameof(TXT_TRAFFIC_COLOR_WRONG), resourceCulture);
            }
        }
        
        public static string TXT_TRAFFIC_COLOR_WRONG_CONFIRM {
            get {
                return ResourceManager.GetString(nameof(TXT_TRAFFIC_COLOR_WRONG_CONFIRM), resourceCulture);
            }
        }
        
        public static string TXT_TRAFFIC_CONFIRMED {
            get {
                return ResourceManager.GetString(nameof(TXT_TRAFFIC_CONFIRMED), resourceCulture);
            }
        }
        
        public static string TXT_TRAFFIC_CONSTRUCTION {
            get {
                return ResourceManager.GetString(nameof(TXT_TRAFFIC_CONSTRUCTION), resourceCulture);
            }
        }
        
        public static string TXT_TRAFFIC_ERROR2 {
            get {
                return ResourceManager.GetString(nameof(TXT_TRAFFIC_ERROR2), resourceCulture);
            }
        }
        
        public static string TXT_TRAFFIC_EVENT_GATHERING {
            get {
                return ResourceManager.GetString(nameof(TXT_TRAFFIC_EVENT_GATHERING), resourceCulture);
            }
        }
        
        public static string TXT_TRAFFIC_FALSE {
            get {
                return ResourceManager.GetString(nameof(TXT_TRAFFIC_FALSE), resourceCulture);
            }
        }
        
        public static string TXT_TRAFFIC_FIXED_CAMERA_TRAP {
            get {
                return ResourceManager.GetString(nameof(TXT_TRAFFIC_FIXED_CAMERA_TRAP), resourceCulture);
            }
        }
        
        public static string TXT_TRAFFIC_FORECAST {
            get {
                return ResourceManager.GetString(nameof(TXT_TRAFFIC_FORECAST), resourceCulture);
            }
        }
        
        public static string TXT_TRAFFIC_LOCATION {
            get {
                return ResourceManager.GetString(nameof(TXT_TRAFFIC_LOCATION), resourceCulture);
            }
        }
        
        public static string TXT_TRAFFIC_NEUTRAL {
            get {
                return ResourceManager.GetString(nameof(TXT_TRAFFIC_NEUTRAL), resourceCulture);
            }
        }
        
        public static string TXT_TRAFFIC_QUESTIONABLE {
            get {
                return ResourceManager.GetString(nameof(TXT_TRAFFIC_QUESTIONABLE), resourceCulture);
            }
        }
        
        public static string TXT_TRAFFIC_SEARCH {
            get {
                return ResourceManager.GetString(nameof(TXT_TRAFFIC_SEARCH), resourceCulture);
            }
        }
        
        public static string TXT_TRAFFIC_SEARCH_LOCATION {
            get {
                return ResourceManager.GetString(nameof(TXT_TRAFFIC_SEARCH_LOCATION), resourceCulture);
            }
        }
        
        public static string TXT_TRAFFIC_SPEED {
            get {
                return ResourceManager.GetString(nameof(TXT_TRAFFIC_SPEED), resourceCulture);
            }
        }
        
        public static string TXT_TRAFFIC_TERMS_CONDITIONS {
            get {
                return ResourceManager.GetString(nameof(TXT_TRAFFIC_TERMS_CONDITIONS), resourceCulture);
            }
        }
        
        public static string TXT_TRAFFIC_TRUE {
            get {
                return ResourceManager.GetString(nameof(TXT_TRAFFIC_TRUE), resourceCulture);
            }
        }
        
        public static string TXT_TRAFFIC_TRUSTED {
            get {
                return ResourceManager.GetString(nameof(TXT_TRAFFIC_TRUSTED), resourceCulture);
            }
        }
        
        public static string TXT_TRAFFIC_UNTRUSTTWORTHY {
            get {
                return ResourceManager.GetString(nameof(TXT_TRAFFIC_UNTRUSTTWORTHY), resourceCulture);
            }
        }
        
        public static string TXT_TRY_AGAIN {
            get {
                return ResourceManager.GetString(nameof(TXT_TRY_AGAIN), resourceCulture);
            }
        }
        
        public static string TXT_UNITS {
            get {
                return ResourceManager.GetString(nameof(TXT_UNITS), resourceCulture);
            }
        }
        
        public static string TXT_UNKNOWN_ADDRESS {
            get {
                return ResourceManager.GetString(nameof(TXT_UNKNOWN_ADDRESS), resourceCulture);
            }
        }

        public static string TXT_USE_MY_LOCATON_CONFIRM {
            get {
                return ResourceManager.GetString(nameof(TXT_USE_MY_LOCATON_CONFIRM), resourceCulture);
            }
        }
        
        public static string TXT_USER_RANKING {
            get {
                return ResourceManager.GetString(nameof(TXT_USER_RANKING), resourceCulture);
            }
        }
        
        public static string TXT_USER_SELECTED {
            get {
                return ResourceManager.GetString(nameof(TXT_USER_SELECTED), resourceCulture);
            }
        }
		
        public static string TXT_WIDGET_ERROR_CODE_6 {
            get {
                return ResourceManager.GetString(nameof(TXT_WIDGET_ERROR_CODE_6), resourceCulture);
            }
        }

        public static string TXT_WIDGET_SEARCH {
            get {
                return ResourceManager.GetString(nameof(TXT_WIDGET_SEARCH), resourceCulture);
            }
        }
        
        public static string TXT_YARDS_AWAY {
            get {
                return ResourceManager.GetString(nameof(TXT_YARDS_AWAY), resourceCulture);
            }
        }
        
        public static string TXT_YOU_CANT_GRADE {
            get {
                return ResourceManager.GetString(nameof(TXT_YOU_CANT_GRADE), resourceCulture);
            }
        }
        
        public static string TXT_YOU_CANT_GRADE2 {
            get {
                return ResourceManager.GetString(nameof(TXT_YOU_CANT_GRADE2), resourceCulture);
            }
        }
        
        public static string TXT_YOU_CLEARED {
            get {
                return ResourceManager.GetString(nameof(TXT_YOU_CLEARED), resourceCulture);
            }
        }
        
        public static string TXT_YOU_CONFIRMED_INCIDENT2 {
            get {
                return ResourceManager.GetString(nameof(TXT_YOU_CONFIRMED_INCIDENT2), resourceCulture);
            }
        }
        
        public static string TXT_ZOOM_IN_FOR_MORE_DETAILS {
            get {
                return ResourceManager.GetString(nameof(TXT_ZOOM_IN_FOR_MORE_DETAILS), resourceCulture);
            }
        }

        public static string Untrustworthy {
            get {
                return ResourceManager.GetString(nameof(Untrustworthy), resourceCulture);
            }
        }
    }
}
