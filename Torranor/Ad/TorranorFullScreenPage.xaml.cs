using System;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace Torranor.Ad
{
    /// <summary>The page a tapped Torranor ad opens: the ad's url in a WebBrowser.</summary>
    public partial class TorranorFullScreenPage : PhoneApplicationPage
    {
        public TorranorFullScreenPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The caller must supply an absolute url under the "url" query key; a missing key
            // throws here.
            Browser.Navigate(new Uri(NavigationContext.QueryString["url"], UriKind.Absolute));
        }
    }
}
