/*
 * Observable collection of incident list items that bound views can track.
 */
using System.Collections.ObjectModel;

using traffic4all.Dorvadex.Common;

namespace traffic4all.Pages
{
	public class MapIncidentsList : ObservableCollection<IncidentListItem>
	{
		public MapIncidentsList()
		{
		}
	}
}
