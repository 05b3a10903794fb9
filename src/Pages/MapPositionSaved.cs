/*
 * Holds a map center coordinate and zoom level as one value.
 */
using System.Device.Location;

namespace traffic4all.Pages
{
	public class MapPositionSaved
	{
		public GeoCoordinate Center;
		
		public double ZoomLevel;
	}
}
