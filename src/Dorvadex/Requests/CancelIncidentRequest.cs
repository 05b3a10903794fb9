/*
 * Builds the incident server URL that cancels one incident, and reads the server's reply. SetParam
 * must run before RequestUrl, because the id, version and token are appended exactly as given,
 * with no URL encoding. HandleResponse decodes the body as UTF-8 and parses it as XML. When the
 * reply is an incident report, it keeps the first incident. The call counts as handled only if the
 * HTTP code is OK and the base request handler also accepts the response.
 */
using System;
using System.Text;
using System.Collections.Generic;
using traffic4all.Dorvadex.Common;
using traffic4all.DebugCode;

namespace traffic4all.Dorvadex.Requests
{
    public class CancelIncidentRequest : SimpleRequest
    {
        public string IncidentId { get; set; }
        public string IncidentVersion { get; set; }
        public string Token { get; set; }

        /// <summary>
        /// Stays null unless a response carried at least one incident of the incident report type.
        /// </summary>
        public IncidentObject incidentAttributes { get; set; }

        public CancelIncidentRequest()
        {
        }

        public void SetParam(string incidentId, string incidentVersion, string token)
        {
            IncidentId = incidentId;
            IncidentVersion = incidentVersion;
            Token = token;
        }

        public override string RequestUrl()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(TrafficClient.Instance.GetIncidentServer());
            sb.Append("?Action=Mobile.Incident.Cancel");

            sb.Append("&IncidentId=");
            sb.Append(IncidentId);
            sb.Append("&IncidentVersion=");
            sb.Append(IncidentVersion);
            sb.Append("&Token=");
            sb.Append(Token);
            sb.Append("&Compress=FALSE");

            return sb.ToString();
        }

        public override bool HandleResponse(HttpErrorCode code, ref byte[] body, Dictionary<string, string> header)
        {
            String bodyString = "";
            try
            {
                // If the body is null or fails to decode, the exception is swallowed and
                // bodyString stays empty, so no parsing happens.
                bodyString = Encoding.UTF8.GetString(body, 0, body.Length);
            }
            catch { };

            // Bodies of ten characters or fewer are not parsed at all, but they still reach the
            // HTTP and base checks below.
            if (bodyString.Length > 10)
            {
                XMLParser parser = new XMLParser(bodyString);
                XMLResponseOperationID operationID = parser.getXMLOperationValues();

                if (operationID == XMLResponseOperationID.INCIDENT_REPORT_OBJECT_ID)
                {
                    if (parser.m_XMLIncidentsList.Count > 0)
                    {
                        incidentAttributes = parser.m_XMLIncidentsList[0];
                        MnLogger.Instance.Log("\nIncidents received: ver:" + incidentAttributes.incidentVersion + 
                                            " / id:" + incidentAttributes.incidentId + "\n"
                        , MnLogger.Level.LEVEL_ALL);
                    }
                }
                // An expired token is only logged here; it does not change the return value.
                if (operationID == XMLResponseOperationID.TOKEN_EXPIRED_ERROR)
                {
                    MnLogger.Instance.Log("Deleting session on GetIncidentsInBoxRequest error: " + XMLResponseOperationID.TOKEN_EXPIRED_ERROR
                        , MnLogger.Level.LEVEL_ALL);
                }

            }

            // An HTTP error or a base failure is logged and reported as not handled.
            if (code != HttpErrorCode.HTTP_OK || !base.HandleResponse(code, ref body, header))
            {
                MnLogger.Instance.Log("Cancel Incident request HTTP or Dorvadex error"
                    , MnLogger.Level.LEVEL_ALL);
                return false;
            }

            return true;
        }


    }
}
