/*
 * Keeps two in-memory lists of IncidentObject entries, a stored list and a grading list, behind
 * one lazily created shared instance. Lookups scan a list for the first entry whose incidentId
 * equals the given string. The add, remove and update methods edit the stored list in place and
 * then pass that same list to saveUGIs, which rebuilds it from a copy. The getters hand out the
 * live lists, so a caller's edits show up in every later lookup.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace traffic4all.Dorvadex.Common
{
    public class UGIStoreManager
    {
        /// <summary>
        /// Filled only through saveGradingUGI and saveGradingUGIs, so getUGIById and
        /// isUGICreatedBycurrentUser never see these entries.
        /// </summary>
        List<IncidentObject> m_GradingUGIS;

        List<IncidentObject> m_StoredIncidents;

        public UGIStoreManager() {

            // The fields have no initializers, so both checks are true here and every instance
            // starts with two empty lists.
            if (m_GradingUGIS == null)
            {
                m_GradingUGIS = new List<IncidentObject>();
            }
            if (m_StoredIncidents == null)
            {
                m_StoredIncidents = new List<IncidentObject>();
            }
        }

        private static object syncObj = new object();
        static UGIStoreManager instance = null;
        /// <summary>
        /// Double-checked locking: the outer check skips the lock once the instance exists, and the
        /// inner check keeps two threads that both saw null from each creating one. The lock covers
        /// only creation, not the list methods.
        /// </summary>
        public static UGIStoreManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncObj)
                    {
                        if (instance == null)
                        {
                            instance = new UGIStoreManager();
                        }
                    }
                }
                return instance;
            }
        }

        public bool isUGICreatedBycurrentUser(string incId ) {

           
                if (getUGIById(incId) == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            
        }

        /// <summary>
        /// Linear scan that returns the first match. String == compares by value, so a null incId
        /// matches an entry whose incidentId is also null.
        /// </summary>
        public IncidentObject getUGIById(string incId) {

            for (int i = 0; i < m_StoredIncidents.Count; i++)
            {
                if (m_StoredIncidents[i].incidentId == incId)
                {
                    return m_StoredIncidents[i];
                }
            }
            return null;
        
        }

        public void saveUGI(IncidentObject ugi) {
            getAllUGIs();
            // Appends without checking the id, so saving the same incidentId twice leaves two
            // entries, and getUGIById returns the earlier one.
            m_StoredIncidents.Add(ugi);
            saveUGIs(m_StoredIncidents);
        }
        public void removeUGIByIncidentId(string IncId) {

            getAllUGIs();
            for (int i = 0; i < m_StoredIncidents.Count; i++)
            {
                if (m_StoredIncidents[i].incidentId == IncId)
                {
                     m_StoredIncidents.RemoveAt(i);
                     // Steps back so the entry that shifted into slot i is also checked, and every
                     // entry with the id goes: [x, x, y] becomes [y].
                     i--;
                }
            }
            saveUGIs(m_StoredIncidents);
        
        }
        public void updateUGI(IncidentObject ugi) {

            getAllUGIs();
            for (int i = 0; i < m_StoredIncidents.Count; i++)
            {
                // A match is removed and ugi is appended, which changes the order. For [A(x),
                // B(y)] updated with A'(x): A' is met again at the end and re-appended, giving [B,
                // A']. If no id matches, ugi is not added.
                if (m_StoredIncidents[i].incidentId == ugi.incidentId)
                {
                    m_StoredIncidents.RemoveAt(i);
                    m_StoredIncidents.Add(ugi);
                }
            }
            saveUGIs(m_StoredIncidents);
        }

        /// <summary>
        /// Returns the live list rather than a copy, as does getAllUGIsForStore.
        /// </summary>
        public List<IncidentObject> getAllUGIs()
        {

            return m_StoredIncidents;
        }
        public void saveUGIs(List<IncidentObject> UGIlist)
        {

            // The copy must come first because callers pass m_StoredIncidents itself, and clearing
            // first would empty the source and leave the store empty.
            List<IncidentObject> objects = new List<IncidentObject>();

            for (int i = 0; i < UGIlist.Count; i++)
            {

                objects.Add(UGIlist[i]);
            }
           

            m_StoredIncidents.Clear();
            for (int i = 0; i < objects.Count; i++)
            {

                m_StoredIncidents.Add(objects[i]);
            }

            objects.Clear();
        }


        public List<IncidentObject> getAllGradingUGIs()
        {

            return m_GradingUGIS;
        }

        public void saveGradingUGIs(List<IncidentObject> UGIlist)
        {

            // Same copy-then-clear order as saveUGIs, since saveGradingUGI passes m_GradingUGIS
            // itself.
            List<IncidentObject> objects = new List<IncidentObject>();

            
            for (int i = 0; i < UGIlist.Count; i++)
            {

                objects.Add(UGIlist[i]);
            }


            m_GradingUGIS.Clear();
            for (int i = 0; i < objects.Count; i++)
            {

                m_GradingUGIS.Add(objects[i]);
            }

            objects.Clear();
        }

        public IncidentObject getGradingUGIById(string incId)
        {

            for (int i = 0; i < m_GradingUGIS.Count; i++)
            {
                if (m_GradingUGIS[i].incidentId == incId)
                {
                    return m_GradingUGIS[i];
                }
            }
            return null;

        }

        public void saveGradingUGI(IncidentObject ugi)
        {
            getAllGradingUGIs();
            m_GradingUGIS.Add(ugi);
            saveGradingUGIs(m_GradingUGIS);
        }

        public List<IncidentObject> getAllUGIsForStore()
        {

            return m_StoredIncidents;
        }
        public void saveUGIsToStore()
        {


        }


        public void getUGIByIdFromStore(string IncId, string storeName)
        {



        }
    }
}
