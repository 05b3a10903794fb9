using System;
using System.Linq;
using System.Windows.Controls;

namespace traffic4all.Dorvadex.Common
{
    /// <summary>
    ///This Enum is used in order to save incident
    ///status types identified by server.
    ///This is used mainly for accident pin description display. 
    /// </summary>
    public enum UGIStates
    {
        ugiIsConfirmedState = 0x0001,
        ugiIsClearedState = 0x0002,
        ugiIsOwnedByCurrentUser = 0x0003,
        ugiNoneState = 0x0004
    }

    /// <summary>
    /// Location state for ugi updates
    /// </summary>
    public enum UserLocationForUGIState
    {
        UserLocationIsNotDefined = 1,
        UserLocationIsNotCloseEnought = 2,
        UserLocationIsNormal = 3
    }

    /// <summary>
    ///Order of incident according to priority - accident, construction, event etc. 
    /// </summary>
    public enum IncidentOrder
    {
        ConstructionType = 2,
        EventType = 3,
        AccidentType = 1,
        TrafficWrongColor = 4,
        IncidentTypeCount = 4
    }

    /// <summary>
    ///incidents types
    ///Incident Types (important) as defined by dorvadex
    ///written inside XML message that is sent to server
    /// </summary>
    public enum IncidentTypes
    {
        IncidentTypeNone = 0,
        ConstructionType = 1,
        EventType = 2,
        AccidentType = 4,
        TrafficWrongColor = 1234567890,
        GroupType = 5,
        IncidentTypeCount = 5
    }

    /// <summary>
    ///Incident codes
    ///Incident codes which are build into XML message obtained from server 
    /// </summary>
    public enum IncidentCode
    {
        AccidentCode = 201,
        ConstructionCode = 701,
        EventCode = 1501,
        TrafficWrongColor = 1234567890,
        IncidentCodeCount = 4
    }
}
