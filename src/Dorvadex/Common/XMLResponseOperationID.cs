using System.Device.Location;
using System.Linq;

namespace traffic4all.Dorvadex.Common
{
    /// <summary>
    ///This enum is used in order to check
    ///what is the response Operation ID from Dorvadex Server
    ///in order to perform the relevant action.
    /// </summary>
    public enum XMLResponseOperationID
    {
        ERROR_OBJECT_ID,
        TOKEN_EXPIRED_ERROR,
        INCIDENT_ERROR_OBJECT_ID,
        DEVICE_REGISTER_OPERATION,
        DEVICE_AUTH_OPERATION,
        INCIDENTS_OBJECT_ID,
        INCIDENT_CANCEL_OBJECT_ID,
        INCIDENT_REVIEW_OBJECT_ID,
        INCIDENT_REPORT_OBJECT_ID,
        MOBILE_USER_SUMMARY_ID,
        MOBILE_USER_UPDATE_ID,
        MOBILE_CONTRIBUTORS_TOP_ID,
        MOBILE_SEND_PHS_ID,
        NULL_OBJECT_ID 
    }
}
