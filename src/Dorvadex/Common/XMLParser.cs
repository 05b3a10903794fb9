/*
 * Turns one XML response body from the Dorvadex service into an operation ID, and keeps the result
 * data on the parser instance. getXMLOperationValues requires the first node to be a <Dorvadex>
 * element and treats a non-empty statusText attribute as a failure. It then copies the root
 * attributes into m_XMLElementsDictionary and dispatches on docType to one private handler. Each
 * handler carries on with the same forward-only XmlReader from where the root check left it. The
 * handlers write key/value pairs into the dictionary, incidents into m_XMLIncidentsList or
 * contributors into UserInfoList, so callers should read those members only after
 * getXMLOperationValues returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Globalization;
using System.Device.Location;
using traffic4all.DebugCode;

namespace traffic4all.Dorvadex.Common
{
    /*
     * XMLParser:
     * Class that holds the generic XML parsing
     */
    public class XMLParser
    {
        /// <summary>
        /// Maps response attribute and element names to their text. getXMLOperationValues and the
        /// handlers fill it, and every parse replaces it with a new, empty dictionary.
        /// </summary>
        public Dictionary<String, String> m_XMLElementsDictionary
        {
            get;
            set;
        }
        public XMLResponseOperationID AUTH_ERROR_OBJECT_ID
        {
            get;
            set;
        }
        /// <summary>
        /// Only the user-summary and top-contributors handlers assign this list. Any other response
        /// leaves the list from an earlier parse in place.
        /// </summary>
        public List<UGIContributor> UserInfoList;
        /// <summary>
        /// Recreated empty at the start of every parse that gets a reader, so it stays empty for
        /// any response other than incident lists and incident reports.
        /// </summary>
        public List<IncidentObject> m_XMLIncidentsList
        {
            get;
            set;
        }

        /// <summary>
        /// Raw response text stored by the constructor. Every call to getXMLOperationValues parses
        /// it again from the start.
        /// </summary>
        private String m_XMLBody;

        // Generic constructor
        public XMLParser(String xmlBody)
        {        
            m_XMLBody = xmlBody;
        
        }

        /*
         * Function that parses the XML. It returns the XMLResponseOperationId along with its data
         * 
         * Arguments:  None
         * Returns:    XMLResponseOperationID
         */
        public XMLResponseOperationID getXMLOperationValues()
        {
            // Returned for an unreadable body, an unknown docType, a handler that returns false,
            // or an exception thrown while dispatching to a handler.
            XMLResponseOperationID ret = XMLResponseOperationID.NULL_OBJECT_ID;
            StringReader stringReader = new StringReader(m_XMLBody);
            XmlReader reader = XmlReader.Create(stringReader);

            // It could not create a reader, something went wrong
            if (null == reader)
            {
                return ret;
            }

            // Re-initialize the incidents list, all the other should happen 
            // within their respective parse handlers
            m_XMLIncidentsList = new List<IncidentObject>();

            m_XMLElementsDictionary = new Dictionary<String, String>();

            // Read from the XML body
            try
            {
                // The first node read must be the root element itself. A body that begins with an
                // XML declaration or a comment yields a different node type and is rejected below
                // with ERROR_OBJECT_ID.
                if (false == reader.Read())
                {
                    return ret;
                }
            }
            catch (Exception e)
            {
                // Malformed text at the very start makes Read throw, and that is reported as
                // NULL_OBJECT_ID rather than as an error response.
                return ret;
            }

            // Make sure that the head is: <Dorvadex>
            if (XmlNodeType.Element != reader.NodeType || false == reader.Name.Equals("Dorvadex"))
            {
                return XMLResponseOperationID.ERROR_OBJECT_ID;
            }

            // Get the attributes of the first element of the document
            String statusText = reader.GetAttribute("statusText");

            // A non-empty statusText means the query failed
            if (statusText != null && statusText.Length > 0)
            {
                // Kept so the caller can inspect the failure text. This path returns before the
                // attribute copy below, so the statusText key is never added twice.
                m_XMLElementsDictionary.Add("statusText", statusText);
                // Only these two exact, case-sensitive values map to TOKEN_EXPIRED_ERROR. Any
                // other non-empty statusText is logged and ends as ERROR_OBJECT_ID.
                if (statusText == "BadToken" || statusText == "TokenExpired")
                {
                    return XMLResponseOperationID.TOKEN_EXPIRED_ERROR;
                }
                else
                {
                    MnLogger.Instance.Log("Query failed: " + statusText, MnLogger.Level.LEVEL_ALL);
                }

                return XMLResponseOperationID.ERROR_OBJECT_ID;
            }

            /* Read the document type. This is what identifies the request that
             * was made
             */
            String docType = reader.GetAttribute("docType");
            // Every root attribute, docType included, is copied into the dictionary. Leaving the
            // reader on the last attribute is harmless, because each handler's first Read moves
            // past the root start tag. Handlers later Add more keys, and Dictionary.Add throws on
            // a key that is already present, which the catch below turns into NULL_OBJECT_ID.
            if (true == reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    m_XMLElementsDictionary.Add(reader.Name, reader.Value);
                }
            }


            // An exception from a handler, such as an XmlException on malformed content further
            // into the body, is logged and the method falls through to NULL_OBJECT_ID. Anything
            // added to the members before the exception stays there.
            try
            {// Find the type of operation that succeeded, and start parsing it
                if (docType == "Mobile.Device.Register")
                {
                    if (true == ParseRegister(ref reader))
                    {
                        return XMLResponseOperationID.DEVICE_REGISTER_OPERATION;
                    }
                }

                else if (docType == "Mobile.Device.Auth")
                {
                    if (true == ParseDeviceAuth(ref reader))
                    {
                        return XMLResponseOperationID.DEVICE_AUTH_OPERATION;
                    }
                }
                else if (docType == "Mobile.Incidents.Radius" || docType == "Mobile.Incidents.Box")
                {
                    // Radius and box queries share one result ID, and both are read as incident
                    // lists.
                    if (true == ParseIncidents(ref reader))
                    {
                        return XMLResponseOperationID.INCIDENTS_OBJECT_ID;
                    }
                }

                else if (docType == "Mobile.Incident.Report")
                {
                    // A report response goes through the same incident handler, so any incident it
                    // returns lands in m_XMLIncidentsList.
                    if (true == ParseIncidents(ref reader))
                    {
                        return XMLResponseOperationID.INCIDENT_REPORT_OBJECT_ID;
                    }

                }
                else if (docType == "Mobile.User.Summary")
                {
                    // Success fills UserInfoList with exactly one contributor.
                    if (true == ParseUserSummary(ref reader))
                    {
                        return XMLResponseOperationID.MOBILE_USER_SUMMARY_ID;
                    }

                }
                else if (docType == "Mobile.Contributors.Top")
                {
                    if (true == ParseTopContributors(ref reader))
                    {
                        return XMLResponseOperationID.MOBILE_CONTRIBUTORS_TOP_ID;
                    }
                }
                else if (docType == "Mobile.User.Update")
                {
                    // An update response has no body to read; the root attributes already copied
                    // are its whole result.
                    return XMLResponseOperationID.MOBILE_USER_UPDATE_ID;
                }
                else if (docType == "Mobile.Send.PHS")
                {
                    if (true == ParseMobileSendPHS(ref reader))
                    {
                        return XMLResponseOperationID.MOBILE_SEND_PHS_ID;
                    }
                }
            }
            catch(Exception e)
            {
                MnLogger.Instance.Log("XML Parse exception " + e, MnLogger.Level.LEVEL_ERROR);

            }

            return ret;
        }

        /* PARSE HANDLER METHODS */

        // Parse request response of device registration
        private Boolean ParseRegister(ref XmlReader reader)
        {
            // Skips every node until the first DeviceId element. The value is stored under
            // "DeviceId" only when the very next node is its text, so an empty <DeviceId/> still
            // returns true but adds nothing.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element &&
                    reader.Name.Equals("DeviceId"))
                {
                    String name = reader.Name.ToString();

                    // Move to value
                    reader.Read();
                    if (reader.NodeType == XmlNodeType.Text)
                    {
                        m_XMLElementsDictionary.Add(name, reader.Value);

                    }

                    return true;
                }
            }
            // When no DeviceId appears in the rest of the document, the caller returns
            // NULL_OBJECT_ID.
            return false;
        }

        /// <summary>
        /// Reads to the end of the document, collecting the auth token and every server path. It
        /// returns true whatever it finds, so DEVICE_AUTH_OPERATION is reported even when neither
        /// element is present.
        /// </summary>
        private Boolean ParseDeviceAuth(ref XmlReader reader)
        {

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Only an AuthToken with exactly one attribute is handled. That attribute is
                    // stored under its own name and the token text under "AuthToken". An AuthToken
                    // with zero or several attributes is skipped entirely.
                    if (reader.Name.Equals("AuthToken") &&
                        reader.AttributeCount == 1)
                    {
                        String name = reader.Name.ToString();
                        while (reader.MoveToNextAttribute())
                        {
                            m_XMLElementsDictionary.Add(reader.Name, reader.Value);
                        }

                        // Move to value
                        reader.Read();
                        if (reader.NodeType == XmlNodeType.Text)
                        {
                            m_XMLElementsDictionary.Add(name, reader.Value);

                        }
                    }

                    // After the AuthToken branch the reader sits on the token text, whose Name is
                    // empty. This test therefore matches only when the current node is the
                    // ServerPaths start tag.
                    if (reader.Name.Equals("ServerPaths"))
                    {
                        // Move to <ServerPath>
                        reader.Read();

                        Boolean bContinue = true;
                        // Entered only when the node right after <ServerPaths> is a ServerPath
                        // element. A whitespace or any other node in between leaves all the paths
                        // unread.
                        if (reader.Name.Equals("ServerPath"))
                        {
                            // Walks the nodes inside ServerPaths until its end tag. Each pass
                            // handles one node, and the Read at the bottom of the loop advances.
                            while (true == bContinue)
                            {
                                switch (reader.NodeType)
                                {
                                    case XmlNodeType.Element:
                                        String name = reader.Name.ToString();
                                        String extra = "";
                                        // A ServerPath element without attributes is skipped and
                                        // adds nothing.
                                        if (reader.HasAttributes)
                                        {
                                            while (reader.MoveToNextAttribute())
                                            {
                                                // Builds a key suffix from every attribute. For
                                                // example, <ServerPath name="incidents"
                                                // ver="2">text</ServerPath> is stored under
                                                // "ServerPath/name-incidents/ver-2".
                                                extra = extra + "/" + reader.Name + "-" + reader.Value;
                                            }
                                            // Move to value
                                            reader.Read();
                                            // The key is stored only when text follows the start
                                            // tag, so an empty ServerPath adds nothing.
                                            if (reader.NodeType == XmlNodeType.Text)
                                            {
                                                m_XMLElementsDictionary.Add(name + extra, reader.Value);

                                                MnLogger.Instance.Log("ServerPath: " + name + extra + " = " + reader.Value, MnLogger.Level.LEVEL_ALL);
                                            }
                                        }
                                        break;
                                    case XmlNodeType.EndElement:
                                        if (reader.Name == "ServerPaths")
                                        {
                                            bContinue = false;
                                        }
                                        break;
                                }
                                reader.Read();
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Reads to the end of the document, turning each Incident inside a non-empty Incidents
        /// element into an IncidentObject. It always returns true, so a response without incidents
        /// still reports success with an empty list.
        /// </summary>
        private Boolean ParseIncidents(ref XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    /* This is an incident */
                    case XmlNodeType.Element:
                        // An empty <Incidents/> is skipped because it has no end tag, and the
                        // inner loop below stops only at that end tag.
                        if (reader.Name.Equals("Incidents") &&
                            false == reader.IsEmptyElement)
                        {
                            // Read next element ( Skip <Incidents> )
                            reader.Read();

                            // Iterate through all incident descriptors
                            Boolean bClimbOnYourNode = true;
                            IncidentObject currentIncident = null;
                            // Inner walk over everything inside <Incidents>, ended only by its end
                            // tag. The Read at the bottom advances one node per pass.
                            while (true == bClimbOnYourNode)
                            {
                                switch (reader.NodeType)
                                {
                                    case XmlNodeType.Element:
                                        // An Incident without attributes starts no new object. Its
                                        // child elements then go to the incident still open, if
                                        // there is one.
                                        if (reader.Name.Equals("Incident") && true == reader.HasAttributes)
                                        {
                                            // Create an object and initialize it
                                            if (null != currentIncident)
                                            {
                                                m_XMLIncidentsList.Add(currentIncident);
                                                currentIncident = null;
                                            }

                                            currentIncident = new IncidentObject();

                                            // Coordinates for the event
                                            String xLon = "";
                                            String yLat = "";

                                            // Unknown attribute names are ignored. The coordinates
                                            // are only collected here and become a GeoCoordinate
                                            // once both are known.
                                            while (reader.MoveToNextAttribute())
                                            {
                                                String  result = reader.Name.ToString();
                                                
                                                if (result == "source")
                                                {
                                                    currentIncident.source = reader.Value;
                                                }
                                                else if (result == "endTime")
                                                {
                                                    DateTime tempDateTime = DateTime.Now;
                                                    try
                                                    {
                                                        // Uses the phone's current culture to parse the date
                                                        // text; text that does not parse leaves endTime unset.
                                                        if (DateTime.TryParse(reader.Value, out tempDateTime))
                                                            currentIncident.endTime = tempDateTime;
                                                    }
                                                    catch
                                                    {/* Do not set endTime */
                                                    }
                                                }
                                                else if (result == "startTime")
                                                {
                                                    DateTime tempDateTime = DateTime.Now;
                                                    try
                                                    {
                                                        if (DateTime.TryParse(reader.Value, out tempDateTime))
                                                            currentIncident.startTime = tempDateTime;
                                                    }
                                                    catch
                                                    {/* Do not set startTime */
                                                    }
                                                }
                                                else if (result == "impacting")
                                                {
                                                    currentIncident.impacting = reader.Value;
                                                }
                                                else if (result == "longitude")
                                                {
                                                    xLon = reader.Value;
                                                }
                                                else if (result == "latitude")
                                                {
                                                    yLat = reader.Value;
                                                }
                                                else if (result == "eventCode")
                                                {
                                                    currentIncident.SetEventCode(reader.Value);
                                                }
                                                else if (result == "severity")
                                                {   
                                                    currentIncident.severity = reader.Value;
                                                }
                                                else if (result == "type")
                                                {
                                                    currentIncident.SetEventTypeString(reader.Value);
                                                }
                                                else if (result == "version")
                                                {
                                                    // Defaults to 1 when the text is not an integer:
                                                    // version="3" gives 3, while version="" or "v3"
                                                    // gives 1.
                                                    int outIntVersion = 1;
                                                    try
                                                    {
                                                        int parsedVersion;
                                                        if (Int32.TryParse(reader.Value, out parsedVersion))
                                                            outIntVersion = parsedVersion;
                                                    }
                                                    catch
                                                    { /* Do not set version */
                                                    }
                                                    currentIncident.incidentVersion = outIntVersion;
                                                }
                                                else if (result == "id")
                                                {
                                                    currentIncident.incidentId = reader.Value; ;
                                                }

                                            }
                                            // Check that we got valid coordinates
                                            if (xLon.Length > 0 && yLat.Length > 0)
                                            {
                                                NumberStyles styles;
                                                CultureInfo culture;
                                                Double dLat = 0;
                                                Double dLong = 0;
                                                
                                                styles = NumberStyles.Number;
                                                // A fixed en-US culture makes "." the decimal
                                                // separator whatever the phone's culture. So
                                                // latitude="52.37" gives 52.37 even on a German
                                                // phone, and text that fails to parse becomes 0.
                                                culture = new CultureInfo("en-US");

                                                Double.TryParse(yLat, styles, culture,out dLat);
                                                Double.TryParse(xLon, styles, culture, out dLong);
                                                // GeoCoordinate throws ArgumentOutOfRangeException
                                                // for a latitude outside -90..90 or a longitude
                                                // outside -180..180. That ends the whole parse in
                                                // the caller's catch.
                                                currentIncident.coordinate = new GeoCoordinate(dLat, dLong);
                                            }
                                        }

                                        // Each child test runs on whatever node is current. Only a
                                        // text node directly after the ShortDesc start tag becomes
                                        // shortDesc, and it is dropped when no incident is open.
                                        if (reader.Name.Equals("ShortDesc"))
                                        { // Then what's inside is what we need
                                            reader.Read();
                                            if (reader.NodeType == XmlNodeType.Text && currentIncident!=null)
                                            {
                                                currentIncident.shortDesc = reader.Value;
                                            }
                                        }

                                        // From Community only the accuracy attribute is kept, and
                                        // only while an incident is open.
                                        if (reader.Name.Equals("Community"))
                                        {
                                           
                                            if (reader.HasAttributes && currentIncident!=null)
                                            {
                                                while (reader.MoveToNextAttribute())
                                                {
                                                    String result = reader.Name.ToString();
                                                    if (result == "accuracy")
                                                    {
                                                        currentIncident.accuracy = reader.Value;
                                                    }
                                                }
                                            }
                                        }
                                        
                                        // trustLevel and displayName are copied as text, and any
                                        // other Contributor attribute is ignored.
                                        if (reader.Name.Equals("Contributor"))
                                        {
                                            if (reader.HasAttributes && currentIncident!=null)
                                            {                                                
                                                while (reader.MoveToNextAttribute())
                                                {
                                                    String result = reader.Name.ToString();
                                                    if (result == "trustLevel")
                                                    {
                                                        currentIncident.trustLevel = reader.Value;
                                                    }
                                                    else if (result == "displayName")
                                                    {
                                                        currentIncident.displayName = reader.Value;
                                                    }
                                                }
                                            }
                                        }

                                        break;

                                    /* End of incident */
                                    case XmlNodeType.EndElement:
                                        String endElementName = reader.Name.ToString();

                                        // If last incident is closed, save our list
                                        if (endElementName.Equals("Incident") && currentIncident != null)
                                        {
                                            m_XMLIncidentsList.Add(currentIncident);
                                            currentIncident = null;
                                        }

                                        // If incidents are over, stop loop
                                        if (endElementName.Equals("Incidents"))
                                        {
                                            bClimbOnYourNode = false;
                                        }
                                        break;
                                }
                                reader.Read();
                            }

                            // Save an incident that was left open
                            if (currentIncident != null)
                            {
                                m_XMLIncidentsList.Add(currentIncident);
                                currentIncident = null;
                            }
                        }
                        break;
                    /* CDATA section - literal text was detected */
                    case XmlNodeType.CDATA:
                        break;
                }
            }
            return true;
        }

        // Parse user summary
        /*
          <Community accuracy="15">
            <Incidents trustLevel="1" onTime="70" onRoute="4" basic="1" pending="1" submissions="94" ranking="172" displayName="..."/>
          </Community>
         */
        private Boolean ParseUserSummary(ref XmlReader reader)
        {
            // The two nodes right after the root must be the Community and Incidents start tags,
            // in that order, with no whitespace or other node between them. Any difference returns
            // false, and the caller reports NULL_OBJECT_ID.
            if (reader.Read() != true) return false;
            if (reader.NodeType != XmlNodeType.Element) return false;
            if (reader.Name.Equals("Community") != true) return false;

            if (reader.Read() != true) return false;
            if (reader.NodeType != XmlNodeType.Element) return false;
            if (reader.Name.Equals("Incidents") != true) return false;
            if (reader.HasAttributes != true) return false;

            // Replaces any earlier list with a single entry. GetAttribute gives null for a missing
            // attribute, and attributes such as onTime or pending are not read.
            UserInfoList = new List<UGIContributor>();
            UGIContributor contributor = null; 

            contributor = new UGIContributor();
            
            contributor.DisplayName = reader.GetAttribute("displayName");
            contributor.TrustLevel = reader.GetAttribute("trustLevel");
            contributor.Submissions = reader.GetAttribute("submissions");
            contributor.Ranking = reader.GetAttribute("ranking");
            UserInfoList.Add(contributor);
            return true;
        }

        // Mobile.Send.PHS
        /*
         * <PHSDataReceived accepted="1" received="1"/>
        */
        private Boolean ParseMobileSendPHS(ref XmlReader reader)
        {
            // The node right after the root must be the PHSDataReceived start tag.
            if (reader.Read() != true) return false;
            if (reader.NodeType != XmlNodeType.Element) return false;
            if (reader.Name.Equals("PHSDataReceived") != true) return false;

            // A missing accepted or received attribute is stored with a null value rather than
            // failing the parse.
            m_XMLElementsDictionary.Add("accepted", reader.GetAttribute("accepted"));
            m_XMLElementsDictionary.Add("received", reader.GetAttribute("received"));
            return true;
        }

        /*
        * 

        <Mobile.Contributors.Top suppliedLimit="50">     
            <Contributors> 
                <Contributor displayName="..." trustLevel="1" submissions="94" ranking="172"/> 
            </Contributors> 
        </Mobile.Contributors.Top> 
         * 
        */

        private Boolean ParseTopContributors(ref XmlReader reader)
        {
            // Only the first node after the root is checked to be Contributors. From there, every
            // Contributor element up to the end of the document is collected in document order.
            if (reader.Read() != true) return false;
            if (reader.NodeType != XmlNodeType.Element) return false;
            if (reader.Name.Equals("Contributors") != true) return false;

            // A Contributors element with no Contributor children leaves an empty list and still
            // returns true.
            UserInfoList = new List<UGIContributor>();
            UGIContributor contributor = null;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Contributor")
                {
                    contributor = new UGIContributor();
                    contributor.DisplayName = reader.GetAttribute("displayName");
                    contributor.TrustLevel = reader.GetAttribute("trustLevel");
                    contributor.Submissions = reader.GetAttribute("submissions");
                    contributor.Ranking = reader.GetAttribute("ranking");
                    UserInfoList.Add(contributor);
                }
            }

            return true;
        }
    }
}
