/*
 * Keeps an in-memory store of user-generated incidents in two dictionaries keyed by incident id.
 * One holds items in the cleared or confirmed state. The other holds the rest, which loading
 * treats as owned by the current user. loadAllUgi rebuilds both from a saved list, saveChangedUgi
 * merges single updates by state and version, and the query methods return matches by map
 * rectangle or by distance. getAllUgi flattens both back into one list for saving, and it and
 * loadAllUgi drop items whose endTime is more than a day in the past. Only creation of the single
 * instance is locked; the dictionaries themselves are used without locking.
 */
using System;
using System.Collections.Generic;
using Microsoft.Phone.Controls.Maps;
using System.Device.Location;

namespace traffic4all.Dorvadex.Common
{
    public class UgiStoreManager2
    {
        static object syncObj = new object();

        /// <summary>
        /// Holds incidents in the cleared or confirmed state, keyed by incidentId. An id never sits
        /// in both dictionaries, because cleared and owned updates remove it from the other one and
        /// a confirm is dropped while the id is owned.
        /// </summary>
        private Dictionary<string, IncidentObject> m_markedUgi = new Dictionary<string, IncidentObject>();
        /// <summary>
        /// Holds every other incident; loadAllUgi stamps each of these with
        /// ugiIsOwnedByCurrentUser.
        /// </summary>
        private Dictionary<string, IncidentObject> m_ownedUgi = new Dictionary<string, IncidentObject>();

        /// <summary>
        /// Private, so Instance is the only way to reach the store.
        /// </summary>
        private UgiStoreManager2()
        {

        }

        private static UgiStoreManager2 instance = null;
        /// <summary>
        /// Returns the single store, created on first access; the inner null check stops two
        /// threads that both saw null from each creating one.
        /// </summary>
        public static UgiStoreManager2 Instance
        {
            get
            {
                // Double-checked locking.
                if (instance == null)
                {
                    lock (syncObj)
                    {
                        if (instance == null)
                        {
                            instance = new UgiStoreManager2();
                        }
                    }
                }
                return instance;
            }
        }


        /// <summary>
        /// Builds a new list with owned items first, then marked ones, skipping null values and
        /// anything whose endTime is not later than this moment one day ago. For example, an item
        /// that ended 20 hours ago is kept and one that ended 25 hours ago is dropped.
        /// </summary>
        public List<IncidentObject> getAllUgi()
        {
            //Merge all UGI objects into one array
            List<IncidentObject> ugiList = new List<IncidentObject>();
            foreach (var item in m_ownedUgi)
            {
                if (item.Value != null)
                {
                    bool hasNotExpired = item.Value.endTime > DateTime.Now.AddDays(-1);
                    if (hasNotExpired)
                    {
                        ugiList.Add(item.Value);
                    }
                }
            }

            foreach (var item in m_markedUgi)
            {
                if (item.Value != null)
                {
                    bool hasNotExpired = item.Value.endTime > DateTime.Now.AddDays(-1);
                    if (hasNotExpired)
                    {
                        ugiList.Add(item.Value);
                    }
                }
            }

            return ugiList;
        }

