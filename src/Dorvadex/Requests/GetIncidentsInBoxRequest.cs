/*
 * Asks the incident server for community incidents inside a map rectangle and merges the reply
 * with incidents stored on the device. RequestUrl turns Rect into two corner parameters, so
 * SetParams must supply the rectangle and token first. HandleResponse parses the XML body and, for
 * an incident list reply, calls FilterIncidentList. That method reconciles each received incident
 * with the stored new and changed incidents, keeps only supported, uncleared types, and adds
 * stored new incidents the server did not return. The result is written to IncidentsList, ordered
 * from north to south.
 */
using System;
using System.Globalization;
using System.Text;
using System.Security.Cryptography;
using Microsoft.Phone.Controls.Maps;
using System.Collections.Generic;
using traffic4all.Dorvadex.Common;
using System.Linq;
using traffic4all.DebugCode;

namespace traffic4all.Dorvadex.Requests
{
    /// <summary>
    /// GetIncidentsInBoxRequest is an Dorvadex request that retrieves the list of incidents sent by Drivers 
    /// </summary>
    public class GetIncidentsInBoxRequest : SimpleRequest
    {
        public LocationRect Rect { get; set; }    /// the limits of the rectangle to search in
        public string IncidentType { get; set; }    /// the type of incidents to search for
        public string IncidentSource { get; set; }    /// community, third party...
        public string Token { get; set; }    /// session token
        public List<IncidentObject> IncidentsList { get; set; }        /// return value - the list of incidents

        /// ctor
        public GetIncidentsInBoxRequest()
        {
            // Defaults sent in the URL unless a caller overwrites the properties.
            IncidentType = "All";
            IncidentSource = "Community";
        }

        /// set the parameters of the request
        public void SetParams(LocationRect rect, string token)
        {
            Rect = rect;
            Token = token;
        }

        /// overload - constructs the URL
        public override string RequestUrl()
        {
            StringBuilder sb = new StringBuilder();

            // Use Incident service URL
            sb.Append(TrafficClient.Instance.GetIncidentServer());
            sb.Append("?Action=Mobile.Incidents.Box");

            // A fixed en-US culture makes the decimal separator a dot whatever the phone's locale,
            // and the format rounds to six decimals, so a latitude of 48.1234567 is sent as
            // "48.123457".
            var provider = new CultureInfo("en-US");

            // Corner1 is north|west and Corner2 is south|east, each written as latitude|longitude.
            sb.Append("&Corner1=");
            sb.Append(String.Format(provider, "{0:0.000000}", (Rect.North)));   // latitude NW
            sb.Append("|");
            sb.Append(String.Format(provider, "{0:0.000000}", (Rect.West)));    // longitude NW

            sb.Append("&Corner2=");
            sb.Append(String.Format(provider, "{0:0.000000}", (Rect.South)));   // latitude SE
            sb.Append("|");
            sb.Append(String.Format(provider, "{0:0.000000}", (Rect.East)));    // longitude SE            

            sb.Append("&IncidentType=");
            sb.Append(IncidentType);            
            sb.Append("&IncidentSource=");
            sb.Append(IncidentSource);            
            sb.Append("&Compress=FALSE");
            sb.Append("&Token=");
            sb.Append(Token);

            return sb.ToString();
        }

        /// <summary>
        /// Produces lowercase hex with two characters per byte, 40 characters for a 20-byte SHA-1
        /// hash. For example, byte 0x0A converts to "a" and is padded to "0a".
        /// </summary>
        private static string GetSHA1Hash(string text)
        {
            SHA1 sha1 = new SHA1Managed();
            byte[] textBytes = Encoding.UTF8.GetBytes(text);
            byte[] hashBytes = sha1.ComputeHash(textBytes);

            string result = null;
            string hexNumber = null;

            foreach (byte b in hashBytes)
            {
                hexNumber = Convert.ToString(b, 16);
                if (hexNumber.Length == 1)
                    hexNumber = "0" + hexNumber;

                result += hexNumber;
            }

            return result;
        }

