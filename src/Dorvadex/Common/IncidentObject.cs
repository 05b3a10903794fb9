/*
 * Models a traffic incident and the small records attached to it, and turns numeric strings into
 * the incident's type and code enums. SetEventTypeString parses a number and hands it to
 * SetEventType, which sets eventType together with a matching eventCode and display text.
 * SetEventCode parses and sets the code alone. GetIncidentCodeFromType gives the type-to-code
 * mapping without an instance, so a request can derive an event code from a type. Numbers that
 * match no listed case end up as the accident type or code.
 */
using System;
using System.Device.Location;
using System.Windows;
using System.Windows.Media;
using Microsoft.Phone.Controls.Maps;

namespace traffic4all.Dorvadex.Common
{
    /// <summary>
    /// Contributor details default to "Anonymous" with empty strings for the other fields, so a
    /// fresh contributor starts with no null fields.
    /// </summary>
    public class UGIContributor
    {
        public String DisplayName;
        public String TrustLevel;
        public String Submissions;
        public String Ranking;
        public UGIContributor()
        {
            this.DisplayName = "Anonymous";
            this.TrustLevel = "";
            this.Submissions = "";
            this.Ranking = "";

        }
    }

    public class UGIIncident
    {
        public IncidentOrder order;
        public IncidentCode code;
        public IncidentTypes type;
        public String sIncidentName;

    }

    public class IncidentObject
    {
        public String source { get; set; }
        public IncidentTypes eventType { get; set; }
        public String severity { get; set; }
        public IncidentCode eventCode { get; set; }
        public GeoCoordinate coordinate { get; set; }
        public GeoCoordinate groupCoordinate { get; set; }
        public LocationRect groupLocation { get; set; }
        
        public String impacting { get; set; }
        public DateTime startTime { get; set; }
        public DateTime endTime { get; set; }
        public string shortDesc { get; set; }
        public string accuracy { get; set; }
        public string trustLevel { get; set; }
        public string displayName { get; set; }
        public string eventText { get; set; }
        public string roadName { get; set; }
        public string directions { get; set; }
        public string crossroad1 { get; set; }
        public string crossroad2 { get; set; }
        public string position1 { get; set; }
        public string position2 { get; set; }
        public string tmc { get; set; }
        public UGIContributor ugiContributor;
        public string createDate { get; set; }
        public string incidentId { get; set; }
        public UGIStates ugiStates;

        public int numberOFGrouppedIncidents { get; set; }

        public int incidentVersion { get; set; }

        /// <summary>
        /// A new incident starts with a contributor object, no UGI state, the accident code, an
        /// empty id and a group count of zero. eventType and the remaining properties keep their
        /// defaults.
        /// </summary>
        public IncidentObject()
        {
            ugiContributor = new UGIContributor();

            ugiStates = UGIStates.ugiNoneState;
            eventCode = IncidentCode.AccidentCode;
            incidentId = "";
            numberOFGrouppedIncidents = 0;
        }

        public IncidentCode SetEventCode(String value)
        {
            IncidentCode tmpCode = IncidentCode.AccidentCode;
            int tmpCodeInt = (int) tmpCode;
            try
            {
                // int.TryParse writes 0 to tmpCodeInt when value is null or not a number, which
                // replaces the accident default set above. The switch below then matches that 0
                // like any parsed value.
                int.TryParse(value, out tmpCodeInt);
            }
            catch
            {

            }

            // Only the construction and event codes are kept as parsed; every other number, such
            // as "99", becomes AccidentCode.
            switch (tmpCodeInt)
            {
                case (int)IncidentCode.ConstructionCode:
                    {
                        tmpCode = IncidentCode.ConstructionCode;
                        break;
                    }
                case (int)IncidentCode.EventCode:
                    {
                        tmpCode = IncidentCode.EventCode;
                        break;
                    }
                case (int)IncidentCode.AccidentCode:
                default:
                    {
                        tmpCode = IncidentCode.AccidentCode;
                        break;
                    }
            }

            eventCode = tmpCode;

            return eventCode;
        }

