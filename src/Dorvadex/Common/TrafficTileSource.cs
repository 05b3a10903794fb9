namespace traffic4all.Dorvadex.Common
{
    /// <summary>
    /// Limits of the traffic map view: the zoom levels the map may take, and the latitude span (in
    /// degrees) a shown area may have. Both keep the view within the rows of ZoomManager's table
    /// that fetch traffic pins.
    /// </summary>
    public class TrafficTileSource
    {
        public static double MAX_ZOOM = 17;

        public static double MIN_ZOOM = 8;

        public static double MAX_LAT_DIFF = 2.0;

        public static double MIN_LAT_DIFF = 0.01;
    }
}
