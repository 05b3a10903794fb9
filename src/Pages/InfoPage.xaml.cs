/*
 * Code-behind for an information page. The constructor fills its text blocks with fixed product,
 * version and credits text plus localized map and powered-by labels, and a button sends the
 * default log file.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Resources;
using Microsoft.Phone.Controls;
using traffic4all.DebugCode;
using traffic4all.Dorvadex;

namespace traffic4all.Pages
{
    public partial class InfoPage : PhoneApplicationPage
    {
        public InfoPage()
        {
            InitializeComponent();

            this.RES_TEXT_PRODUCT_INFO.Text = "Product Information and Copyright:";
            this.RES_TEXT_VERSION_COPYRIGHT.Text = "traffic4all\nVersion 1.1\n\nDORVARIA GmbH";
            // These two labels come from StringResource, unlike the fixed texts around them.
            this.RES_TEXT_MAP.Text = StringResource.TXT_MAP_SETTINGS;
            this.RES_TEXT_POWEREDBY.Text = StringResource.TXT_POWERED_BY;
            //Credits text should not be localized!
            this.RES_TEXT_CREDITS.Text = "Credits:\nAnna B, Boris C, Clara D, Dario E, Elena F, Felix H, Greta J, Hugo K.";
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Creates a fresh sender for each click; nothing here waits for the result of sending or
        /// checks it.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            DummyWebSender webSender = new DummyWebSender();
            // Sends the default log file through DummyWebSender.
            webSender.SendLogs(FileLoger.DefaultLogFile);
        }
    }
}
