/*
 * Remembers the map area whose incidents were last loaded and decides whether a newly viewed area
 * needs a fresh load.
 */
using System.Device.Location;
using Microsoft.Phone.Controls.Maps;

namespace traffic4all.Dorvadex.Common
{
    public class MapTile
    {
        public MapTile()
        {
            rect = new LocationRect();
        }
        public LocationRect rect { get; set; }

        public static double FACTOR = 1.5;
        public bool needsNewIncidents(LocationRect newRect)
        {

            if (rect == null)
            {
                return true;
            }
            else
            {
                // A center at 0,0 counts as never set; rect is cleared so every later call returns
                // true at once.
                if (rect.Center.Latitude == 0 && rect.Center.Longitude == 0)
                {
                    rect = null;
                    return true;
                }
                // Equal corners mean newRect lies wholly inside rect, so no reload is needed; a
                // view panned partly outside gives a smaller intersection and true.
                LocationRect intersection = newRect.Intersection(rect);
                if (intersection.Southeast == newRect.Southeast && intersection.Northwest == newRect.Northwest)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
    }
}
