/*
 * Builds and refreshes the app's Start screen tiles from the device battery state. UpdateTile
 * rewrites the primary tile and, when one is pinned, the secondary tile. It takes images from
 * SetBackgroundUri and can use a small image that CreateTile renders into isolated storage.
 * AddSecondaryTile pins or unpins that secondary tile, finding it by the marker
 * "DefaultTitle=SecondaryTile" in its navigation URI, the same marker UpdateTile searches for. In
 * every method a remaining discharge time above 50 days selects the charging texts and images, and
 * the charge percent picks high (80 and up), medium (35 to 79) or low (below 35) artwork.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using Windows.Phone.Devices.Power;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Media;
using Microsoft.Phone;
using System.Device.Location;
using Windows.Storage;
using Microsoft.Advertising.Mobile.UI;
using System.Windows.Graphics;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.WindowsAzure.MobileServices;
using Windows.ApplicationModel;
using WP8_Battery.Resources;

namespace WP8_Battery
{
    public partial class MainPage : PhoneApplicationPage
    {

        /// <summary>
        /// Runs each time the page is shown: refreshes network status, updates the Wifi and
        /// Cellular quick tiles, then schedules a full tile refresh about three seconds later.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            ConfirmNetworkStatus();
            UpdateTile(FastTileType.Wifi);
            UpdateTile(FastTileType.Cellular);
            // A Storyboard with no children and a 3000 ms duration serves only as a delay; its
            // Completed handler runs UpdateTile once the duration has elapsed.
            Storyboard s = new Storyboard();
            s.Duration = new Duration(TimeSpan.FromMilliseconds(3000));
            s.Begin();
            s.Completed += (ss, ee) => UpdateTile();

            // Below 50 days of remaining discharge time the charging-completion counter in
            // settings is cleared. At exactly 50 days neither this reset nor the charging branches
            // elsewhere in this class, which need more than 50, apply.
            if (Battery.RemainingDischargeTime.Days < 50)
            {
                App.BatterySettings.CurrentChargingCompletedNumber = 0;
            }
        }
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);
        }
        /// <summary>
        /// Toggles the secondary tile. If no tile with the marker URI is pinned, one is created
        /// with the current battery texts and images; otherwise the pinned one is deleted and a
        /// message box tells the user.
        /// </summary>
        void AddSecondaryTile()
        {
            System.Uri SmallBackgroundImage, BackgroundImage, WideBackgroundImage;
            SetBackgroundUri(out SmallBackgroundImage, out BackgroundImage, out WideBackgroundImage);

            // Matching is by substring of the navigation URI, so any tile whose URI contains this
            // marker counts as the secondary tile.
            ShellTile TileToFind = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("DefaultTitle=SecondaryTile"));
            if (TileToFind == null)
            {
                FlipTileData TileData = new FlipTileData();

                // More than 50 days of remaining discharge time is the charging case: title and
                // back show the charging text and the current time instead of percent and time
                // left.
                if (Battery.RemainingDischargeTime.Days > 50)
                {
                    TileData.Title = AppResources.ChargingWithDots;
                    TileData.BackContent = AppResources.LUDWhitColon + string.Format("{0}", DateTime.Now);
                    TileData.BackTitle = AppResources.ChargingWithDots;
                    TileData.WideBackContent = AppResources.LUDWhitColon + string.Format("{0}", DateTime.Now);
                }
                else
                {
                    TileData.Title = string.Format(AppResources.RemainingChargePercentTileTitle, Battery.RemainingChargePercent);
                    // Time left is passed as separate days, hours and minutes; for example 1 day 3
                    // h 20 min fills the format with 1, 3 and 20.
                    TileData.BackContent = string.Format(AppResources.RemainingChargePercentBackContent, Battery.RemainingDischargeTime.Days, Battery.RemainingDischargeTime.Hours, Battery.RemainingDischargeTime.Minutes);
                    TileData.BackTitle = string.Format(AppResources.RemainingChargePercentBackTitle, Battery.RemainingChargePercent);
                    TileData.WideBackContent = string.Format(AppResources.RemainingChargePercentWideBackContent, Battery.RemainingChargePercent, Battery.RemainingDischargeTime.Days, Battery.RemainingDischargeTime.Hours, Battery.RemainingDischargeTime.Minutes, string.Format("{0}", DateTime.Now));
                }


                TileData.SmallBackgroundImage = SmallBackgroundImage;
                TileData.BackgroundImage = BackgroundImage;
                TileData.WideBackgroundImage = WideBackgroundImage;
                // The URI carries the marker that later lookups search for; the final true lets
                // the tile be resized to wide.
                ShellTile.Create(new Uri("/MainPage.xaml?DefaultTitle=SecondaryTile", UriKind.Relative), TileData, true);
            }
            else
            {
                TileToFind.Delete();
                string MsgTitle = "";
                string MsgContent = "";
                MsgTitle = AppResources.MainTileRemovedTitle;
                MsgContent = AppResources.MainTileRemovedMessage;

                MessageBox.Show(MsgContent, MsgTitle, MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// Renders a Control_CustomTile at 336 by 336 pixels into a JPEG in isolated storage and
        /// returns an isostore URI pointing to it, for use as a tile image.
        /// </summary>
        static Uri CreateTile()
        {
            Control_CustomTile control = new Control_CustomTile();
            // The percent is written as plain text, for example 64 becomes "64".
            control.TextBlock_Life.Text = Battery.RemainingChargePercent.ToString();
            // In the charging case the percent text is hidden and only the charging image shows;
            // otherwise the percent text stays visible over a charge-level image.
            if (Battery.RemainingDischargeTime.Days > 50)
            {
                control.TextBlock_Life.Visibility = Visibility.Collapsed;
                control.Image_CustomTile.Source = new BitmapImage(new Uri("/Assets/Tiles/S_Electrify.png", UriKind.Relative));
            }
            else
            {
                // Example: 80 or more picks the high image, 50 picks medium, 34 picks low.
                if (Battery.RemainingChargePercent >= 80)
                {
                    control.Image_CustomTile.Source = new BitmapImage(new Uri("/Assets/Tiles/S_High_Custom.png", UriKind.Relative));
                }
                else if (Battery.RemainingChargePercent < 80 && Battery.RemainingChargePercent >= 35)
                {
                    control.Image_CustomTile.Source = new BitmapImage(new Uri("/Assets/Tiles/S_Medium_Custom.png", UriKind.Relative));
                }
                else if (Battery.RemainingChargePercent < 35)
                {
                    control.Image_CustomTile.Source = new BitmapImage(new Uri("/Assets/Tiles/S_Low_Custom.png", UriKind.Relative));
                }
            }
            // Measure and Arrange lay the control out at tile size, since it is not in the visual
            // tree and would otherwise have no size to render.
            control.Measure(new Size(336, 336));
            control.Arrange(new Rect(0, 0, 336, 336));

            WriteableBitmap wb = new WriteableBitmap(336, 336);
            wb.Render(control, null);

            // Invalidate makes the rendered pixels available in the bitmap before it is saved.
            wb.Invalidate();

            var isoStore = IsolatedStorageFile.GetUserStoreForApplication();
            // Tile images read from isolated storage must be under /Shared/ShellContent, so the
            // folder is created when missing.
            string filename = "/Shared/ShellContent/tile.jpg";
            if (!isoStore.DirectoryExists("/Shared/ShellContent"))
            {
                isoStore.CreateDirectory("/Shared/ShellContent");
            }
            // FileMode.Create overwrites any earlier tile.jpg, so every call replaces the image at
            // the same path; the last argument is JPEG quality 100.
            using (IsolatedStorageFileStream imageStream = isoStore.OpenFile(filename, FileMode.Create))
            {
                wb.SaveJpeg(imageStream, 336, 336, 0, 100);
            }
            isoStore.Dispose();

            return new Uri("isostore:" + filename, UriKind.Absolute);
        }

        /// <summary>
        /// Sets the small, medium and wide tile images from the battery state. When charging, the
        /// small and medium images are fixed and only the wide one follows the charge level;
        /// otherwise all three follow it.
        /// </summary>
        static void SetBackgroundUri(out System.Uri SmallBackground, out System.Uri Background, out System.Uri WideBackground)
        {
            // Each out parameter gets an initial value so it is assigned on every path before the
            // branches below.
            SmallBackground = new System.Uri("", UriKind.Relative);
            Background = new System.Uri("", UriKind.Relative);
            WideBackground = new System.Uri("", UriKind.Relative);
            if (Battery.RemainingDischargeTime.Days > 50)
            {
                SmallBackground = new System.Uri("/Assets/Tiles/S_Electrify.png", UriKind.Relative);
                Background = new System.Uri("/Assets/Tiles/M_Electrify.png", UriKind.Relative);

                if (Battery.RemainingChargePercent >= 80)
                {
                    WideBackground = new System.Uri("/Assets/Tiles/B_Electrify_High.png", UriKind.Relative);
                }
                else if (Battery.RemainingChargePercent < 80 && Battery.RemainingChargePercent >= 35)
                {
                    WideBackground = new System.Uri("/Assets/Tiles/B_Electrify_Medium.png", UriKind.Relative);
                }
                else if (Battery.RemainingChargePercent < 35)
                {
                    WideBackground = new System.Uri("/Assets/Tiles/B_Electrify_Low.png", UriKind.Relative);
                }
            }
            else
            {
                if (Battery.RemainingChargePercent >= 80)
                {
                    SmallBackground = new System.Uri("/Assets/Tiles/S_High.png", UriKind.Relative);
                    Background = new System.Uri("/Assets/Tiles/M_High.png", UriKind.Relative);
                    WideBackground = new System.Uri("/Assets/Tiles/B_High.png", UriKind.Relative);
                }
                else if (Battery.RemainingChargePercent < 80 && Battery.RemainingChargePercent >= 35)
                {
                    SmallBackground = new System.Uri("/Assets/Tiles/S_Medium.png", UriKind.Relative);
                    Background = new System.Uri("/Assets/Tiles/M_Medium.png", UriKind.Relative);
                    WideBackground = new System.Uri("/Assets/Tiles/B_Medium.png", UriKind.Relative);
                }
                else if (Battery.RemainingChargePercent < 35)
                {
                    SmallBackground = new System.Uri("/Assets/Tiles/S_Low.png", UriKind.Relative);
                    Background = new System.Uri("/Assets/Tiles/M_Low.png", UriKind.Relative);
                    WideBackground = new System.Uri("/Assets/Tiles/B_Low.png", UriKind.Relative);
                }
            }
        }

        /// <summary>
        /// Chooses the medium and small images for a quick tile of the given kind. Wifi, BlueTooth
        /// and Cellular switch the medium image between On and Off from IsWifiEnable,
        /// IsBluetoothEnable and IsNetWorkEnable; the other kinds use fixed images.
        /// </summary>
        void SetFastTileBackgroundUri(FastTileType TileType, out System.Uri Background, out System.Uri SmallBackground)
        {
            Background = new System.Uri("", UriKind.Relative);
            SmallBackground = new System.Uri("", UriKind.Relative);

            switch (TileType)
            {
                case FastTileType.Location:
                    // Location uses the same medium image for both sizes.
                    SmallBackground = new System.Uri("/Assets/LiveTiles/M-Location.png", UriKind.Relative);
                    Background = new System.Uri("/Assets/LiveTiles/M-Location.png", UriKind.Relative);
                    break;
                case FastTileType.AirPlane:
                    SmallBackground = new System.Uri("/Assets/LiveTiles/S-AirPlane.png", UriKind.Relative);
                    Background = new System.Uri("/Assets/LiveTiles/M-AirPlane.png", UriKind.Relative);
                    break;
                case FastTileType.Wifi:
                    SmallBackground = new System.Uri("/Assets/LiveTiles/S-WIFI.png", UriKind.Relative);
                    if (IsWifiEnable)
                    {
                        Background = new System.Uri("/Assets/LiveTiles/M-WIFI-On.png", UriKind.Relative);
                    }
                    else
                    {
                        Background = new System.Uri("/Assets/LiveTiles/M-WIFI-Off.png", UriKind.Relative);
                    }
                    break;
                case FastTileType.BlueTooth:
                    SmallBackground = new System.Uri("/Assets/LiveTiles/S-BlueTooth.png", UriKind.Relative);
                    if (IsBluetoothEnable)
                    {
                        Background = new System.Uri("/Assets/LiveTiles/M-BlueTooth-On.png", UriKind.Relative);
                    }
                    else
                    {
                        Background = new System.Uri("/Assets/LiveTiles/M-BlueTooth-Off.png", UriKind.Relative);
                    }
                    break;
                case FastTileType.Cellular:
                    SmallBackground = new System.Uri("/Assets/LiveTiles/S-Network.png", UriKind.Relative);
                    if (IsNetWorkEnable)
                    {
                        Background = new System.Uri("/Assets/LiveTiles/M-Network-On.png", UriKind.Relative);
                    }
                    else
                    {
                        Background = new System.Uri("/Assets/LiveTiles/M-Network-Off.png", UriKind.Relative);
                    }
                    break;
                case FastTileType.StopMusic:
                    SmallBackground = new System.Uri("/Assets/LiveTiles/S-StopMusic.png", UriKind.Relative);
                    Background = new System.Uri("/Assets/LiveTiles/M-StopMusic.png", UriKind.Relative);
                    break;
                // Any other kind keeps the initial values set above.
                default:
                    break;
            }
        }

        /// <summary>
        /// Rebuilds both tiles from the battery state. The primary tile gets the percent as its
        /// count and either the time left or the update time on its back. The secondary tile, if
        /// pinned, gets the same texts and images AddSecondaryTile uses, except that in the
        /// charging case its wide back also carries the charging text.
        /// </summary>
        internal static async void UpdateTile()
        {
            System.Uri SmallBackgroundImage, BackgroundImage, WideBackgroundImage;
            SetBackgroundUri(out SmallBackgroundImage, out BackgroundImage, out WideBackgroundImage);

            FlipTileData MainTileData = new FlipTileData();
            // Count puts the charge percent on the tile as a number, for example 64.
            MainTileData.Count = Battery.RemainingChargePercent;
            MainTileData.Title = AppResources.BatteryPlus;
            if (Battery.RemainingDischargeTime.Days > 50)
                MainTileData.BackContent = AppResources.LUDWhitColon + string.Format("{0}", DateTime.Now);
            else
                MainTileData.BackContent = string.Format(AppResources.RemainingChargePercentBackContent, Battery.RemainingDischargeTime.Days, Battery.RemainingDischargeTime.Hours, Battery.RemainingDischargeTime.Minutes);
            MainTileData.BackTitle = AppResources.BatteryPlus;
            // The first entry of ActiveTiles is the application's primary tile, which is present
            // whether or not the user has pinned it.
            ShellTile MainTile = ShellTile.ActiveTiles.FirstOrDefault();
            MainTile.Update(MainTileData);

            FlipTileData TileData = new FlipTileData();
            if (Battery.RemainingDischargeTime.Days > 50)
            {
                TileData.Title = AppResources.ChargingWithDots;
                TileData.BackContent = AppResources.LUDWhitColon + string.Format("{0}", DateTime.Now);
                TileData.BackTitle = AppResources.ChargingWithDots;
                TileData.WideBackContent = AppResources.ChargingWithDots + "\n" + AppResources.LUDWhitColon + string.Format("{0}", DateTime.Now);
            }
            else
            {
                TileData.Title = string.Format(AppResources.RemainingChargePercentTileTitle, Battery.RemainingChargePercent);
                TileData.BackContent = string.Format(AppResources.RemainingChargePercentBackContent, Battery.RemainingDischargeTime.Days, Battery.RemainingDischargeTime.Hours, Battery.RemainingDischargeTime.Minutes);
                TileData.BackTitle = string.Format(AppResources.RemainingChargePercentBackTitle, Battery.RemainingChargePercent);
                TileData.WideBackContent = string.Format(AppResources.RemainingChargePercentWideBackContent, Battery.RemainingChargePercent, Battery.RemainingDischargeTime.Days, Battery.RemainingDischargeTime.Hours, Battery.RemainingDischargeTime.Minutes, string.Format("{0}", DateTime.Now));
            }

            // With this setting on, the small image is the rendered percent image from CreateTile
            // instead of the static level image.
            if (App.BatterySettings.IsShowBatteryLifeOnSmallTileOpened)
            {
                TileData.SmallBackgroundImage = CreateTile();
            }
            else
            {
                TileData.SmallBackgroundImage = SmallBackgroundImage;
            }
            TileData.BackgroundImage = BackgroundImage;
            TileData.WideBackgroundImage = WideBackgroundImage;

            // Uses the same URI marker as AddSecondaryTile; when no such tile is pinned, only the
            // primary tile is updated.
            ShellTile TileToFind = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("DefaultTitle=SecondaryTile"));
            if (TileToFind != null)
            {
                TileToFind.Update(TileData);
            }
        }

        /// <summary>
        /// Default device battery, read by the tile methods here for charge percent and remaining
        /// discharge time.
        /// </summary>
        static readonly Windows.Phone.Devices.Power.Battery Battery = Windows.Phone.Devices.Power.Battery.GetDefault();

        double StandbyMagnification;


        bool IsInFreePage = false;

        /// <summary>
        /// Read by SetFastTileBackgroundUri to pick the BlueTooth tile's On or Off image.
        /// </summary>
        bool IsBluetoothEnable;
        bool IsLocationEnable;


        double FirstTapxPagePoint;
        private Windows.Devices.Geolocation.Geolocator geolocator;
    }
}