        /// <summary>
        /// Display names that SetEventType writes into eventText, or into shortDesc for the
        /// wrong-colour type.
        /// </summary>
        public static String INCIDENT_NAME_ACCIDENT = "Accident";

        public static String INCIDENT_NAME_CONSTRUCTION = "Construction";

        public static String INCIDENT_NAME_EVENT = "Event, gathering";

        public static String INCIDENT_NAME_WRONG_TRAFFIC_COLOR = "Wrong Traffic Color";

        public static String INCIDENT_NAME_GROUPPED_INCIDENTS = "Groupped Incidents";

        /// <summary>
        /// Uses the same parse-then-map pattern as SetEventCode: a failed parse leaves 0 rather
        /// than the accident value, and SetEventType maps whatever number results.
        /// </summary>
        public IncidentTypes SetEventTypeString(String value)
        {
            int incidentType = (int)IncidentTypes.AccidentType;
            try
            {
                int.TryParse(value, out incidentType);
            }
            catch
            {
            }
            SetEventType(incidentType);

            return this.eventType;
        }

        /// <summary>
        /// Each branch sets eventType, and every branch except the group type also sets the
        /// matching eventCode; the group type leaves eventCode as it was. The text goes to
        /// eventText in every case except TrafficWrongColor, which writes shortDesc and leaves
        /// eventText unchanged. For example, a number matching no listed type falls to default and
        /// gives AccidentType, AccidentCode and "Accident".
        /// </summary>
        public IncidentTypes SetEventType(int typeInt)
        {
            switch (typeInt)
            {
                case (int)IncidentTypes.GroupType:
                    {
                        eventType = IncidentTypes.GroupType;
                        eventText = INCIDENT_NAME_GROUPPED_INCIDENTS;
                        break;
                    }
                case (int)IncidentTypes.ConstructionType:
                    {
                        eventType = IncidentTypes.ConstructionType;
                        eventCode = IncidentCode.ConstructionCode;
                        eventText = INCIDENT_NAME_CONSTRUCTION;
                        break;
                    }
                case (int)IncidentTypes.EventType:
                    {
                        eventType = IncidentTypes.EventType;
                        eventCode = IncidentCode.EventCode;
                        eventText = INCIDENT_NAME_EVENT;
                        break;
                    }
                case (int)IncidentTypes.TrafficWrongColor:
                    {
                        eventCode = IncidentCode.TrafficWrongColor;
                        eventType = IncidentTypes.TrafficWrongColor;
                        shortDesc = INCIDENT_NAME_WRONG_TRAFFIC_COLOR;
                        break;
                    }
                default:
                    {
                        eventType = IncidentTypes.AccidentType;
                        eventCode = IncidentCode.AccidentCode;
                        eventText = INCIDENT_NAME_ACCIDENT;
                        break;
                    }
            }

            return eventType;
        }

        /// <summary>
        /// Gives the same code that SetEventType assigns for construction, event and wrong-colour
        /// types. The none and group types, and any unlisted value, map to AccidentCode, whereas
        /// SetEventType leaves the code untouched for the group type.
        /// </summary>
        public static IncidentCode GetIncidentCodeFromType(IncidentTypes type)
        {
            switch (type)
            {
                case IncidentTypes.ConstructionType:
                    return IncidentCode.ConstructionCode;

                case IncidentTypes.EventType:
                    return IncidentCode.EventCode;

                case IncidentTypes.TrafficWrongColor:
                    return IncidentCode.TrafficWrongColor;

                case IncidentTypes.AccidentType:
                case IncidentTypes.IncidentTypeNone:
                case IncidentTypes.GroupType:
                default:
                    return IncidentCode.AccidentCode;
            }
        }
    }
}
