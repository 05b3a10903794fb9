/*
 * Page that opens the Marketplace detail view for one of two applications when the user taps one
 * of its elements. m_bEnableTapEvent is set on each navigation to the page and cleared by
 * whichever tap handler runs first, so only one tap per visit launches a task.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace traffic4all.Pages
{
    public partial class MarketplaceLink : PhoneApplicationPage
    {
        /// <summary>
        /// Starts false so taps arriving before OnNavigatedTo do nothing.
        /// </summary>
        private bool    m_bEnableTapEvent = false;

        public MarketplaceLink()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            m_bEnableTapEvent = true;
        }

        private void tapUSA(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (m_bEnableTapEvent == true)
            {
                MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();

                marketplaceDetailTask.ContentIdentifier = "f7a3b10b-302f-49b2-92ae-b77a7392789e";
                marketplaceDetailTask.ContentType = MarketplaceContentType.Applications;

                // Show is queued through the dispatcher, so it runs after this handler returns and
                // the flag has already been cleared.
                base.Dispatcher.BeginInvoke(new Action(() =>
                {
                    marketplaceDetailTask.Show();
                }));

                m_bEnableTapEvent = false;
            }
        } // tapUSA

        private void tapEurope(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (m_bEnableTapEvent == true)
            {
                MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();

                // Same flow as tapUSA, differing only in the content identifier.
                marketplaceDetailTask.ContentIdentifier = "da8734ed-666a-4227-81ea-8fc937752d98";
                marketplaceDetailTask.ContentType = MarketplaceContentType.Applications;

                base.Dispatcher.BeginInvoke(new Action(() =>
                {
                    marketplaceDetailTask.Show();
                }));

                m_bEnableTapEvent = false;
            }
        } // tapEurope

    } // class MarketplaceLink
} // namespace traffic4all.Pages
