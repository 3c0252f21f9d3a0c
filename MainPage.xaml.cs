/*
 * Code-behind for the app's main battery page. The constructor drives everything: it reads the
 * default battery, subscribes to charge and power-source changes, re-registers the background
 * periodic task, and shows the rating, sponsor and social prompts according to the launch count.
 * It then samples battery statistics and draws them, and locks the quick-toggle buttons for
 * non-patrons. State is shared through static members of App (settings, BatteryStats, start count,
 * patron and prompt flags) and through the ColorBrushViewModel application resource that serves as
 * the page's DataContext. CreateMajorTile pins or unpins the secondary flip tile, and
 * ConfirmNetworkStatus colours the toggle buttons to match the current radio and media state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.Phone.Controls;
using HelperLibrary;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Tasks;
using Windows.Phone.Devices.Power;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;
using System.IO;
using System.Windows.Resources;
using System.ComponentModel;
using System.Runtime.Serialization.Json;
using System.Windows.Navigation;
using Microsoft.Phone.Scheduler;
using Windows.ApplicationModel.Resources.Core;
using Windows.ApplicationModel.Resources;
using Microsoft.Xna.Framework.Media;
using Microsoft.Phone.Marketplace;
using WP8_Battery.Resources;

namespace WP8_Battery
{
    public partial class MainPage : PhoneApplicationPage
    {
        #region Free App Promo

        bool IsFreeAppPrmo = true;

        #endregion

        #region Periodic Task

        /// <summary>
        /// Periodic agent built in the constructor under PERIODICTASKNAME and passed to
        /// ScheduledActionService.Add.
        /// </summary>
        public PeriodicTask _tskPeriodic;

        /// <summary>
        /// Single name used to find, remove and create the scheduled agent, so a lookup and a
        /// registration always refer to the same task.
        /// </summary>
        public static string PERIODICTASKNAME = "Battery_Periodic_Task";

        #endregion

        #region Members

        /// <summary>
        /// Default device battery, assigned once in the constructor before any member that reads
        /// charge percent or discharge time runs.
        /// </summary>
        readonly Windows.Phone.Devices.Power.Battery _battery;

        /// <summary>
        /// Power source captured once at construction; PowerSourceChanged is subscribed separately
        /// in the constructor.
        /// </summary>
        private PowerSource _powerSource;

        Microsoft.Phone.Tasks.ConnectionSettingsTask SettingsTask = new Microsoft.Phone.Tasks.ConnectionSettingsTask();

        /// <summary>
        /// Zero-length durations, one per usage scenario, paired by name with the multipliers that
        /// follow.
        /// </summary>
        TimeSpan Standby = new TimeSpan(0);

        TimeSpan Phone2G = new TimeSpan(0);

        TimeSpan Phone3G = new TimeSpan(0);

        TimeSpan Internet = new TimeSpan(0);

        TimeSpan WIFI = new TimeSpan(0);

        TimeSpan Video = new TimeSpan(0);

        TimeSpan GAME3D = new TimeSpan(0);

        TimeSpan GAME2D = new TimeSpan(0);

        TimeSpan Camera = new TimeSpan(0);

        TimeSpan MUSIC = new TimeSpan(0);

        /// <summary>
        /// Multipliers matched by name to the TimeSpan fields above; nothing in this file reads
        /// them.
        /// </summary>
        double Phone2GMagnification = 30;

        double Phone3GMagnification = 42.6;

        double InternetMagnification = 80;

        double WIFIMagnification = 70;

        double VideoMagnification = 46;

        double GAME3DMagnification = 155.5;

        double GAME2DMagnification = 93.3;

        double CameraMagnification = 15.6;

        double MUSICMagnification = 6.2;

        /// <summary>
        /// Set by ConfirmNetworkStatus to mirror DeviceNetworkInformation.IsWiFiEnabled.
        /// </summary>
        bool IsWifiEnable = false;

        /// <summary>
        /// Set by ConfirmNetworkStatus to mirror DeviceNetworkInformation.IsCellularDataEnabled.
        /// </summary>
        bool IsNetWorkEnable = false;

        /// <summary>
        /// Child-less storyboard used purely as a one-shot timer: its Completed event fires after
        /// Duration and triggers the sponsor prompt.
        /// </summary>
        private Storyboard SB_PatronTimer;

        #endregion

        #region Create Major Tile

        /// <summary>
        /// Toggles the secondary flip tile. If no tile carrying the SecondaryTile query is pinned,
        /// one is built from current battery data and created. Otherwise the existing tile is
        /// deleted and an informational message is shown, so calling this twice pins and then
        /// unpins.
        /// </summary>
        private async void CreateMajorTile()
        {
            Uri imageUri;
            Uri backgroundImageUri;
            Uri wideBackgroundImageUri;
            bool isWideTileSupported = true;

            // SetBackgroundUri fills all three image URIs through out parameters before any of
            // them is assigned to the tile.
            SetBackgroundUri(out imageUri, out backgroundImageUri, out  wideBackgroundImageUri);
            var iconTemplate = new FlipTileData();
            // A remaining discharge time above 50 days is treated as charging, the same test
            // RecordCurrentStats uses. In that case the tile shows the charging text and a
            // last-update timestamp instead of percent and time left.
            if (_battery.RemainingDischargeTime.Days > 50)
            {
                iconTemplate.Title = AppResources.ChargingWithDots;
                iconTemplate.BackTitle = AppResources.ChargingWithDots;
                iconTemplate.BackContent = AppResources.LUDWhitColon + String.Format("{0}", DateTime.Now);
                iconTemplate.WideBackContent = AppResources.ChargingWithDots + "\n" + AppResources.LUDWhitColon + String.Format("{0}", DateTime.Now);
            }
            else
            {
                iconTemplate.Title = String.Format(AppResources.RemainingChargePercentTileTitle, _battery.RemainingChargePercent);
                // Days, hours and minutes are passed as separate components of the TimeSpan. For
                // example, 1 day 3:20 becomes the arguments 1, 3, 20 in the localized format
                // string.
                iconTemplate.BackContent = String.Format(AppResources.RemainingChargePercentBackContent, _battery.RemainingDischargeTime.Days, _battery.RemainingDischargeTime.Hours, _battery.RemainingDischargeTime.Minutes);
                iconTemplate.BackTitle = String.Format(AppResources.RemainingChargePercentBackTitle, _battery.RemainingChargePercent);
                iconTemplate.WideBackContent = String.Format(AppResources.RemainingChargePercentWideBackContent, _battery.RemainingChargePercent, _battery.RemainingDischargeTime.Days, _battery.RemainingDischargeTime.Hours, _battery.RemainingDischargeTime.Minutes, String.Format("{0}", DateTime.Now));
            }
            // With the small-tile battery option on, the small face uses the image returned by
            // CreateTile; otherwise it uses the plain icon from SetBackgroundUri.
            if (App.BatterySettings.IsShowBatteryLifeOnSmallTileOpened)
            {
                iconTemplate.SmallBackgroundImage = CreateTile();
            }
            else
            {
                iconTemplate.SmallBackgroundImage = imageUri;
            }
            iconTemplate.BackgroundImage = backgroundImageUri;
            iconTemplate.WideBackgroundImage = wideBackgroundImageUri;
            // The pinned tile is recognised only by this query-string fragment, which must stay
            // identical to the URI passed to ShellTile.Create below and to the lookup in
            // SB_MainAanimation_Completed.
            var tile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("DefaultTitle=SecondaryTile"));

            if (tile == null)
            {
                //Create new Tiles as needed
                ShellTile.Create(new Uri("/MainPage.xaml?DefaultTitle=SecondaryTile", UriKind.Relative),
                    iconTemplate, isWideTileSupported);
            }
            else
            {
                //Delete Other Minor Tiles
                tile.Delete();
                string LiveTileTitle = "";
                string LiveTileContent = "";
                LiveTileTitle = AppResources.AllFeaturesLiveTileTitle;
                LiveTileContent = AppResources.AllFeaturesLiveTileMessage;
                MessageBox.Show(LiveTileContent, LiveTileTitle, MessageBoxButton.OK);
            }
        }

        #endregion

        #region Constructor

        // Constructor
        public MainPage()
        {
            // Snapshots the power source before the page is built; later changes arrive through
            // DeviceStatus_PowerSourceChanged.
            _powerSource = DeviceStatus.PowerSource;

            // DataContext is set from the shared colour view model before InitializeComponent, so
            // bindings resolve against it as soon as the XAML loads.
            this.DataContext = Application.Current.Resources["ColorBrushViewModelViewModelDataSource"] as ColorBrushViewModel;
            InitializeComponent();

            if (App.BatterySettings.IsStartAnimationOpened == true)
            {
                // With the start-animation setting on, the whole layout starts fully transparent;
                // nothing in the constructor restores the opacity.
                LayoutRoot.Opacity = 0;
            }

            // The battery must be obtained before UpdateUI and RecordCurrentStats run, since both
            // read from _battery.
            _battery = Windows.Phone.Devices.Power.Battery.GetDefault();
            _battery.RemainingChargePercentChanged += OnRemainingChargePercentChanged;
            DeviceStatus.PowerSourceChanged += DeviceStatus_PowerSourceChanged;
            UpdateUI();
            Loaded += new RoutedEventHandler(MainPage_Loaded);
            Unloaded += new RoutedEventHandler(MainPage_Unloaded);

            #region Periodic Task

            // Any previously scheduled agent with this name is removed first, so the task below is
            // a fresh registration rather than a duplicate.
            if (ScheduledActionService.Find(PERIODICTASKNAME) != null)
            {
                RemoveAgent(PERIODICTASKNAME);
            }

            _tskPeriodic = new PeriodicTask(PERIODICTASKNAME);
            _tskPeriodic.Description = "Update Battery status on tile by Battery+";

            // Add runs only when IsTaskStart reports false, and any exception it throws is caught
            // and ignored, so a failed registration leaves the page working without the background
            // agent.
            if (IsTaskStart() == false)
            {
                try
                {
                    ScheduledActionService.Add(_tskPeriodic);
                }
                catch
                { }
            }

            #endregion

            SetLocalization();

            #region Patron Promot

            // The sponsor prompt is armed only after more than five launches and only for
            // non-patrons.
            if (App.NumberOfStarts > 5 && App.IsPatron == false)
            {
                Random random = new Random();
                // Next(0, 1) has an exclusive upper bound and can only return 0, so the timer
                // starts whenever the outer condition holds.
                var timeRandom = random.Next(0, 1);
                if (timeRandom == 0)
                {
                    SB_PatronTimer = new Storyboard();
                    SB_PatronTimer.Completed += SB_PatronTimer_Completed;
                    // Next(15, 25) yields a delay of 15 to 24 whole seconds before the sponsor
                    // dialog appears.
                    SB_PatronTimer.Duration = new Duration(TimeSpan.FromSeconds(random.Next(15, 25)));
                    SB_PatronTimer.Begin();
                }
            }

            #endregion

            // From the second launch on, the rating prompt is considered on every start while
            // IsInviteRate is set; AskRate itself returns early once App.IsRate is true.
            if (App.NumberOfStarts > 1)
            {
                if (App.BatterySettings.IsInviteRate == true)
                {
                    AskRate();
                }
            }

            #region Invite Join To Social NetWork

            // The social-network invitation is offered only after more than five launches and only
            // to users who have already rated.
            if (App.NumberOfStarts > 5)
            {
                if (App.IsRate == true)
                {
                    if (App.BatterySettings.IsInviteJoinToSocialNetWork == true)
                    {
                        InviteToSocialNetWork();
                    }
                }
            }

            #endregion

            // RecordCurrentStats runs first because it creates App.BatteryStats when it is null,
            // and SetCurrentStats reads that object without a null check.
            RecordCurrentStats();
            SetCurrentStats();

            #region Button Transparent

            // For non-patrons each quick toggle is replaced by a lock overlay whose tap opens the
            // purchase prompt; SetPatron reverses exactly these changes.
            if (App.IsPatron == false)
            {
                Button_FastPin_StopMusic_Lock.Visibility = Visibility.Visible;
                Button_FastPin_Cellular_Lock.Visibility = Visibility.Visible;
                Button_FastPin_Wifi_Lock.Visibility = Visibility.Visible;
                Button_FastPin_BlueTooth_Lock.Visibility = Visibility.Visible;
                Button_FastPin_Airplane_Lock.Visibility = Visibility.Visible;
                Button_FastPin_Location_Lock.Visibility = Visibility.Visible;
                Button_FastPin_StopMusic_Lock.Tap += BuyingTips;
                Button_FastPin_Cellular_Lock.Tap += BuyingTips;
                Button_FastPin_Wifi_Lock.Tap += BuyingTips;
                Button_FastPin_BlueTooth_Lock.Tap += BuyingTips;
                Button_FastPin_Airplane_Lock.Tap += BuyingTips;
                Button_FastPin_Location_Lock.Tap += BuyingTips;
                Button_FastPin_StopMusic.Visibility = Visibility.Collapsed;
                Button_FastPin_Cellular.Visibility = Visibility.Collapsed;
                Button_FastPin_Wifi.Visibility = Visibility.Collapsed;
                Button_FastPin_BlueTooth.Visibility = Visibility.Collapsed;
                Button_FastPin_Airplane.Visibility = Visibility.Collapsed;
                Button_FastPin_Location.Visibility = Visibility.Collapsed;
            }

            #endregion
        }

        /// <summary>
        /// Unlocks patron features after the fact. It hides the lock overlays and detaches
        /// BuyingTips so the hidden overlays no longer respond, reveals the real toggles, stops and
        /// removes the ad control, removes the patron tap area and hides the disabled power-saving
        /// panel. It does nothing while App.IsPatron is false.
        /// </summary>
        private void SetPatron()
        {
            if (App.IsPatron == true)
            {
                #region Button Transparent

                Button_FastPin_StopMusic_Lock.Visibility = Visibility.Collapsed;
                Button_FastPin_Cellular_Lock.Visibility = Visibility.Collapsed;
                Button_FastPin_Wifi_Lock.Visibility = Visibility.Collapsed;
                Button_FastPin_BlueTooth_Lock.Visibility = Visibility.Collapsed;
                Button_FastPin_Airplane_Lock.Visibility = Visibility.Collapsed;
                Button_FastPin_Location_Lock.Visibility = Visibility.Collapsed;
                Button_FastPin_StopMusic_Lock.Tap -= BuyingTips;
                Button_FastPin_Cellular_Lock.Tap -= BuyingTips;
                Button_FastPin_Wifi_Lock.Tap -= BuyingTips;
                Button_FastPin_BlueTooth_Lock.Tap -= BuyingTips;
                Button_FastPin_Airplane_Lock.Tap -= BuyingTips;
                Button_FastPin_Location_Lock.Tap -= BuyingTips;
                Button_FastPin_StopMusic.Visibility = Visibility.Visible;
                Button_FastPin_Cellular.Visibility = Visibility.Visible;
                Button_FastPin_Wifi.Visibility = Visibility.Visible;
                Button_FastPin_BlueTooth.Visibility = Visibility.Visible;
                Button_FastPin_Airplane.Visibility = Visibility.Visible;
                Button_FastPin_Location.Visibility = Visibility.Visible;

                #endregion

                #region Stop ADController

                // The ad rotation storyboard is stopped before its target control is removed from
                // the visual tree.
                SB_ADRotation.Stop();
                LayoutRoot.Children.Remove(myADController);

                #endregion

                #region Patron

                Grid_TapArea_Patron.Children.Clear();
                LayoutRoot.Children.Remove(Grid_TapArea_Patron);

                #endregion

                Grid_PowerSaving_Disabled.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region Go to Patron

        /// <summary>
        /// Shared tap handler for all six lock overlays. OK leads to the upgrade page through
        /// GoToPatron; Cancel shows a thank-you message, but only under Simplified or Traditional
        /// Chinese UI cultures.
        /// </summary>
        private void BuyingTips(Object sender, System.Windows.Input.GestureEventArgs e)
        {
            string MessageBoxTitle = "";
            string MessageBoxContent = "";
            MessageBoxTitle = AppResources.BuyingTipsTitle;
            MessageBoxContent = AppResources.BuyingTipsMessage;
            MessageBoxResult DialogResult = MessageBox.Show(MessageBoxContent, MessageBoxTitle, MessageBoxButton.OKCancel);
            if (DialogResult == MessageBoxResult.OK)
            {
                GoToPatron();
            }
            else
            {
                if (UICultureHelper.GetUICulture() == UICultureType.SimplifiedChinese || UICultureHelper.GetUICulture() == UICultureType.TraditionalChinese)
                {
                    MessageBoxTitle = AppResources.BuyingTipsThanksTitle;
                    MessageBoxContent = AppResources.BuyingTipsThanksMessage;
                    MessageBox.Show(MessageBoxContent, MessageBoxTitle, MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Chooses the upgrade page by launch count: with NumberOfStarts 4 the user goes to
        /// UpgradeNormal.xaml, and from 5 on to Upgrade.xaml.
        /// </summary>
        private void GoToPatron()
        {
            if (App.NumberOfStarts < 5)
            {
                var uri = new Uri("/UpgradeNormal.xaml", UriKind.Relative);
                NavigationService.Navigate(uri);
            }
            else
            {
                var uri = new Uri("/Upgrade.xaml", UriKind.Relative);
                NavigationService.Navigate(uri);
            }
        }

        #endregion

        #region Main Color

        /// <summary>
        /// Writes the picked colour into the shared view model, so every binding to MainBrush,
        /// including this page's DataContext, updates.
        /// </summary>
        private void uc_ColorPicker_ColorChanged(object sender, Color color)
        {
            ((Application.Current.Resources["ColorBrushViewModelViewModelDataSource"]) as ColorBrushViewModel).MainBrush = color;
        }

        #endregion

        #region Battery Recording

        /// <summary>
        /// Rebuilds the statistics panel from App.BatteryStats. The chart is cleared first so
        /// repeated calls do not stack duplicate bars. Each stored percent becomes a bar twice its
        /// value in height (75% gives 150 units), 8 wide with a 7-unit left gap, so 24 samples span
        /// 360 units.
        /// </summary>
        private void SetCurrentStats()
        {
            StackPanel_BatteryChart.Children.Clear();
            TextBlock_ChargesNumber.Text = App.BatteryStats.ChargesNumber.ToString();
            // DateTime(0) is the sentinel for "never charged", also written by ResetStats, and is
            // shown as placeholder text.
            if (App.BatteryStats.LastChargeTime != new DateTime(0))
            {
                TextBlock_LastChargeTime.Text = App.BatteryStats.LastChargeTime.ToString();
            }
            else
            {
                TextBlock_LastChargeTime.Text = "???";
            }
            // Maps the raw manufacturer and device name reported by DeviceStatus to a display name
            // through PhoneNameResolver.
            Evvodex.WP.Utils.CanonicalPhoneName phone = Evvodex.WP.Utils.PhoneNameResolver.Resolve(
                DeviceStatus.DeviceManufacturer,
                DeviceStatus.DeviceName
                );
            TextBlock_Device.Text = phone.FullCanonicalName;
            
            foreach (int ChargeHistory in App.BatteryStats.ChargesHistory)
            {
                var Rectangle = new Rectangle();
                Rectangle.Width = 8;
                Rectangle.Height = ChargeHistory * 2;
                // Alpha 51 of 255 gives white bars at about 20% opacity.
                Rectangle.Fill = new SolidColorBrush(Color.FromArgb(51, 255, 255, 255));
                Rectangle.StrokeThickness = 0;
                Rectangle.VerticalAlignment = VerticalAlignment.Bottom;
                Rectangle.Margin = new Thickness(7, 0, 0, 0);
                StackPanel_BatteryChart.Children.Add(Rectangle);
            }
            TextBlock_RecordTimes.Text = App.BatteryStats.RecordTimes.ToString();
            TextBlock_RecordHistoryTimes.Text = App.BatteryStats.RecordHistoryTimes.ToString();
        }

        /// <summary>
        /// Updates persistent battery statistics. It adds a charge sample at most once per 30
        /// minutes and counts a new charge on each transition into the charging state.
        /// </summary>
        private void RecordCurrentStats()
        {
            if (App.BatteryStats == null)
            {
                App.BatteryStats = new BatteryInfo.Stats();
            }
            // A sample is taken on the first record (sentinel time) or when the last one is more
            // than 30 minutes old. For example, a last record at 10:00 allows the next one only
            // after 10:30.
            if (App.BatteryStats.LastRecordTime == new DateTime(0) || (DateTime.Now.Subtract(App.BatteryStats.LastRecordTime) > TimeSpan.FromMinutes(30)))
            {
                App.BatteryStats.LastRecordTime = DateTime.Now;
                // Inserting at index 0 keeps the newest sample first, so the chart draws from
                // newest to oldest.
                App.BatteryStats.ChargesHistory.Insert(0, _battery.RemainingChargePercent);
                if (App.BatteryStats.ChargesHistory.Count >= 24)
                {
                    // Trims the list to 24 entries: at 25 items one is removed, and at exactly 24
                    // the range is empty and nothing changes. With 30-minute spacing this covers
                    // about 12 hours.
                    App.BatteryStats.ChargesHistory.RemoveRange(24, App.BatteryStats.ChargesHistory.Count - 24);
                }
            }
            if (_battery.RemainingDischargeTime.Days > 50)
            {
                // A charge is counted only on the false-to-true edge, so repeated calls while
                // still plugged in do not increment ChargesNumber again.
                if (App.BatteryStats.IsCharging == false)
                {
                    App.BatteryStats.IsCharging = true;
                    App.BatteryStats.LastChargeTime = DateTime.Now;
                    App.BatteryStats.ChargesNumber += 1;
                }
            }
            else
            {
                App.BatteryStats.IsCharging = false;
            }
        }

        /// <summary>
        /// Clears all statistics back to their sentinel values. Because LastRecordTime returns to
        /// DateTime(0), the next RecordCurrentStats takes a sample immediately. App.BatteryStats
        /// must already exist.
        /// </summary>
        private void ResetStats()
        {
            App.BatteryStats.IsCharging = false;
            App.BatteryStats.ChargesNumber = 0;
            App.BatteryStats.LastChargeTime = new DateTime(0);
            App.BatteryStats.LastRecordTime = new DateTime(0);
            App.BatteryStats.ChargesHistory.Clear();
        }

        #endregion

        #region SB_MainAanimation_Completed

        /// <summary>
        /// After the intro animation, the ad control is removed for patrons and for users with
        /// fewer than 3 launches, and is animated in otherwise. The live-tile tip opens only when
        /// no secondary tile is pinned, found with the same query match as CreateMajorTile.
        /// </summary>
        private void SB_MainAanimation_Completed(object sender, EventArgs e)
        {
            if (App.IsPatron == true || App.NumberOfStarts < 3)
            {
                LayoutRoot.Children.Remove(myADController);
            }
            else
            {
                SB_ShowADController.Begin();
            }

            var tile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("DefaultTitle=SecondaryTile"));
            if (tile == null)
            {
                SB_LiveTileTipsOpen.Begin();
            }
        }

        #endregion

        #region SB_PromoTimer_Completed

        /// <summary>
        /// Shows the sponsor prompt once the random timer elapses. The handler detaches itself
        /// first so the prompt cannot fire again from this storyboard. Simplified Chinese users see
        /// a fixed Chinese title and message, and everyone else sees the English text.
        /// </summary>
        private void SB_PatronTimer_Completed(object sender, EventArgs e)
        {
            string DialogTitle = "";
            string DialogMessage = "";
            SB_PatronTimer.Completed -= SB_PatronTimer_Completed;
            if (UICultureHelper.GetUICulture() == UICultureType.SimplifiedChinese)
            {
                DialogTitle = "爷觉得咱的软件还靠谱，打点赏?";
                DialogMessage = "咱中国人要走向世界得靠软件，软件开发需要您的支持，花点钱助我们一臂之力。\n用您的一点钱，和我们一块站上世界的舞台。\n立刻成为我们的赞助者，叩谢了!";
            }
            else
            {
                DialogTitle = "Become a sponsor?";
                DialogMessage = "Spend a little money to get more?";
            }
            MessageBoxResult ExitResult = MessageBox.Show(DialogMessage, DialogTitle, MessageBoxButton.OKCancel);
            if (ExitResult == MessageBoxResult.OK)
            {
                GoToPatron();
            }
        }

        #endregion

        #region Ask Rate

        /// <summary>
        /// Shows the rating prompt until the user accepts. Text comes from the first
        /// RateDescription entry whose culture code matches the UI culture (zhcn, zhtw, otherwise
        /// enus). If none matches, the initial values are shown. IsRate is set only on OK, so
        /// cancelling means the prompt can return on a later launch.
        /// </summary>
        private void AskRate()
        {
            if (App.IsRate == false)
            {
                string DialogTitle = "";
                string DialogMessage = "";
                if (UICultureHelper.GetUICulture() == UICultureType.SimplifiedChinese)
                {
                    foreach (Custom.RateDescription.RateDescriptionModel aRateDescription in (Application.Current as App).RateDescriptionList.RateDescription)
                    {
                        if (aRateDescription.UICultureType == "zhcn")
                        {
                            DialogTitle = aRateDescription.Title;
                            DialogMessage = aRateDescription.Content;
                            break;
                        }
                    }
                }
                else if (UICultureHelper.GetUICulture() == UICultureType.TraditionalChinese)
                {
                    foreach (Custom.RateDescription.RateDescriptionModel aRateDescription in (Application.Current as App).RateDescriptionList.RateDescription)
                    {
                        if (aRateDescription.UICultureType == "zhtw")
                        {
                            DialogTitle = aRateDescription.Title;
                            DialogMessage = aRateDescription.Content;
                            break;
                        }
                    }
                }
                else
                {
                    foreach (Custom.RateDescription.RateDescriptionModel aRateDescription in (Application.Current as App).RateDescriptionList.RateDescription)
                    {
                        if (aRateDescription.UICultureType == "enus")
                        {
                            DialogTitle = aRateDescription.Title;
                            DialogMessage = aRateDescription.Content;
                            break;
                        }
                    }
                }
                MessageBoxResult DialogResult = MessageBox.Show(DialogMessage, DialogTitle, MessageBoxButton.OKCancel);
                if (DialogResult == MessageBoxResult.OK)
                {
                    // Opens the store review page for this app; the rating itself is not
                    // confirmed, only the acceptance of the prompt.
                    MarketplaceReviewTask RateApp = new MarketplaceReviewTask();
                    RateApp.Show();
                    App.IsRate = true;
                }

            }
        }
        #endregion

        #region Invite Join To Social NetWork
        /// <summary>
        /// Offers to open the localized social-network URI in the browser. The flag is set only on
        /// OK, so the invitation repeats on later launches until accepted.
        /// </summary>
        private void InviteToSocialNetWork()
        {
            if (App.IsJoinToSocialNetWork == false)
            {
                string DialogTitle = "";
                string DialogMessage = "";
                string DialogAboutUsUri = "";
                DialogTitle = AppResources.JoinToSocialNetWorkTitle;
                DialogMessage = AppResources.JoinToSocialNetWorkMessage;
                DialogAboutUsUri = AppResources.JoinToSocialNetWorkUri;
                MessageBoxResult DialogResult = MessageBox.Show(DialogMessage, DialogTitle, MessageBoxButton.OKCancel);
                if (DialogResult == MessageBoxResult.OK)
                {
                    WebBrowserTask task = new WebBrowserTask();
                    task.Uri = new Uri(DialogAboutUsUri);
                    task.Show();
                    App.IsJoinToSocialNetWork = true;
                }
            }
        }
        #endregion

        #region Invite To Profit Sharing

        /// <summary>
        /// For Chinese UI cultures only, invites the user to the profit-sharing section of the
        /// settings page. The flag is set before navigating, so the invitation is not repeated
        /// after acceptance.
        /// </summary>
        private void InviteToProfitSharing()
        {
            if (App.IsOpenProfitSharing == false)
            {
                if (UICultureHelper.GetUICulture() == UICultureType.SimplifiedChinese || UICultureHelper.GetUICulture() == UICultureType.TraditionalChinese)
                {
                    MessageBoxResult DialogResult = MessageBox.Show(AppResources.InviteToProfitSharingMessage, AppResources.InviteToProfitSharingTitle, MessageBoxButton.OKCancel);
                    if (DialogResult == MessageBoxResult.OK)
                    {
                        App.IsOpenProfitSharing = true;
                        var uri = new Uri("/Setting_en-us.xaml?Action=ProfitSharing", UriKind.Relative);
                        NavigationService.Navigate(uri);
                    }
                }
            }
        }
        #endregion

        #region Application UICulture

        /// <summary>
        /// Under Simplified or Traditional Chinese cultures, each English element is collapsed and
        /// its Chinese twin shown. Otherwise the XAML defaults stay in effect.
        /// </summary>
        private void SetLocalization()
        {
            if (UICultureHelper.GetUICulture() == UICultureType.SimplifiedChinese || UICultureHelper.GetUICulture() == UICultureType.TraditionalChinese)
            {
                Grid_Save_Main_en.Visibility = Visibility.Collapsed;
                Grid_Save_Main_zh.Visibility = Visibility.Visible;

                Grid_Save_Setting_en.Visibility = Visibility.Collapsed;
                Grid_Save_Setting_zh.Visibility = Visibility.Visible;

                TextBlock_More_en.Visibility = Visibility.Collapsed;
                TextBlock_More_zh.Visibility = Visibility.Visible;

                Grid_Title_en.Visibility = Visibility.Collapsed;
                Grid_Title_zh.Visibility = Visibility.Visible;

                TextBlock_Main_Patron_enus.Visibility = Visibility.Collapsed;
                TextBlock_Main_Patron_zhcn.Visibility = Visibility.Visible;

                TextBlock_Stats_en.Visibility = Visibility.Collapsed;
                TextBlock_Stats_zh.Visibility = Visibility.Visible;

                TextBlock_Tips_Title_en.Visibility = Visibility.Collapsed;
                TextBlock_Tips_Title_zh.Visibility = Visibility.Visible;

            }
            else
            {
                UICultureHelper.GetUICulture();
            }
        }

        #endregion

        #region Confirm Network Status

        /// <summary>
        /// Colours each quick-toggle button by live state, green (51,153,51) for on and red
        /// (229,20,0) for off, and caches the Wi-Fi and cellular results in the page flags.
        /// Location and Bluetooth are checked last through their own methods.
        /// </summary>
        private void ConfirmNetworkStatus()
        {
            if (DeviceNetworkInformation.IsWiFiEnabled == true)
            {
                Button_Wifi.Background = new SolidColorBrush(Color.FromArgb(255, 51, 153, 51));
                IsWifiEnable = true;
            }
            else
            {
                Button_Wifi.Background = new SolidColorBrush(Color.FromArgb(255, 229, 20, 0));
                IsWifiEnable = false;
            }
            if (DeviceNetworkInformation.IsCellularDataEnabled == true)
            {
                Button_Cellular.Background = new SolidColorBrush(Color.FromArgb(255, 51, 153, 51));
                IsNetWorkEnable = true;
            }
            else
            {
                Button_Cellular.Background = new SolidColorBrush(Color.FromArgb(255, 229, 20, 0));
                IsNetWorkEnable = false;
            }
            // The music button reflects the MediaPlayer state, so it shows green only while media
            // is actively playing; paused or stopped media shows red.
            if (MediaPlayer.State == MediaState.Playing)
            {
                Button_StopMusic.Background = new SolidColorBrush(Color.FromArgb(255, 51, 153, 51));
            }
            else
            {
                Button_StopMusic.Background = new SolidColorBrush(Color.FromArgb(255, 229, 20, 0));
            }
            ConfirmLocation();
            ConfirmBlueToothStatus();
        }

        #endregion
    }
}
