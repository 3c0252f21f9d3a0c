/*
 * On a fresh navigation the page reads the Action query value and runs it: it opens connection
 * settings for airplane mode, Wi-Fi, cellular or Bluetooth, opens the location settings page,
 * stops music or refreshes the battery tile. Back and forward navigations return early, so coming
 * back to the page does not repeat the action.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Windows.System;
using WP8_Battery.Resources;

namespace WP8_Battery
{
    /// <summary>
    /// The page of the quick-action tiles: does the tile's Action.
    /// </summary>
    public partial class FunctionPage : PhoneApplicationPage
    {
        public FunctionPage()
        {
            InitializeComponent();
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (e.NavigationMode != NavigationMode.New)
                return;

            string action = string.Empty;
            // A missing Action leaves null, which matches no case, so the page does nothing.
            NavigationContext.QueryString.TryGetValue("Action", out action);
            switch (action)
            {
                case "Airplane":
                    ShowConnectionSettings(ConnectionSettingsType.AirplaneMode);
                    break;
                case "Wifi":
                    ShowConnectionSettings(ConnectionSettingsType.WiFi);
                    break;
                case "Cellular":
                    ShowConnectionSettings(ConnectionSettingsType.Cellular);
                    break;
                case "BlueTooth":
                    ShowConnectionSettings(ConnectionSettingsType.Bluetooth);
                    break;
                case "Location":
                    await Launcher.LaunchUriAsync(new Uri("ms-settings-location:"));
                    break;
                // Plays a bundled track and stops it at once, leaving the player stopped on this
                // app's song; FrameworkDispatcher.Update must run before XNA media calls made
                // outside an XNA game loop.
                case "StopMusic":
                    MediaPlayer.Stop();
                    Song mysong = Song.FromUri("MusicStop", new Uri("Music/Background.mp3", UriKind.Relative));
                    FrameworkDispatcher.Update();
                    MediaPlayer.Play(mysong);
                    MediaPlayer.Stop();
                    MessageBox.Show(AppResources.MusicStopMessage, AppResources.MusicStopTitle, MessageBoxButton.OK);
                    break;
                case "FastRefresh":
                    // The same static tile refresh that the scheduled agent runs.
                    MainPage.UpdateTile();
                    break;
            }
        }

        private void ShowConnectionSettings(ConnectionSettingsType type)
        {
            ConnectionSettingsTask settingsTask = new ConnectionSettingsTask();
            settingsTask.ConnectionSettingsType = type;
            settingsTask.Show();
        }
    }
}
