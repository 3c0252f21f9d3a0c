/*
 * Wires the main page's controls, storyboards and static events to their handlers, and implements
 * a group of those handlers: the location and Bluetooth status indicators, the first-load start
 * sequence, navigation to the tips pages, a purchase prompt and the toggling of pinned
 * quick-action tiles. MainPage_Loaded calls RegEvents before it starts any storyboard, so
 * completion handlers are attached in time, and UnRegEvents removes the same subscriptions with
 * -=. The status handlers paint a button green when a feature is on and red when it is off, using
 * one colour pair throughout. Each Add...Tile method is a toggle keyed on the Action query string
 * of the tile's navigation URI. If no matching tile exists it creates one pointing at
 * FunctionPage.xaml; if one exists it deletes it and shows a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Resources;
using Microsoft.Devices;
using Windows.Devices.Geolocation;
using HelperLibrary;
using System.IO.IsolatedStorage;
using Battery.Utility;
using Windows.Storage;


namespace WP8_Battery
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Reacts to the first status report only: every case unsubscribes this handler, so later
        /// status changes are ignored until it is attached again. Disabled, NotAvailable and
        /// NotInitialized paint Button_Location red and clear IsLocationEnable. Initializing,
        /// NoData and Ready paint it green and set the flag. The colour change goes through
        /// Dispatcher.BeginInvoke because Geolocator raises StatusChanged off the UI thread.
        /// IsLocationEnable is set directly on the calling thread, so the flag can change before
        /// the button does.
        /// </summary>
        void geolocator_StatusChanged(Geolocator sender, StatusChangedEventArgs args)
        {
            switch (args.Status)
            {
                case PositionStatus.Disabled:
                    // the application does not have the right capability or the location master switch is off
                    Dispatcher.BeginInvoke(() =>
                        {
                            // ARGB 255,229,20,0 is the "off" colour, also used for
                            // Button_BlueTooth below.
                            Button_Location.Background = new SolidColorBrush(Color.FromArgb(255, 229, 20, 0));
                        });
                    IsLocationEnable = false;
                    geolocator.StatusChanged -= geolocator_StatusChanged;
                    break;
                case PositionStatus.Initializing:
                    // the geolocator started the tracking operation
                    Dispatcher.BeginInvoke(() =>
                    {
                        Button_Location.Background = new SolidColorBrush(Color.FromArgb(255, 51, 153, 51));
                    });
                    IsLocationEnable = true;
                    geolocator.StatusChanged -= geolocator_StatusChanged;
                    break;
                // NoData still counts as enabled: the service is switched on even though no
                // position was obtained.
                case PositionStatus.NoData:
                    // the location service was not able to acquire the location
                    Dispatcher.BeginInvoke(() =>
                    {
                        Button_Location.Background = new SolidColorBrush(Color.FromArgb(255, 51, 153, 51));
                    });
                    IsLocationEnable = true;
                    geolocator.StatusChanged -= geolocator_StatusChanged;
                    break;
                case PositionStatus.Ready:
                    // the location service is generating geopositions as specified by the tracking parameters
                    Dispatcher.BeginInvoke(() =>
                    {
                        Button_Location.Background = new SolidColorBrush(Color.FromArgb(255, 51, 153, 51));
                    });
                    IsLocationEnable = true;
                    geolocator.StatusChanged -= geolocator_StatusChanged;
                    break;
                case PositionStatus.NotAvailable:
                    // not used in WindowsPhone, Windows desktop uses this value to signal that there is no hardware capable to acquire location information
                    Dispatcher.BeginInvoke(() =>
                    {
                        Button_Location.Background = new SolidColorBrush(Color.FromArgb(255, 229, 20, 0));
                    });
                    IsLocationEnable = false;
                    geolocator.StatusChanged -= geolocator_StatusChanged;
                    break;
                case PositionStatus.NotInitialized:
                    // the initial state of the geolocator, once the tracking operation is stopped by the user the geolocator moves back to this state
                    Dispatcher.BeginInvoke(() =>
                    {
                        Button_Location.Background = new SolidColorBrush(Color.FromArgb(255, 229, 20, 0));
                    });
                    IsLocationEnable = false;
                    geolocator.StatusChanged -= geolocator_StatusChanged;
                    break;
            }
        }


        /// <summary>
        /// Queries the Bluetooth radio through the BlueTooth helper and paints Button_BlueTooth
        /// with the same green/red pair as the location handler (0x33,0x99,0x33 is 51,153,51 and
        /// 0xE5,0x14,0x00 is 229,20,0). As an async void method, its caller cannot await it or
        /// catch its exceptions, and the colour is applied only after the await completes.
        /// </summary>
        async void ConfirmBlueToothStatus()
        {
            bool btEnabled = await BlueTooth.IsBtPoweredOnAsync();
            if (btEnabled == true)
            {
                Button_BlueTooth.Background = new SolidColorBrush(Color.FromArgb(255, 0x33, 0x99, 0x33));
            }
            else
            {
                Button_BlueTooth.Background = new SolidColorBrush(Color.FromArgb(255, 0xE5, 0x14, 0x00));
            }
        }

        /// <summary>
        /// Looks for paired Bluetooth peers. If at least one is found, it offers to pin the
        /// Bluetooth tile through ShellTileManager. If none are found, the method ends silently
        /// with no prompt.
        /// </summary>
        private async void FindPaired()
        {
            // The Bluetooth:Paired key on AlternateIdentities makes the following
            // FindAllPeersAsync search among paired Bluetooth devices.
            Windows.Networking.Proximity.PeerFinder.AlternateIdentities["Bluetooth:Paired"] = "";
            var peers = await Windows.Networking.Proximity.PeerFinder.FindAllPeersAsync();
            if (peers.Count > 0)
            {
                // MBOption starts as None and is replaced by the user's choice. Only OK creates
                // the tile; Cancel leaves everything unchanged.
                MessageBoxResult MBOption = MessageBoxResult.None;
                MBOption = MessageBox.Show("1780f757d232a13343b24c482fdb092e", "Connect BT", MessageBoxButton.OKCancel);
                if (MBOption == MessageBoxResult.OK)
                {
                    ShellTileManager.CreateBlueToothTile();
                }
            }
        }


        /// <summary>
        /// Runs on each Loaded event of the page. RegEvents comes first so that
        /// SB_MainAanimationFast.Completed is subscribed before that storyboard begins below.
        /// </summary>
        void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            RegEvents();
            //Add FirstStart logical
            if (App.IsFirstStart)
            {
                // When the start animation setting is on, only the fast animation starts here and
                // the ad branch is skipped entirely.
                if (App.BatterySettings.IsStartAnimationOpened)
                {
                    SB_MainAanimationFast.Begin();
                }
                else
                {
                    // Patrons, and users whose NumberOfStarts is 0 or 1, get the ad control
                    // removed from the layout tree. A non-patron with NumberOfStarts of 2 or more
                    // gets the ad rotation storyboard instead.
                    if (App.IsPatron || App.NumberOfStarts < 2)
                    {
                        LayoutRoot.Children.Remove(myADController);
                    }
                    else
                    {
                        SB_ADRotation.Begin();
                    }
                }
                // The profit-sharing invitation is independent of the animation/ad choice and can
                // follow either branch.
                if (App.BatterySettings.IsInviteOpenProfitSharing)
                {
                    InviteToProfitSharing();
                }
                // Cleared after the start logic so that a later Loaded event, such as returning
                // from another page, skips the animation, ad and invitation steps.
                App.IsFirstStart = false;
            }

            //检测捐助者
            SetPatron();


        }

        /// <summary>
        /// Subscribes every control, storyboard and static event this page handles. Subscriptions
        /// to static sources (Events, BatteryUtility.UpdateConfirm) keep this page referenced until
        /// UnRegEvents removes them. Each call adds another subscription, so RegEvents and
        /// UnRegEvents must stay paired or a handler runs once per extra call.
        /// </summary>
        private void RegEvents()
        {
            Button_BlueTooth.Click += Button_BlueTooth_Click;
            Button_Wifi.Click += Button_Wifi_Click;
            Button_Cellular.Click += Button_Cellular_Click;
            Button_StopMusic.Click += Button_StopMusic_Click;
            Button_Airplane.Click += Button_Airplane_Click;
            Button_Pin.Click += Button_Pin_Click;
            Button_Setting.Click += Button_Setting_Click;
            Button_Tools.Click += Button_Tools_Click;
            Button_Location.Click += Button_Location_Click;

            // These navigation controls use Tap, so their handlers take
            // System.Windows.Input.GestureEventArgs rather than RoutedEventArgs.
            Button_ToMore.Tap += Button_ToMore_Tap;
            Button_ToSave.Tap += Button_ToSave_Tap;
            Button_MoreBack.Tap += Button_MoreBack_Tap;
            Button_SaveBack.Tap += Button_SaveBack_Tap;
            Button_ToPatron.Tap += Button_ToPatron_Tap;

            Button_GotoStats.Tap += Button_GotoStats_Tap;
            Button_StatsBack.Tap += Button_StatsBack_Tap;

            Button_GotoTips.Tap += Button_GotoTips_Tap;
            Button_TipsBack.Tap += Button_TipsBack_Tap;


            // Both tap areas and both slide-in pages get drag handlers; only the pages also get
            // ManipulationStarted.
            Grid_TapArea_More.ManipulationDelta += Grid_TapArea_More_ManipulationDelta;
            Grid_TapArea_More.ManipulationCompleted += Grid_TapArea_More_ManipulationCompleted;

            Grid_Page_More.ManipulationDelta += Grid_Page_More_ManipulationDelta;
            Grid_Page_More.ManipulationCompleted += Grid_Page_More_ManipulationCompleted;
            Grid_Page_More.ManipulationStarted += Grid_Page_More_ManipulationStarted;


            Grid_TapArea_Save.ManipulationDelta += Grid_TapArea_Save_ManipulationDelta;
            Grid_TapArea_Save.ManipulationCompleted += Grid_TapArea_Save_ManipulationCompleted;

            Grid_Page_Save.ManipulationDelta += Grid_Page_Save_ManipulationDelta;
            Grid_Page_Save.ManipulationCompleted += Grid_Page_Save_ManipulationCompleted;
            Grid_Page_Save.ManipulationStarted += Grid_Page_Save_ManipulationStarted;

            // BackKeyPress is the page's own event, unlike the static Events sources that follow.
            BackKeyPress += MainPage_BackKeyPress;

            Events.ADsCloseed += Events_ADsCloseed;

            // Must be attached before MainPage_Loaded begins this storyboard, or its completion
            // would go unhandled.
            SB_MainAanimationFast.Completed += SB_MainAanimationFast_Completed;
            SB_ShowADController.Completed += SB_ShowADController_Completed;

            Button_RefreshBatteryLife.Click += Button_RefreshBatteryLife_Click;
            Button_RefreshBatteryStats.Click += Button_RefreshBatteryStats_Click;

            Button_PinLifeTile.Click += Button_PinLifeTile_Click;

            Button_FastPin_Wifi.Click += Button_FastPin_Wifi_Click;
            Button_FastPin_Cellular.Click += Button_FastPin_Cellular_Click;
            Button_FastPin_StopMusic.Click += Button_FastPin_StopMusic_Click;
            Button_FastPin_BlueTooth.Click += Button_FastPin_BlueTooth_Click;
            Button_FastPin_Airplane.Click += Button_FastPin_Airplane_Click;
            Button_FastPin_Location.Click += Button_FastPin_Location_Click;


            Button_Tips_PowerSaving.Click += Button_Tips_PowerSaving_Click;
            Button_Tips_Recharge.Click += Button_Tips_Recharge_Click;

            Grid_PowerSaving_Disabled.Tap += Grid_PowerSaving_Disabled_Tap;

            Events.UpdateSettingsReadCompleted += Events_UpdateSettingsReadCompleted;

            BatteryUtility.UpdateConfirm.HasNewUpdate += UpdateConfirm_HasNewUpdate;

            Path_LiveTileTipsTouch.Tap += Path_LiveTileTipsTouch_Tap;


        }

        /// <summary>
        /// Closes the live tile tip by running its closing storyboard; nothing else changes here.
        /// </summary>
        void Path_LiveTileTipsTouch_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            SB_LiveTileTipsClose.Begin();
        }
        /// <summary>
        /// Mirrors RegEvents with -=. When a subscription is added there, add its removal here;
        /// removing a handler that was never added does nothing.
        /// </summary>
        private void UnRegEvents()
        {
            Button_BlueTooth.Click -= Button_BlueTooth_Click;
            Button_Wifi.Click -= Button_Wifi_Click;
            Button_Cellular.Click -= Button_Cellular_Click;
            Button_StopMusic.Click -= Button_StopMusic_Click;
            Button_Airplane.Click -= Button_Airplane_Click;
            Button_Pin.Click -= Button_Pin_Click;
            Button_Setting.Click -= Button_Setting_Click;
            Button_Tools.Click -= Button_Tools_Click;
            Button_Location.Click -= Button_Location_Click;


            Button_ToMore.Tap -= Button_ToMore_Tap;
            Button_ToSave.Tap -= Button_ToSave_Tap;
            Button_MoreBack.Tap -= Button_MoreBack_Tap;
            Button_SaveBack.Tap -= Button_SaveBack_Tap;
            Button_ToPatron.Tap -= Button_ToPatron_Tap;

            Button_GotoStats.Tap -= Button_GotoStats_Tap;
            Button_StatsBack.Tap -= Button_StatsBack_Tap;

            Button_GotoTips.Tap -= Button_GotoTips_Tap;
            Button_TipsBack.Tap -= Button_TipsBack_Tap;


            Grid_TapArea_More.ManipulationDelta -= Grid_TapArea_More_ManipulationDelta;
            Grid_TapArea_More.ManipulationCompleted -= Grid_TapArea_More_ManipulationCompleted;

            Grid_Page_More.ManipulationDelta -= Grid_Page_More_ManipulationDelta;
            Grid_Page_More.ManipulationCompleted -= Grid_Page_More_ManipulationCompleted;
            Grid_Page_More.ManipulationStarted -= Grid_Page_More_ManipulationStarted;


            Grid_TapArea_Save.ManipulationDelta -= Grid_TapArea_Save_ManipulationDelta;
            Grid_TapArea_Save.ManipulationCompleted -= Grid_TapArea_Save_ManipulationCompleted;

            Grid_Page_Save.ManipulationDelta -= Grid_Page_Save_ManipulationDelta;
            Grid_Page_Save.ManipulationCompleted -= Grid_Page_Save_ManipulationCompleted;
            Grid_Page_Save.ManipulationStarted -= Grid_Page_Save_ManipulationStarted;

            BackKeyPress -= MainPage_BackKeyPress;

            Events.ADsCloseed -= Events_ADsCloseed;

            SB_MainAanimation.Completed -= SB_MainAanimation_Completed;
            SB_ShowADController.Completed -= SB_ShowADController_Completed;
            SB_MainAanimationFast.Completed -= SB_MainAanimationFast_Completed;

            Button_RefreshBatteryLife.Click -= Button_RefreshBatteryLife_Click;
            Button_RefreshBatteryStats.Click -= Button_RefreshBatteryStats_Click;

            Button_PinLifeTile.Click -= Button_PinLifeTile_Click;

            Button_FastPin_Wifi.Click -= Button_FastPin_Wifi_Click;
            Button_FastPin_Cellular.Click -= Button_FastPin_Cellular_Click;
            Button_FastPin_StopMusic.Click -= Button_FastPin_StopMusic_Click;
            Button_FastPin_BlueTooth.Click -= Button_FastPin_BlueTooth_Click;
            Button_FastPin_Airplane.Click -= Button_FastPin_Airplane_Click;
            Button_FastPin_Location.Click -= Button_FastPin_Location_Click;

            Button_Tips_PowerSaving.Click -= Button_Tips_PowerSaving_Click;
            Button_Tips_Recharge.Click -= Button_Tips_Recharge_Click;

            Grid_PowerSaving_Disabled.Tap -= Grid_PowerSaving_Disabled_Tap;

            Events.UpdateSettingsReadCompleted -= Events_UpdateSettingsReadCompleted;

            BatteryUtility.UpdateConfirm.HasNewUpdate -= UpdateConfirm_HasNewUpdate;

            Path_LiveTileTipsTouch.Tap -= Path_LiveTileTipsTouch_Tap;

        }

        /// <summary>
        /// Runs when the disabled power-saving area is tapped. OK leads to the patron page through
        /// GoToPatron. Cancel shows a second thank-you box only when the UI culture is English; in
        /// other cultures the prompt simply closes.
        /// </summary>
        void Grid_PowerSaving_Disabled_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var PurTitle = "";
            var PurMessage = "";

            // Both strings come from AppResources, so their text follows the app's localized
            // resources.
            PurTitle = WP8_Battery.Resources.AppResources.BuyingTipsTitle;
            PurMessage = WP8_Battery.Resources.AppResources.BuyingTipsMessage;

            MessageBoxResult MBRes = MessageBox.Show(PurMessage, PurTitle, MessageBoxButton.OKCancel);

            if (MBRes == MessageBoxResult.OK)
            {
                GoToPatron();
            }
            else
            {
                if (UICultureHelper.GetUICulture() == UICultureType.English)
                {
                    PurTitle = WP8_Battery.Resources.AppResources.BuyingTipsThanksTitle;
                    PurMessage = WP8_Battery.Resources.AppResources.BuyingTipsThanksMessage;

                    MessageBox.Show(PurMessage, PurTitle, MessageBoxButton.OK);
                }
            }
        }
        /// <summary>
        /// The leading slash with UriKind.Relative resolves the page from the application root.
        /// </summary>
        void Button_Tips_Recharge_Click(object sender, RoutedEventArgs e)
        {
            var destination = "/Tips-Recharge.xaml";
            this.NavigationService.Navigate(new Uri(destination, UriKind.Relative));
        }

        void Button_Tips_PowerSaving_Click(object sender, RoutedEventArgs e)
        {
            var destination = "/Tips-PowerSaving.xaml";
            this.NavigationService.Navigate(new Uri(destination, UriKind.Relative));
        }

        /// <summary>
        /// Shares GoToPatron with the OK branch of the power-saving purchase prompt.
        /// </summary>
        void Button_ToPatron_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            GoToPatron();
        }
        /// <summary>
        /// Each FastPin button delegates to its Add...Tile toggle, so a second press unpins the
        /// tile it created.
        /// </summary>
        void Button_FastPin_Airplane_Click(object sender, RoutedEventArgs e)
        {
            AddAirplaneTile();
        }
        void Button_FastPin_BlueTooth_Click(object sender, RoutedEventArgs e)
        {
            AddBlueToothTile();
        }
        void Button_FastPin_StopMusic_Click(object sender, RoutedEventArgs e)
        {
            AddStopMusicTile();
        }
        void Button_FastPin_Cellular_Click(object sender, RoutedEventArgs e)
        {
            AddCellularTile();
        }

        void Button_FastPin_Wifi_Click(object sender, RoutedEventArgs e)
        {
            AddWifiTile();
        }
        void Button_FastPin_Location_Click(object sender, RoutedEventArgs e)
        {
            AddLocationTile();
        }



        /// <summary>
        /// Pins or unpins the Airplane quick tile. SetFastTileBackgroundUri fills both image URIs
        /// for FastTileType.AirPlane before the lookup, even when the tile is about to be deleted.
        /// The existing tile is found by a substring match on its navigation URI, so
        /// Action=Airplane here must stay identical to the query string in the ShellTile.Create
        /// call below.
        /// </summary>
        private void AddAirplaneTile()
        {
            Uri backgroundUri;
            Uri smallBackgroundUri;
            SetFastTileBackgroundUri(FastTileType.AirPlane, out backgroundUri, out smallBackgroundUri);
            ShellTile existingTile = ShellTile.ActiveTiles.FirstOrDefault(
            x => x.NavigationUri.ToString().Contains("Action=Airplane"));

            if (existingTile == null)
            {
                // Only the title and the front images are set; the other flip tile properties are
                // left at their defaults.
                FlipTileData data = new FlipTileData()
                {
                    Title = WP8_Battery.Resources.AppResources.AirplaneForTile,
                    BackgroundImage = backgroundUri,
                    SmallBackgroundImage = smallBackgroundUri,

                };

                // The false argument creates the tile without wide-tile support.
                ShellTile.Create(new Uri("/FunctionPage.xaml?Action=Airplane", UriKind.Relative), data, false);

            }
            else
            {
                // The tile is deleted before the message box, so it is already gone when the user
                // reads the confirmation.
                existingTile.Delete();
                var Title = "";
                var Message = "";
                Title = WP8_Battery.Resources.AppResources.AirplaneForTileDeleteTitle;
                Message = WP8_Battery.Resources.AppResources.AirplaneForTileDeleteMessage;

                MessageBox.Show(Message, Title, MessageBoxButton.OK);
            }

        }
        /// <summary>
        /// Works like AddAirplaneTile, but for the Wifi tile. Because the match is a substring
        /// test, any active tile whose URI contains Action=Wifi is treated as this tile and
        /// deleted.
        /// </summary>
        private void AddWifiTile()
        {
            Uri backgroundUri;
            Uri smallBackgroundUri;
            SetFastTileBackgroundUri(FastTileType.Wifi, out backgroundUri, out smallBackgroundUri);
            ShellTile existingTile = ShellTile.ActiveTiles.FirstOrDefault(
            x => x.NavigationUri.ToString().Contains("Action=Wifi"));

            if (existingTile == null)
            {
                FlipTileData data = new FlipTileData()
                {
                    Title = WP8_Battery.Resources.AppResources.WIFIForTile,
                    BackgroundImage = backgroundUri,
                    SmallBackgroundImage = smallBackgroundUri,


                };

                // The tile opens FunctionPage.xaml with Action=Wifi, the same text the lookup
                // above searches for.
                ShellTile.Create(new Uri("/FunctionPage.xaml?Action=Wifi", UriKind.Relative), data, false);

            }
            else
            {
                existingTile.Delete();
                var Title = "";
                var Message = "";
                Title = WP8_Battery.Resources.AppResources.WIFIForTileDeleteTitle;
                Message = WP8_Battery.Resources.AppResources.WIFIForTileDeleteMessage;

                MessageBox.Show(Message, Title, MessageBoxButton.OK);
            }

        }
        /// <summary>
        /// Works like the other toggles, for the Cellular tile. For example, with no Cellular tile
        /// pinned, the first press creates /FunctionPage.xaml?Action=Cellular. The next press finds
        /// it through Contains, deletes it and shows the Cellular delete message.
        /// </summary>
        private void AddCellularTile()
        {
            Uri backgroundUri;
            Uri smallBackgroundUri;
            SetFastTileBackgroundUri(FastTileType.Cellular, out backgroundUri, out smallBackgroundUri);
            ShellTile existingTile = ShellTile.ActiveTiles.FirstOrDefault(
            x => x.NavigationUri.ToString().Contains("Action=Cellular"));

            if (existingTile == null)
            {
                FlipTileData data = new FlipTileData()
                {
                    Title = WP8_Battery.Resources.AppResources.CellularForTile,
                    BackgroundImage = backgroundUri,
                    SmallBackgroundImage = smallBackgroundUri,


                };

                // The query string must match the Contains test above, or the next press would pin
                // a duplicate instead of removing this tile.
                ShellTile.Create(new Uri("/FunctionPage.xaml?Action=Cellular", UriKind.Relative), data, false);

            }
            else
            {
                existingTile.Delete();
                var Title = "";
                var Message = "";
                Title = WP8_Battery.Resources.AppResources.CellularForTileDeleteTitle;
                Message = WP8_Battery.Resources.AppResources.CellularForTileDeleteMessage;

                MessageBox.Show(Message, Title, MessageBoxButton.OK);
            }

        }

    }
}
