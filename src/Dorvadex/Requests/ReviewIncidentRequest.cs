/*
 * Builds the URL for the incident review call and reads the server's reply. SetParam fills the
 * four query values, and RequestUrl appends them to the incident server address. HandleResponse
 * decodes the body as UTF-8 XML and, when the reply is an incident report, keeps the first
 * incident in incidentAttributes. The base class's response check runs after this parsing; its
 * result is only logged.
 */
using traffic4all.DebugCode;
using traffic4all.Dorvadex.Common;
namespace traffic4all.Dorvadex.Requests
{
    using System.Collections.Generic;
    using System.Text;
    using System;

    public class ReviewIncidentRequest : SimpleRequest
    {
        public string IncidentId { get; set; }
        public string IncidentVersion { get; set; }
        public bool ConfirmIncidentState { get; set; }

        public IncidentObject incidentAttributes { get; set; }

        //security
        public string Token { get; set; }

        public ReviewIncidentRequest()
        {
        }

        public void SetParam(string incidentId, string incidentVersion, bool bConfirmIncidentState, string token)
        {
            this.IncidentId = incidentId;
            this.IncidentVersion = incidentVersion;
            this.ConfirmIncidentState = bConfirmIncidentState;
            this.Token = token;
        }

        public override string RequestUrl()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(TrafficClient.Instance.GetIncidentServer());
            sb.Append("?Action=Mobile.Incident.Review");
            sb.Append("&IncidentId=");
            sb.Append(IncidentId);
            sb.Append("&IncidentVersion=");
            sb.Append(IncidentVersion);
            sb.Append("&Confirmed=");
            // StringBuilder.Append(bool) writes "True" or "False", so the Confirmed value carries
            // that capitalisation.
            sb.Append(ConfirmIncidentState);

            sb.Append("&Compress=FALSE");

            sb.Append("&Token=");
            sb.Append(Token);

            return sb.ToString();
        }

        public override bool HandleResponse(HttpErrorCode code, ref byte[] body,
            Dictionary<string, string> header)
        {
            string xmlString = "";

            try
            {
                // A null body or a failed decode is caught here and leaves xmlString empty, so the
                // parsing below is skipped.
                xmlString = System.Text.Encoding.UTF8.GetString(body, 0, body.Length);
            }
            catch
            {
            }
            // Bodies of ten characters or fewer are not parsed at all.
            if (xmlString.Length > 10)
            {
                XMLParser xmlParser = new XMLParser(xmlString);
                XMLResponseOperationID mid = xmlParser.getXMLOperationValues();
                if (mid == XMLResponseOperationID.INCIDENT_REPORT_OBJECT_ID)
                {
                    //here incidents are filled correctly
                    if (xmlParser.m_XMLIncidentsList.Count > 0)
                    {
                        // Only the first parsed incident is kept. With an empty list,
                        // incidentAttributes keeps whatever value it had before.
                        this.incidentAttributes = xmlParser.m_XMLIncidentsList[0];

                        MnLogger.Instance.Log("\nIncidents received: ver:" + this.incidentAttributes.incidentVersion + " / id:" + this.incidentAttributes.incidentId + "\n",
                            MnLogger.Level.LEVEL_ALL);
                    }
                }
                // An expired token is only logged here; no session state is changed in this
                // method.
                if (mid == XMLResponseOperationID.TOKEN_EXPIRED_ERROR)
                {
                    MnLogger.Instance.Log("Deleting session on GetIncidentsInBoxRequest error: " + XMLResponseOperationID.TOKEN_EXPIRED_ERROR, MnLogger.Level.LEVEL_ALL);
                }
            }

            if (!base.HandleResponse(code, ref body, header))
            {
                MnLogger.Instance.Log("Review Incident request HTTP or Dorvadex error", MnLogger.Level.LEVEL_ALL);
            }

            // Returns true whatever the HTTP code or base check reported, so callers cannot tell
            // failure from this value.
            return true;
        }  
    }
}
