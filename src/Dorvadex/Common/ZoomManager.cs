/*
 * Keeps a fixed table of thirteen zoom steps and the one currently chosen, shared through a lazily
 * created singleton. Each step pairs a latitude span in degrees with drawing and fetch settings.
 * SetZoomLevel picks a step either by a clamped index or by comparing the visible area's height
 * with the spans. Both overloads update CurrentZoomLevel and return it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Phone.Controls.Maps;

namespace traffic4all.Dorvadex.Common
{
    /// <summary>
    /// Settings for one zoom step; Index equals the step's position in the ZoomManager table.
    /// </summary>
    public class ZoomLevelObject
    {
        public double LatitudeDelta { get; set; }
        public int PenWidth { get; set; }
        public String FrcLevel { get; set; }
        public bool GetTrafficPins { get; set; }
        public bool GetTrafficTiles { get; set; }
        public int Index { get; set; }

        public ZoomLevelObject(int index, double latitudeDelta, String frcLevel, int penWidth, bool getTrafficPins, bool getTrafficTiles)
        {
            Index = index;
            LatitudeDelta = latitudeDelta;
            FrcLevel = frcLevel;
            PenWidth = penWidth;
            GetTrafficPins = getTrafficPins;
            GetTrafficTiles = getTrafficTiles;
        }
    }

    public class ZoomManager
    {
        private List<ZoomLevelObject> zoomLevels;
        private static object syncObj = new object();
        private static ZoomManager instance;
        public ZoomLevelObject CurrentZoomLevel { get; private set; }

        /// <summary>
        /// Spans fall from 70 degrees to 0, and SetZoomLevel(LocationRect, double) relies on this
        /// order to stop at the first span smaller than the view. The last step's 0 span catches
        /// any positive height. The starting step is index 11.
        /// </summary>
        private ZoomManager()
        {
            int index = 0;
            zoomLevels = new List<ZoomLevelObject>();
            zoomLevels.Add(new ZoomLevelObject(index++, 70.0,    "1",       4,  false,  false));
            zoomLevels.Add(new ZoomLevelObject(index++, 18.0,    "1",       3,  false,  true));
            zoomLevels.Add(new ZoomLevelObject(index++, 16.5,    "1",       4,  false,  true));
            zoomLevels.Add(new ZoomLevelObject(index++, 4.0,     "1",       5,  false,  true));
            zoomLevels.Add(new ZoomLevelObject(index++, 2.0,     "1",       6,  true,   true));
            zoomLevels.Add(new ZoomLevelObject(index++, 0.88,    "1",       6,  true,   true));
            zoomLevels.Add(new ZoomLevelObject(index++, 0.44,    "1,2",     6,  true,   true));
            zoomLevels.Add(new ZoomLevelObject(index++, 0.25,    "1,2",     7,  true,   true));
            zoomLevels.Add(new ZoomLevelObject(index++, 0.12,    "1,2",     7,  true,   true));
            zoomLevels.Add(new ZoomLevelObject(index++, 0.05,    "1,2,3",   8,  true,   true));
            zoomLevels.Add(new ZoomLevelObject(index++, 0.02,    "1,2,3",   13, true,   true));
            zoomLevels.Add(new ZoomLevelObject(index++, 0.0025,  "1,2,3,4,5",  14, true,   true));
            zoomLevels.Add(new ZoomLevelObject(index++, 0.0,     "1,2,3,4,5",  14, false,  false));

            this.CurrentZoomLevel = this.zoomLevels[11];
        }

        /// <summary>
        /// Out-of-range indexes are clamped: 20 selects step 12 and -3 selects step 0.
        /// </summary>
        public ZoomLevelObject SetZoomLevel(int level)
        {
            if (level >= zoomLevels.Count)
            {
                level = (zoomLevels.Count - 1);
            }
            if (level < 0)
            {
                level = 0;
            }

            this.CurrentZoomLevel = zoomLevels[level];
            return CurrentZoomLevel;
        }


        /// <summary>
        /// Scales the area's height in degrees to what it would be on a 600-pixel-high view, then
        /// picks the first step whose span it exceeds. Example: 0.1 degrees on 800 pixels gives
        /// 0.075, which passes 0.12 and stops at 0.05, index 9. A height of zero or less uses the
        /// raw degrees, and a box height of zero or less reaches the last step.
        /// </summary>
        public ZoomLevelObject SetZoomLevel(LocationRect area, double height)
        {
            ZoomLevelObject zoomLevel = null;

            double boxHeight = area.Height;
            if (height > 0)
            {
                boxHeight = (600 * area.Height) / height;
            }
            

            foreach (ZoomLevelObject item in zoomLevels)
            {
                zoomLevel = item;
                if (boxHeight > item.LatitudeDelta)
                {
                    break;
                }
            }


            this.CurrentZoomLevel = zoomLevel;
            return CurrentZoomLevel;
        }

        public static ZoomManager Instance
        {
            get
            {
                if (instance == null)
                {
                    // The second null check inside the lock makes sure concurrent first calls
                    // build only one instance.
                    lock (syncObj)
                    {
                        if (instance == null)
                        {
                            instance = new ZoomManager();
                        }
                    }
                }
                return instance;
            }

        }

    }

}
