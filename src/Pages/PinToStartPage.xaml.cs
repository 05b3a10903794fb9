using System;
using System.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace traffic4all.Pages
{
    public partial class PinToStartPage : PhoneApplicationPage
    {
        public PinToStartPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates the secondary tile that MainPage's DoSnapshot asked for: sTilePage is the tile's own link, jpgPath
        /// the map snapshot and jpgPathApp the app icon, both in isolated storage. A tile with the same link is not
        /// created twice. Then the page goes back to the map.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            string sTilePage = NavigationContext.QueryString["sTilePage"];
            if (ShellTile.ActiveTiles.FirstOrDefault(t => t.NavigationUri.ToString() == sTilePage) == null)
            {
                ShellTile.Create(new Uri(sTilePage, UriKind.Relative), new StandardTileData
                {
                    BackgroundImage = new Uri("isostore:/" + NavigationContext.QueryString["jpgPath"], UriKind.Absolute),
                    BackBackgroundImage = new Uri("isostore:/" + NavigationContext.QueryString["jpgPathApp"], UriKind.Absolute)
                });
            }
            NavigationService.GoBack();
        }
    }
}
