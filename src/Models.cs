using System.Collections.Generic;
using System.Windows.Media;
using traffic4all.Dorvadex.Common;

namespace traffic4all
{
    /// <summary>
    /// List item without details text
    /// </summary>
    public class MNListItemString
    {
        public string Text1 { get; set; }
    }

    /// <summary>
    /// A simple list item with a line of details text.
    /// Used for all lists anyways
    /// </summary>
    public class MNListItem4String1ImageSource
    {
        /// <summary>
        /// The meaning of each field depends on which list binds it.
        /// </summary>
        public string Text1 { get; set; }
        public string Text2 { get; set; }
        public string Text3 { get; set; }
        public string Text4 { get; set; }
        public ImageSource IconPath1 { get; set; }
    }
}
