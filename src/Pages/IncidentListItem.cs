using System.Device.Location;
using System.Windows.Media;

using traffic4all.Dorvadex.Common;

namespace traffic4all.Pages
{
	/// <summary>
	/// One incident as shown in the incident list and as a pin on the maps; the xaml templates bind
	/// to these properties.
	/// </summary>
	public class IncidentListItem
	{
		public IncidentObject obj { get; set; }
		public string shortDesc { get; set; }
		public string firstLine { get; set; }
		public string secondLine { get; set; }
		public string thirdLine { get; set; }
		public string errorMsg { get; set; }
		public double Distance { get; set; }
		public GeoCoordinate Position { get; set; }
		public ImageSource IconPath1 { get; set; }
		public string NumberString { get; set; }
		public string FontSizeString { get; set; }

		/// <summary>
		/// Orders by distance, nearest first.
		/// </summary>
		public static int CompareByDistance(IncidentListItem x, IncidentListItem y)
		{
			return x.Distance.CompareTo(y.Distance);
		}
	}
}
