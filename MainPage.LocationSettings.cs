/*
 * Sends the user to the phone's system location settings page when the location button is clicked.
 */
using Microsoft.Phone.Controls;
using System;
using Windows.System;

namespace WP8_Battery
{
    public partial class MainPage : PhoneApplicationPage
    {
        private async void Button_Location_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The ms-settings-location: scheme asks the OS to open its location settings page.
            await Launcher.LaunchUriAsync(new Uri("ms-settings-location:"));
        }
    }
}