        /// <summary>
        /// Merges the received incidents with the stored ones:
        /// 1. take the stored state (and the stored object if it has a newer version) of new and changed incidents
        /// 2. drop cleared incidents and keep only the supported event types
        /// 3. add the stored new incidents that were not received
        /// 4. sort by latitude, descending
        /// </summary>
        /// <param name="OriginalList"></param>
        public void FilterIncidentList(List<IncidentObject> OriginalList)
        {
            // With no received list or no rectangle, the method returns early and IncidentsList
            // keeps its previous value.
            if (OriginalList == null)
            {
                return;
            }
            if (Rect == null)
            {
                return;
            }

            List<IncidentObject> filteredList = new List<IncidentObject>();
            // Both lookups are keyed by incidentId and limited to the current rectangle.
            Dictionary<string, IncidentObject> changedObjectList = UgiStoreManager2.Instance.getChangedObjList(Rect);
            Dictionary<string, IncidentObject> newObjectList = UgiStoreManager2.Instance.getNewObjList(Rect);

            if (OriginalList != null && OriginalList.Count > 0)
            {
                foreach (IncidentObject respondedObject in OriginalList)
                {
                    IncidentObject ugi = respondedObject;
                    IncidentObject storedUgi = null;

                    // ugi is new, get the first state and if cleared continue "adding"
                    if (newObjectList.TryGetValue(ugi.incidentId, out storedUgi))
                    {
                        // The received incident always takes the stored state. If the stored copy
                        // has a higher version, the stored copy is kept instead; otherwise the
                        // received one is saved back with that state.
                        ugi.ugiStates = storedUgi.ugiStates;
                        if (storedUgi != null && storedUgi.incidentVersion > ugi.incidentVersion)
                            ugi = storedUgi;
                        else
                            UgiStoreManager2.Instance.saveChangedUgi(ugi, ugi.ugiStates);

                        // Removing the matched entry leaves newObjectList holding only the stored
                        // new incidents the server did not return, which the loop below adds.
                        newObjectList.Remove(ugi.incidentId);
                    }

                    // An incident present in both dictionaries passes through both
                    // reconciliations, and the changed entry's state wins.
                    if (changedObjectList.TryGetValue(ugi.incidentId, out storedUgi))
                    {
                        ugi.ugiStates = storedUgi.ugiStates;
                        if (storedUgi != null && storedUgi.incidentVersion > ugi.incidentVersion)
                            ugi = storedUgi;
                        else
                            UgiStoreManager2.Instance.saveChangedUgi(ugi, ugi.ugiStates);
                    }

                    storedUgi = null;

                    // Cleared incidents and event types other than the three listed cases are left
                    // out.
                    if (ugi.ugiStates != UGIStates.ugiIsClearedState)
                    {
                        switch (ugi.eventType)
                        {
                            case IncidentTypes.EventType:
                            case IncidentTypes.ConstructionType:
                            case IncidentTypes.AccidentType:
                        {
                            // A start time in the future is clamped to the current time.
                            if (ugi.startTime > DateTime.Now)
                                ugi.startTime = DateTime.Now;
                            filteredList.Add(ugi);
                        }
                        break;

                            default:
                                break;
                        }
                    }
                }
            }

            // Stored new incidents that were missing from the response are filtered by the same
            // state and type rules.
            foreach (var entry in newObjectList)
            {
                if (entry.Value.ugiStates != UGIStates.ugiIsClearedState)
                {
                    switch (entry.Value.eventType)
                    {
                        case IncidentTypes.EventType:
                        case IncidentTypes.ConstructionType:
                        case IncidentTypes.AccidentType:
                        {
                            if (entry.Value.startTime > DateTime.Now)
                                entry.Value.startTime = DateTime.Now;
                            filteredList.Add(entry.Value);
                        }
                            break;

                        default:
                            break;
                    }
                }
            }
            
            if (IncidentsList != null)
            {
                // The old list is emptied in place before the reference is replaced, so any code
                // still holding it sees an empty list.
                IncidentsList.Clear();
                
            }
            // Sorting by latitude in descending order puts the northernmost incidents first.
            IncidentsList = filteredList.OrderByDescending(x => x.coordinate.Latitude).ToList();
        }

        /// <summary>
        /// handles response
        /// </summary>
        /// <param name="code"></param>
        /// <param name="body"></param>
        /// <param name="header"></param>
        /// <returns></returns>
        public override bool HandleResponse(HttpErrorCode code, ref byte[] body, Dictionary<string,string> header)
        {
            String bodyString = "";
            if(body != null)
            {
                try
                {
                    bodyString = Encoding.UTF8.GetString(body, 0, body.Length);
                }
                catch { };
            }

            // Bodies of ten characters or fewer are not parsed, and IncidentsList is left as it
            // was.
            if (bodyString.Length > 10)
            {
                XMLParser parser = new XMLParser(bodyString);
                XMLResponseOperationID operationID = parser.getXMLOperationValues();

                if (operationID == XMLResponseOperationID.INCIDENTS_OBJECT_ID)
                {
                    FilterIncidentList(parser.m_XMLIncidentsList);

                    MnLogger.Instance.Log("\nIncidents received: " + IncidentsList.Count.ToString() + "\n"
                        , MnLogger.Level.LEVEL_ALL);
                }
                 if (operationID == XMLResponseOperationID.TOKEN_EXPIRED_ERROR)
                 {
                     MnLogger.Instance.Log("Deleting session on GetIncidentsInBoxRequest error: " + XMLResponseOperationID.TOKEN_EXPIRED_ERROR
                         , MnLogger.Level.LEVEL_ALL);
                 }
                
            }

            // Success here depends only on the base handler. Incidents already merged into
            // IncidentsList remain even when this returns false.
            if (!base.HandleResponse(code, ref body, header))
            {
                MnLogger.Instance.Log("HTTP or Chromium error - IncidentsInBox request"
                    , MnLogger.Level.LEVEL_ALL);
                return false;
            }

            return true;
        }
    }
}
