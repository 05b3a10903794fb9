namespace traffic4all.Dorvadex.Common
{
    /// <summary>
    /// The incident type each check box of the report page sends, as the int that
    /// IncidentObject.SetEventType takes: a traffic jam is reported as construction (a lasting
    /// obstruction of the road), a minor incident as an event and a severe one as an accident.
    /// </summary>
    public static class IncidentType
    {
        public const int TRAFFIC_TRAFFIC_JAM_TYPE = (int)IncidentTypes.ConstructionType;

        public const int TRAFFIC_FUNNY_INCIDENT_TYPE = (int)IncidentTypes.EventType;

        public const int TRAFFIC_SEVERE_INCIDENT_TYPE = (int)IncidentTypes.AccidentType;
    }
}
