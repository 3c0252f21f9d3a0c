/*
 * Refreshes the page's battery readout and derived usage estimates, and holds helpers for
 * background agents, update prompts, location and Bluetooth. UpdateBatteryLife reads the battery's
 * charge percent and remaining discharge time, storing the time in Standby. SetPowerUsage divides
 * Standby by a per-activity factor into separate TimeSpan fields, and UpdatePowerUsageUI formats
 * Standby and those fields into text blocks. Because each step reads what the one before wrote,
 * the order UpdateBatteryLife, SetPowerUsage, UpdatePowerUsageUI keeps the estimates current. The
 * Bluetooth probes record their result in IsBluetoothEnable and refresh the Bluetooth tile.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using HelperLibrary;
using System.Windows.Threading; 
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.BackgroundAudio;
using Microsoft.Phone.Scheduler;
using System.Xml.Linq; 
using BatteryInfo;
using System.IO.IsolatedStorage;

using WP8_Battery.Resources;
using BatteryUtility; 
using System.Device.Location;
using Windows.Devices.Geolocation;
using Microsoft.Phone.Tasks;
using Battery.Utility;
using SOMAWP8;



using Microsoft.Phone.Info;
using Analytics;


using Windows.Networking.Proximity;
using Microsoft.Phone.Globalization;
using WP8_Battery.Model;
using Microsoft.Advertising.Mobile.UI;
using Newtonsoft.Json;

namespace WP8_Battery
{
    public partial class MainPage : PhoneApplicationPage
    {


        void UpdateBatteryLife(bool IsUpdateTime)
        {
            // Standby is written here on every call, even when IsUpdateTime is false, so
            // SetPowerUsage always sees the latest discharge time.
            Standby = _battery.RemainingDischargeTime;

            TextBlock_BatteryLife.Text = _battery.RemainingChargePercent.ToString();

            // Days, Hours and Minutes are TimeSpan components, not totals. For 0 days, 0 hours, 45
            // minutes, the day and hour panels collapse and only the minute panel shows 45.
            if (IsUpdateTime)
            {
                // A zero component hides its panel instead of showing 0, so 1 day, 0 hours, 5
                // minutes shows only the day and minute panels.
                if (Standby.Days >= 1)
                {
                    StackPanel_Main_Time_DD.Visibility = System.Windows.Visibility.Visible;
                    TextBlock_Main_Time_DD.Text = Standby.Days.ToString();
                }
                else
                {
                    StackPanel_Main_Time_DD.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (Standby.Hours >= 1)
                {
                    StackPanel_Main_Time_HH.Visibility = System.Windows.Visibility.Visible;
                    TextBlock_Main_Time_HH.Text = Standby.Hours.ToString();
                }
                else
                {
                    StackPanel_Main_Time_HH.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (Standby.Minutes >= 1)
                {
                    StackPanel_Main_Time_MM.Visibility = System.Windows.Visibility.Visible;
                    TextBlock_Main_Time_MM.Text = Standby.Minutes.ToString();
                }
                else
                {
                    StackPanel_Main_Time_MM.Visibility = System.Windows.Visibility.Collapsed;
                }


            }
          

            // The three icons are mutually exclusive. For example, 80 or more shows the full icon,
            // 35 to 79 shows the half icon and 34 or less shows the low icon.
            if (_battery.RemainingChargePercent >= 80)
            {
                Path_BatteryFull.Visibility = System.Windows.Visibility.Visible;
                Path_BatteryHelf.Visibility = System.Windows.Visibility.Collapsed;
                Path_BatteryLow.Visibility = System.Windows.Visibility.Collapsed; 
            }
            else if (_battery.RemainingChargePercent < 80 && _battery.RemainingChargePercent >= 35)
            {
                Path_BatteryFull.Visibility = System.Windows.Visibility.Collapsed;
                Path_BatteryHelf.Visibility = System.Windows.Visibility.Visible;
                Path_BatteryLow.Visibility = System.Windows.Visibility.Collapsed; 
            }
            else  if (_battery.RemainingChargePercent < 35)
            {
                Path_BatteryFull.Visibility = System.Windows.Visibility.Collapsed;
                Path_BatteryHelf.Visibility = System.Windows.Visibility.Collapsed;
                Path_BatteryLow.Visibility = System.Windows.Visibility.Visible;
            }

        }

        /// <summary>
        /// Each estimate is Standby scaled down by its factor. For example, a Standby of 1 day 2
        /// hours 30 minutes is 95400 seconds, and a factor of 3 gives 31800 seconds, or 8 hours 50
        /// minutes.
        /// </summary>
        void SetPowerUsage()
        {
            Phone2G = TimeSpan.Zero;
            Phone2G = TimeSpan.FromSeconds(Standby.TotalSeconds / Phone2GMagnification);

            Phone3G = TimeSpan.Zero;
            Phone3G = TimeSpan.FromSeconds(Standby.TotalSeconds / Phone3GMagnification);

            Internet = TimeSpan.Zero;
            Internet = TimeSpan.FromSeconds(Standby.TotalSeconds / InternetMagnification);

            WIFI = TimeSpan.Zero;
            WIFI = TimeSpan.FromSeconds(Standby.TotalSeconds / WIFIMagnification);

            Video = TimeSpan.Zero;
            Video = TimeSpan.FromSeconds(Standby.TotalSeconds / VideoMagnification);

            GAME3D = TimeSpan.Zero;
            GAME3D = TimeSpan.FromSeconds(Standby.TotalSeconds / GAME3DMagnification);

            GAME2D = TimeSpan.Zero;
            GAME2D = TimeSpan.FromSeconds(Standby.TotalSeconds / GAME2DMagnification);

            Camera = TimeSpan.Zero;
            Camera = TimeSpan.FromSeconds(Standby.TotalSeconds / CameraMagnification);

            MUSIC = TimeSpan.Zero;
            MUSIC = TimeSpan.FromSeconds(Standby.TotalSeconds / MUSICMagnification);
        }

        void UpdatePowerUsageUI()
        {
            // The resource format is filled with days, hours and minutes in that order for every
            // row, so its placeholders must follow that order.
            string format = AppResources.PowerUsageText;

            TextBlock_Standby.Text = string.Format(format, Standby.Days, Standby.Hours, Standby.Minutes);
            TextBlock_Phone2G.Text = string.Format(format, Phone2G.Days, Phone2G.Hours, Phone2G.Minutes);
            TextBlock_Phone3G.Text = string.Format(format, Phone3G.Days, Phone3G.Hours, Phone3G.Minutes);
            TextBlock_Internet.Text = string.Format(format, Internet.Days, Internet.Hours, Internet.Minutes);
            TextBlock_WIFI.Text = string.Format(format, WIFI.Days, WIFI.Hours, WIFI.Minutes);
            TextBlock_Video.Text = string.Format(format, Video.Days, Video.Hours, Video.Minutes);
            TextBlock_GAME3D.Text = string.Format(format, GAME3D.Days, GAME3D.Hours, GAME3D.Minutes);
            TextBlock_GAME2D.Text = string.Format(format, GAME2D.Days, GAME2D.Hours, GAME2D.Minutes);
            TextBlock_Camera.Text = string.Format(format, Camera.Days, Camera.Hours, Camera.Minutes);
            TextBlock_MUSIC.Text = string.Format(format, MUSIC.Days, MUSIC.Hours, MUSIC.Minutes);
        }

        /// <summary>
        /// Any exception from Remove, such as for a name with no scheduled action, is caught and
        /// ignored, so callers can remove an agent without checking that it exists.
        /// </summary>
        private void RemoveAgent(string name)
        {
            try
            {
                ScheduledActionService.Remove(name);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns true only when the periodic task object exists and reports itself as scheduled.
        /// A null task counts as not started.
        /// </summary>
        private bool IsTaskStart()
        {
            if (_tskPeriodic != null)
            {
                if (_tskPeriodic.IsScheduled)
                {
                    return true;
                }
            }
            return false;
        }

        private void Events_UpdateSettingsReadCompleted(object sender, EventArgs e)
        {
            // The server check runs only when the settings flag is set, using the version number
            // held by App.
            if (App.BatterySettings.IsNewUpdateAlertOpened)
            {
                UpdateConfirm.CheckUpdateFormServer(App.NewVersionNumber);
            }
        }

        private void UpdateConfirm_HasNewUpdate(object sender, EventArgs e)
        {
            InvitationUpdate();
        }

        private void InvitationUpdate()
        {

            string title = "";
            string messagetext = "";
            title = AppResources.InvitationUpdateTitle;
            messagetext = AppResources.InvitationUpdateMessage;
            // The marketplace page opens only when the user picks OK, and Cancel or dismissing
            // does nothing.
            MessageBoxResult result = MessageBox.Show(messagetext, title, MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                // No content identifier is set, so the task opens the marketplace details for
                // applications with only the content type given.
                MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
                marketplaceDetailTask.ContentType = MarketplaceContentType.Applications;
                marketplaceDetailTask.Show();
            }
        }

        #region Location
        public async void ConfirmLocation()
        {
            // A new Geolocator replaces any earlier one on each call. The handler is attached to
            // the new instance only, and the method subscribes to status changes without
            // requesting a position.
            geolocator = new Geolocator();
            geolocator.DesiredAccuracyInMeters = 50;
            geolocator.MovementThreshold = 100;

            geolocator.StatusChanged += geolocator_StatusChanged;
        }
        #endregion
       

        #region bluetooth

        private async void Bluetooth_Click()
        {
            // Setting the paired alternate identity makes FindAllPeersAsync look for paired
            // Bluetooth devices, so the call succeeds or fails depending on the radio.
            PeerFinder.AlternateIdentities["Bluetooth:Paired"] = "";

            try
            {
                 // A successful search marks Bluetooth as on, turns the button opaque green and
                 // refreshes the Bluetooth tile.
                 await PeerFinder.FindAllPeersAsync();
               
                Button_BlueTooth.Background = new SolidColorBrush(Color.FromArgb(0xFF, 0x33, 0x99, 0x33));
              
                 
                IsBluetoothEnable = true; 
                UpdateTile(FastTileType.BlueTooth); 
               
            }
            catch (Exception exception)
            {
                // Only this one HResult switches the state to off (red button, flag false, tile
                // refreshed). Any other exception is swallowed and leaves the button, flag and
                // tile unchanged.
                if (exception.HResult == unchecked((int)0x8007048F))
                {
                    Button_BlueTooth.Background = new SolidColorBrush(Color.FromArgb(0xFF,0xE5, 0x14, 0x00));
                    IsBluetoothEnable = false; 
                    UpdateTile(FastTileType.BlueTooth); 

                }
            }

        }

        async void NavigateToWirelessSettings()
       {
           PeerFinder.AlternateIdentities["Bluetooth:Paired"] = "";

           try
           {
               // The found peers are not used, because the search only shows whether the radio
               // responds.
               var peers = await PeerFinder.FindAllPeersAsync();
           }
           catch (Exception exception)
           {
               // The same HResult that the click handler treats as off shows a message here. Other
               // exceptions are swallowed without feedback.
               if (exception.HResult == unchecked((int)0x8007048F))
               {
                   MessageBox.Show("Bluetooth is turned off");
               }
           }
           
       }
        #endregion

    }
}
