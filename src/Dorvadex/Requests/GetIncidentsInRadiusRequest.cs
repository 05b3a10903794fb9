/*
 * Builds the query URL for community incidents within a radius of a point, and turns the XML reply
 * into the IncidentsList shown to the user. SetParams must run first, because RequestUrl reads
 * Coord and Token. HandleResponse parses the body with XMLParser and passes the parsed list to
 * FilterIncidentList. That method merges it with incidents stored locally by UgiStoreManager2 in
 * the same radius, keeping the higher version of each. It drops cleared incidents and any type
 * other than accident, construction or event.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Xml.Linq;
using traffic4all.DebugCode;
using traffic4all.Dorvadex.Common;

namespace traffic4all.Dorvadex.Requests
{
    /// <summary>
    /// communicates with dorvadex server
    /// and updates the list of incidents
    /// within a given radius
    /// </summary>
    public class GetIncidentsInRadiusRequest :  SimpleRequest
    {

        // radius of circle with incidents
        public double RadiusInMiles { get; set; }

        // center of the circle
        public GeoCoordinate Coord { get; set; }

        // type of the incident
        public String IncidentType { get; set; }

        // source of incident as defined in the API
        public String IncidentSource { get; set; }

        public String Token { get; set; }

        // A list of the parsed incidents
        // After the request is finished this member will be
        // filled with the incidents in the given radius
        public List<IncidentObject> IncidentsList { get; set; }

        /// <summary>
        /// The defaults ask for all types from the community source; Coord stays null until
        /// SetParams runs.
        /// </summary>
        public GetIncidentsInRadiusRequest()
        {
            this.IncidentType = "All";
            this.IncidentSource = "Community";
            this.Coord = null;
            this.RadiusInMiles = 0;
            this.IncidentsList = new List<IncidentObject>();
        }
        /// <summary>
        /// Sets the parameters of this Request
        /// </summary>
        /// <param name="radiusInMiles"></param>
        /// <param name="coord"></param>
        public void SetParams(double radiusInMiles, GeoCoordinate coord, String token)
        {

            this.RadiusInMiles = radiusInMiles;
            this.Coord = coord;
            this.Token = token;
        }

        /// <summary>
        /// Composes the URL with all parameters as described in the API
        /// </summary>
        /// <returns></returns>
        public override string RequestUrl()
        {
            // Coord must not be null here. Radius gets two decimals and the center six each, so a
            // radius of 2.5 is written as Radius=2.50, followed by latitude|longitude.
            var Query = new StringBuilder();

            Query.Append(TrafficClient.Instance.GetIncidentServer());
            Query.Append("?Action=Mobile.Incidents.Radius");

            // Switch temporary to english culture for the currect format (DECIMAL POINT)
            CultureInfo tmpCulture = new CultureInfo("en-US");
            Query.Append("&Radius=" + String.Format(tmpCulture, "{0:0.00}", this.RadiusInMiles));
            Query.Append("&Center=" + String.Format(tmpCulture, "{0:0.000000}", this.Coord.Latitude));
            Query.Append("|");
            Query.Append(String.Format(tmpCulture, "{0:0.000000}", this.Coord.Longitude));

            Query.Append("&IncidentType=" + IncidentType);

            Query.Append("&IncidentSource=" + IncidentSource);
            Query.Append("&Compress=FALSE");

            Query.Append("&Token=" + this.Token);

            return Query.ToString();
        }

        /// <summary>
        /// Returns a SHA-1 Hash of the given string
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static string GetSHA1Hash(String text)
        {
            // Writes the 20-byte digest as 40 lowercase hex characters, padding single-digit
            // bytes, so 0x0A becomes 0a.
            SHA1 sha1 = new SHA1Managed();
            byte[] buffer = Encoding.UTF8.GetBytes(text);


            string result = null;
            String temp = null;
            foreach (var item in sha1.ComputeHash(buffer))
            {
                temp = Convert.ToString(item, 16);
                if (temp.Length == 1)
                    temp = "0" + temp;
                result += temp;
            }
            return result;
        }

        /// <summary>
        /// Leaves IncidentsList unchanged when the input list or Coord is null.
        /// </summary>
        public void FilterIncidentList(List<IncidentObject> OriginalList)
        {
            if (OriginalList == null)
                return;

            if (Coord == null)
                return;

            List<IncidentObject> incidentList = new List<IncidentObject>();
            // Both local lists are looked up within the request radius converted to metres.
            Dictionary<string, IncidentObject> changedIncidentList = UgiStoreManager2.Instance.getChangedObjList(Coord, RadiusInMiles * TrafficClient.METERS_PER_MILES);
            Dictionary<string, IncidentObject> newIncidentList = UgiStoreManager2.Instance.getNewObjList(Coord, RadiusInMiles * TrafficClient.METERS_PER_MILES);

            if ((OriginalList != null) && (OriginalList.Count > 0))
            {
                foreach (IncidentObject incidentObject in OriginalList)
                {
                    IncidentObject obj = incidentObject;
                    IncidentObject incident = null;

                    // A locally added incident with the same id passes its user state to the
                    // server copy. The local copy replaces the server copy only when its version
                    // is higher; otherwise the server copy is saved as changed. The entry is then
                    // removed so the loop below does not add it again.
                    if (newIncidentList.TryGetValue(obj.incidentId, out incident))
                    {
                        obj.ugiStates = incident.ugiStates;
                        if ((incident != null) && (incident.incidentVersion > obj.incidentVersion))
                            obj = incident;
                        else
                            UgiStoreManager2.Instance.saveChangedUgi(obj, obj.ugiStates);

                        newIncidentList.Remove(obj.incidentId);
                    }
                    // Locally changed incidents are merged the same way but stay in their
                    // dictionary.
                    if (changedIncidentList.TryGetValue(obj.incidentId, out incident))
                    {
                        obj.ugiStates = incident.ugiStates;
                        if ((incident != null) && (incident.incidentVersion > obj.incidentVersion))
                            obj = incident;
                        else
                            UgiStoreManager2.Instance.saveChangedUgi(obj, obj.ugiStates);
                    }
                    incident = null;

                    // Cleared incidents and any type other than accident, construction or event
                    // are dropped, and a start time in the future is set to now.
                    if (obj.ugiStates != UGIStates.ugiIsClearedState)
                    {
                        //only show Accidents, Closure and events
                        if ((obj.eventType == IncidentTypes.AccidentType) || (obj.eventType == IncidentTypes.ConstructionType) || (obj.eventType == IncidentTypes.EventType))
                        {
                            if (obj.startTime > DateTime.Now)
                                obj.startTime = DateTime.Now;

                            incidentList.Add(obj);
                        }
                    }
                }
            }


            // Local new incidents that the server did not return are added under the same filter.
            foreach (KeyValuePair<string, IncidentObject> entry in newIncidentList)
            {
                if (entry.Value.ugiStates != UGIStates.ugiIsClearedState)
                {
                    //only show Accidents, Closure and events
                    if ((entry.Value.eventType == IncidentTypes.AccidentType) || (entry.Value.eventType == IncidentTypes.ConstructionType) || (entry.Value.eventType == IncidentTypes.EventType))
                    {
                        if (entry.Value.startTime > DateTime.Now)
                            entry.Value.startTime = DateTime.Now;

                        incidentList.Add(entry.Value);
                    }
                }
            }
            
            // Clear empties the previous list object in place before the new list replaces it, so
            // any caller still holding the old list sees it empty.
            if (this.IncidentsList != null)
            {
                this.IncidentsList.Clear();
            }

            this.IncidentsList = incidentList;

        }

        /// <summary>
        /// Handles the response by parsing the IncidentsList from the XML
        /// </summary>
        /// <param name="code"></param>
        /// <param name="body"></param>
        public override bool HandleResponse(HttpErrorCode code, ref byte[] body, Dictionary<String, String> header)
        {

            // A body that fails UTF-8 decoding is treated as empty.
            String response = "";
            if (body != null)
            {
                try
                {
                    response = System.Text.Encoding.UTF8.GetString(body, 0, body.Length);
                }
                catch
                { }
                    
            }

            // Responses of ten characters or fewer are not parsed.
            if (response.Length > 10)
            {
                XMLParser xmlParser = new XMLParser(response);
                XMLResponseOperationID resultOperationID = xmlParser.getXMLOperationValues();

                if (resultOperationID == XMLResponseOperationID.INCIDENTS_OBJECT_ID)
                {
                    this.FilterIncidentList(xmlParser.m_XMLIncidentsList);
                    MnLogger.Instance.Log("\nIncidents received: " + this.IncidentsList.Count.ToString() + "\n", MnLogger.Level.LEVEL_ALL);
                }

                // An expired token is only logged here; IncidentsList is left as it was.
                if (resultOperationID == XMLResponseOperationID.TOKEN_EXPIRED_ERROR)
                {
                    MnLogger.Instance.Log("Deleting session on GetIncidentsRequest error: " + XMLResponseOperationID.TOKEN_EXPIRED_ERROR, MnLogger.Level.LEVEL_ALL);
                }
            }
            // The base result only decides whether an error is logged.
            if (base.HandleResponse(code, ref body, header) == false)
            {
                MnLogger.Instance.Log("HTTP or Chromium error - IncidentsInRadius request", MnLogger.Level.LEVEL_ALL);
            }

            // return true - since we dont want the engine to stop processing this request
            return true;

        }
    }
}
