/*
 * Page that loads its XAML layout, then shows the privacy text resource.
 */
using Microsoft.Phone.Controls;

namespace traffic4all.Pages
{
    public partial class PrivacyPage : PhoneApplicationPage
    {
        // Constructor
        public PrivacyPage()
        {
            InitializeComponent();
            privacyTextBlock.Text = StringResource.TXT_PRIVACY_T4A;
        }
    }
}
