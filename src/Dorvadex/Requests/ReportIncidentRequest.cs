/*
 * Reports an incident at a position to the incident server through a query string, and keeps the
 * first incident returned in the reply in incidentAttributes. SetParams fills the fields that
 * RequestUrl reads. HandleResponse parses the reply and then lets the base class record the HTTP
 * code and error text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;

using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Controls.Maps.Platform;

using traffic4all.Dorvadex.Common;

using traffic4all.DebugCode;


namespace traffic4all.Dorvadex.Requests
{
    public class ReportIncidentRequest : SimpleRequest
    {
        public Double Latitude { get; set; }
        public Double Longitude { get; set; }
        public IncidentTypes IncidentType { get; set; }
        public String IncidentID { get; set; }
        public int IncidentVersion { get; set; }

        public String Token { get; set; }

        public IncidentObject incidentAttributes { get; set; }

        public ReportIncidentRequest() { }

        public void SetParams(Double latitude, Double longitude, String token, IncidentTypes incidentType, String incidentID, int incidentVer)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
            this.Token = token;
            this.IncidentType = incidentType;
            this.IncidentID = incidentID;
            this.IncidentVersion = incidentVer;
        }

        public override String RequestUrl()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(TrafficClient.Instance.GetIncidentServer());
            sb.Append(@"?Action=Mobile.Incident.Report");
            // en-US formatting keeps a dot as the decimal separator whatever the phone's culture,
            // so 51.5 is written "51.500000", not "51,500000".
            var ci = new System.Globalization.CultureInfo("en-US");

            //type of incident
            sb.Append(@"&IncidentType=");
            sb.Append(((int)this.IncidentType).ToString(ci));

            sb.Append(@"&EventCode=");
            // EventCode is derived from the type, so ConstructionType sends the number of
            // ConstructionCode.
            sb.Append(((int)IncidentObject.GetIncidentCodeFromType(this.IncidentType)).ToString(ci));

            // Location is "lat|lon" with six decimals, e.g. 48.1 and -1.5 give
            // "48.100000|-1.500000".
            sb.Append(@"&Location=");
            sb.Append(string.Format(ci, "{0:0.000000}", Latitude));
            sb.Append(@"|");
            sb.Append(string.Format(ci, "{0:0.000000}", Longitude));

            // IncidentId and IncidentVersion are sent only when set (a non-empty id, a version
            // above zero), so a request built with default values sends neither.
            if (IncidentID != null && !IncidentID.Equals(""))
            {
                sb.Append(@"&IncidentId=");
                sb.Append(IncidentID);
            }

            if (IncidentVersion > 0)
            {
                sb.Append(@"&IncidentVersion=");
                sb.Append(IncidentVersion);
            }

            sb.Append(@"&Compress=FALSE");
            sb.Append(@"&Token=");
            sb.Append(Token);

            return sb.ToString();
        }

        /// <summary>
        /// Decoding a null body throws inside the try and leaves an empty string. Replies of ten
        /// characters or fewer are not parsed at all, and in both cases incidentAttributes keeps
        /// its earlier value.
        /// </summary>
        public override Boolean HandleResponse(HttpErrorCode code, ref Byte[] body, Dictionary<String, String> header)
        {
            String responseString = "";
            try
            {
                responseString = System.Text.Encoding.UTF8.GetString(body, 0, body.Length);
                
            }
            catch
            {
            }

            if (responseString.Length > 10)
            {
                XMLParser xmlParser = new XMLParser(responseString);
                XMLResponseOperationID responseID = xmlParser.getXMLOperationValues();

                // Only a report reply with at least one incident replaces incidentAttributes, and
                // it takes the first incident in the list. A token-expired reply is only logged
                // here.
                if (responseID == XMLResponseOperationID.INCIDENT_REPORT_OBJECT_ID)
                {
                    if (xmlParser.m_XMLIncidentsList.Count > 0)
                    {
                        this.incidentAttributes = xmlParser.m_XMLIncidentsList[0];
                        MnLogger.Instance.Log("\nIncidents received: ver:" + this.incidentAttributes.incidentVersion + " / id:" + this.incidentAttributes.incidentId + "\n", MnLogger.Level.LEVEL_ALL);
                    }
                }
                else if (responseID == XMLResponseOperationID.TOKEN_EXPIRED_ERROR)
                {
                    MnLogger.Instance.Log(@"Deleting session on GetIncidentsInBoxRequest error: " + XMLResponseOperationID.TOKEN_EXPIRED_ERROR, MnLogger.Level.LEVEL_ALL);
                }
            }

            // Base handling still runs to record the code and error message. Its result is only
            // logged, and this method returns true for every response.
            if (!base.HandleResponse(code, ref body, header))
            {
                MnLogger.Instance.Log("Incidents report request HTTP or Chromium error", MnLogger.Level.LEVEL_ALL);
            }

            return true;
        }
    }
}
