/*
 * Holds one shared IncidentObject together with an updated flag, reached through a lazily created
 * Instance so different parts of the app read and write the same incident.
 */
using System;
using System.Device.Location;

namespace traffic4all.Dorvadex.Common
{
    public class DetailedObjectAttributtes
    {
        private static DetailedObjectAttributtes instance;

        public IncidentObject Obj { get; set; }

        public Boolean bUpdated { get; set; }

        public DetailedObjectAttributtes()
        {
            Obj = null;
            bUpdated = false;
        }

        private static object syncObj = new object();

        public static DetailedObjectAttributtes Instance
        {
            get
            {

                if (instance == null)
                {
                    lock (syncObj)
                    {
                        // The second null check inside the lock stops two threads that both passed
                        // the first check from each creating an instance.
                        if (instance == null)
                        {
                            instance = new DetailedObjectAttributtes();
                        }
                    }
                }
                return instance;

            }
        }
    }
}