        /// <summary>
        /// Replaces the whole store from a saved list; a null list returns before the clears, so
        /// the current contents stay.
        /// </summary>
        public void loadAllUgi(List<IncidentObject> allUgi)
        {
            if (null == (allUgi))
            {
                return;
            }

            m_ownedUgi.Clear();
            m_markedUgi.Clear();

            foreach (var item in allUgi)
            {
                if (item != null)
                {
                    bool hasNotExpired = item.endTime > DateTime.Now.AddDays(-1);
                    if (hasNotExpired)
                    {
                        // Cleared and confirmed items keep their state in the marked store; any
                        // other state is overwritten with owned, so a saved none-state item comes
                        // back as owned.
                        if ((UGIStates.ugiIsClearedState == item.ugiStates) || (UGIStates.ugiIsConfirmedState == item.ugiStates))
                        {
                            // Add throws ArgumentException if the list holds the same incidentId
                            // twice, leaving the store partly filled.
                            m_markedUgi.Add(item.incidentId, item);
                        }
                        else
                        {
                            item.ugiStates = UGIStates.ugiIsOwnedByCurrentUser;
                            m_ownedUgi.Add(item.incidentId, item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns marked items lying inside rect; each point is wrapped in a box 0.00001 wide and
        /// high so Intersects can test it. The dictionary is new but holds the stored objects
        /// themselves.
        /// </summary>
        public Dictionary<string, IncidentObject> getChangedObjList(LocationRect rect)
        {
            Dictionary<string, IncidentObject> list = new Dictionary<string, IncidentObject>();
            foreach (var item in m_markedUgi.Values)
            {
                if (rect.Intersects(new LocationRect(item.coordinate, 0.00001, 0.00001)))
                {
                    list.Add(item.incidentId, item);
                }
            }
            return list;
        }

        /// <summary>
        /// Same rectangle test as the marked version, over owned items.
        /// </summary>
        public Dictionary<string, IncidentObject> getNewObjList(LocationRect rect)
        {
            Dictionary<string, IncidentObject> list = new Dictionary<string, IncidentObject>();
            foreach (var item in m_ownedUgi.Values)
            {
                if (rect.Intersects(new LocationRect(item.coordinate, 0.00001, 0.00001)))
                {
                    list.Add(item.incidentId, item);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns owned items within radiusInMeters of coord with a 5% margin, so a 200 m radius
        /// accepts items up to 210 m away. A non-positive radius or null coord gives an empty
        /// dictionary.
        /// </summary>
        public Dictionary<string, IncidentObject> getNewObjList(GeoCoordinate coord, double radiusInMeters)
        {
            Dictionary<string, IncidentObject> list = new Dictionary<string, IncidentObject>();

            if ((0 >= radiusInMeters) || (null == coord))
            {
                return list;
            }

            foreach (var item in m_ownedUgi.Values)
            {
                if (coord.GetDistanceTo(item.coordinate) <= (radiusInMeters * 1.05))
                {
                    list.Add(item.incidentId, item);
                }
            }
            return list;
        }

        /// <summary>
        /// Same 5% distance margin, applied to marked items.
        /// </summary>
        public Dictionary<string, IncidentObject> getChangedObjList(GeoCoordinate coord, double radiusInMeters)
        {
            Dictionary<string, IncidentObject> list = new Dictionary<string, IncidentObject>();
            foreach (var item in m_markedUgi.Values)
            {
                if (coord.GetDistanceTo(item.coordinate) <= (radiusInMeters * 1.05))
                {
                    list.Add(item.incidentId, item);
                }
            }
            return list;
        }

        /// <summary>
        /// Merges one updated incident, choosing by the requested state and comparing
        /// incidentVersion with any stored copy. The requested state is written onto newObj before
        /// any check, so it is set even when the update is then ignored.
        /// </summary>
        public void saveChangedUgi(IncidentObject newObj, UGIStates ugiState)
        {
            if (newObj == null || newObj.incidentId == null)
            {
                return;
            }

            var currentUgiState = ugiState;
            newObj.ugiStates = currentUgiState;

            IncidentObject changedInStore = null;
            IncidentObject newInStore = null;
            // Cleared wins over everything: the item leaves the owned store and replaces any
            // marked copy regardless of version.
            if (UGIStates.ugiIsClearedState == currentUgiState)
            {
                m_ownedUgi.Remove(newObj.incidentId);
                m_markedUgi[newObj.incidentId] = newObj;
                return;
            }

            m_markedUgi.TryGetValue(newObj.incidentId, out changedInStore);
            // A stored cleared item is final; no later non-cleared update replaces it.
            if ((changedInStore != null) && UGIStates.ugiIsClearedState == changedInStore.ugiStates)
            {
                return;
            }

            m_ownedUgi.TryGetValue(newObj.incidentId, out newInStore);

            // A confirm is dropped when the item is owned, or when the marked copy has a higher
            // version; equal versions replace. With stored version 4, incoming 3 is ignored while
            // 4 or 5 is stored.
            if (UGIStates.ugiIsConfirmedState == currentUgiState)
            {
                if (newInStore != null)
                {
                    return;
                }

                if ((changedInStore != null) && changedInStore.incidentVersion > (newObj.incidentVersion))
                {
                    return;
                }

                m_markedUgi[newObj.incidentId] = newObj;
                return;
            }

            // A none-state update only refreshes an item already stored with a version no newer,
            // and it keeps that stored state; the marked copy is checked first. With no stored
            // copy, or only newer ones, nothing is saved.
            if (UGIStates.ugiNoneState == currentUgiState)
            {
                if ((changedInStore != null) && changedInStore.incidentVersion <= (newObj.incidentVersion))
                {
                    newObj.ugiStates = changedInStore.ugiStates;
                    m_markedUgi[newObj.incidentId] = newObj;
                    return;
                }
                else if ((newInStore != null) && newInStore.incidentVersion <= (newObj.incidentVersion))
                {
                    newObj.ugiStates = newInStore.ugiStates;
                    m_ownedUgi[newObj.incidentId] = newObj;
                    return;
                }
            }
            else if (UGIStates.ugiIsOwnedByCurrentUser == currentUgiState)
            {
                // An owned update always lands in the owned store and leaves the marked one; it
                // adopts the stored owned state only when that copy is not newer.
                if ((newInStore != null) && newInStore.incidentVersion <= (newObj.incidentVersion))
                {
                    newObj.ugiStates = newInStore.ugiStates;
                }
                m_markedUgi.Remove(newObj.incidentId);
                m_ownedUgi[newObj.incidentId] = newObj;
            }
        }

        /// <summary>
        /// Looks in the owned store first, then the marked one; a null id or no match gives null.
        /// </summary>
        public IncidentObject findUgi(string id)
        {
            if (null == id)
            {
                return null;
            }

            IncidentObject obj = null;
            m_ownedUgi.TryGetValue(id, out obj);
            if (null == obj)
            {
                m_markedUgi.TryGetValue(id, out obj);
            }

            return obj;
        }
    }
}
