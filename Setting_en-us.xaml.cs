/*
 * Runs the settings page of a battery app. The constructor copies the stored flags in
 * App.BatterySettings into the toggle switches, sizes the layout around the ad control, enables or
 * disables the patron-only controls and shows the assembly version. Loaded attaches the click
 * handlers and syncs each tile checkbox with the secondary tiles already pinned to Start. It also
 * reads an optional "Action" query value to pick a pivot item or forward to another page, and
 * Unloaded detaches the same handlers. Toggle clicks write back to App.BatterySettings, tile
 * checkboxes pin or unpin a flip tile, and the remaining buttons launch store, browser or
 * system-settings tasks.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using HelperLibrary;

namespace WP8_Battery
{
    public partial class Setting_enus : PhoneApplicationPage
    {
        public Setting_enus()
        {
            InitializeComponent();
            this.Loaded += Setting_enus_Loaded;
            this.Unloaded += Setting_enus_Unloaded;

            // Each switch mirrors one App.BatterySettings flag. The constructor only reads the
            // flags; they are written later by the matching Click handler, so setting IsChecked
            // here saves nothing.
            if (App.BatterySettings.IsStartAnimationOpened)
                ToggleSwitch_StartAnimation.IsChecked = true;
            else
                ToggleSwitch_StartAnimation.IsChecked = false;
            if (App.BatterySettings.IsNewUpdateAlertOpened)
                ToggleSwitch_NewUpdateAlert.IsChecked = true;
            else
                ToggleSwitch_NewUpdateAlert.IsChecked = false;
            if (App.BatterySettings.IsLowBatteryAlertOpened)
                ToggleSwitch_LowBatteryAlert.IsChecked = true;
            else
                ToggleSwitch_LowBatteryAlert.IsChecked = false;
            if (App.BatterySettings.IsChargingCompletedAlertOpened)
                ToggleSwitch_ChargingCompletedAlert.IsChecked = true;
            else
                ToggleSwitch_ChargingCompletedAlert.IsChecked = false;
            if (App.BatterySettings.IsPowerConsumptionAlertOpened)
                ToggleSwitch_PowerConsumptionAlert.IsChecked = true;
            else
                ToggleSwitch_PowerConsumptionAlert.IsChecked = false;
            if (App.BatterySettings.IsFreeAppsPromoOpened)
                ToggleSwitch_FreeAppsPromo.IsChecked = true;
            else
                ToggleSwitch_FreeAppsPromo.IsChecked = false;
            if (App.BatterySettings.IsShowBatteryLifeOnSmallTileOpened)
                ToggleSwitch_SmallTileDisplayBatteryLife.IsChecked = true;
            else
                ToggleSwitch_SmallTileDisplayBatteryLife.IsChecked = false;
            if (App.BatterySettings.IsInviteJoinToSocialNetWork)
                ToggleSwitch_InviteJoinToSocialNetWork.IsChecked = true;
            else
                ToggleSwitch_InviteJoinToSocialNetWork.IsChecked = false;

            if (App.BatterySettings.IsInviteRate)
                ToggleSwitch_InviteRate.IsChecked = true;
            else
                ToggleSwitch_InviteRate.IsChecked = false;


            // Patrons, and users with fewer than two starts, get a full-height pivot and no ad
            // control. For example, a non-patron with NumberOfStarts 1 gets 800 and the ad is
            // removed, while a non-patron with NumberOfStarts 2 gets 700 and keeps the ad.
            if (App.IsPatron || App.NumberOfStarts < 2)
            {
                this.myPivot.Height = 800;
                // Removing the ad control from LayoutRoot lets the 800-high pivot take its space.
                // In the other branch, the 700 height leaves room for the ad under the pivot.
                this.LayoutRoot.Children.Remove(myADController);
            }
            else
            {
                this.myPivot.Height = 700;
            }

            // Free-app promo, fast-refresh tile, level tile and both invite switches can only be
            // changed by patrons. For other users, the controls still show their stored or pinned
            // state but are disabled.
            if (App.IsPatron)
            {
                this.ToggleSwitch_FreeAppsPromo.IsEnabled = true;
                this.CheckBox_FastRefresh.IsEnabled = true;
                this.CheckBox_Level.IsEnabled = true;
                this.ToggleSwitch_InviteJoinToSocialNetWork.IsEnabled = true;
                this.ToggleSwitch_InviteRate.IsEnabled = true;
            }
            else
            {
                this.ToggleSwitch_FreeAppsPromo.IsEnabled = false;
                this.CheckBox_FastRefresh.IsEnabled = false;
                this.CheckBox_Level.IsEnabled = false;
                this.ToggleSwitch_InviteJoinToSocialNetWork.IsEnabled = false;
                this.ToggleSwitch_InviteRate.IsEnabled = false;
            }
            // The version text is computed once per page instance. It does not depend on anything
            // Loaded sets up.
            BuildVersion();

            // These three handlers are attached in the constructor and never detached, unlike the
            // handlers that Loaded attaches and Unloaded removes. A repeated Loaded therefore
            // never adds them twice.
            this.HyperlinkButton_Coffitivity.Click += HyperlinkButton_Coffitivity_Click;
            this.HyperlinkButton_DiscountCalculator.Click += HyperlinkButton_DiscountCalculator_Click;
            this.HyperlinkButton_StopMusic.Click += HyperlinkButton_StopMusic_Click;
        }

        /// <summary>
        /// Opens the store detail page of the application named by ContentIdentifier. The three
        /// hyperlink handlers differ only in that identifier.
        /// </summary>
        private void HyperlinkButton_StopMusic_Click(object sender, RoutedEventArgs e)
        {
            MarketplaceDetailTask marketPlaceTask = new MarketplaceDetailTask();
            marketPlaceTask.ContentType = MarketplaceContentType.Applications;
            marketPlaceTask.ContentIdentifier = "YOUR_STOP_MUSIC_APP_ID";
            marketPlaceTask.Show();
        }

        private void HyperlinkButton_Coffitivity_Click(object sender, RoutedEventArgs e)
        {
            MarketplaceDetailTask marketPlaceTask = new MarketplaceDetailTask();
            marketPlaceTask.ContentType = MarketplaceContentType.Applications;
            marketPlaceTask.ContentIdentifier = "YOUR_COFFITIVITY_APP_ID";
            marketPlaceTask.Show();
        }

        private void HyperlinkButton_DiscountCalculator_Click(object sender, RoutedEventArgs e)
        {
            MarketplaceDetailTask marketPlaceTask = new MarketplaceDetailTask();
            marketPlaceTask.ContentType = MarketplaceContentType.Applications;
            marketPlaceTask.ContentIdentifier = "YOUR_DISCOUNT_CALCULATOR_APP_ID";
            marketPlaceTask.Show();
        }

        /// <summary>
        /// 取消事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Setting_enus_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches every one of the 21 handlers that Loaded attaches. Loaded runs again each
            // time the page re-enters the visual tree, so without this the next += would leave a
            // handler attached twice, and one tap would write a setting twice or pin and then at
            // once unpin a tile.
            this.CheckBox_PageLock.Click -= CheckBox_PageLock_Click;
            this.ToggleSwitch_StartAnimation.Click -= ToggleSwitch_StartAnimation_Click;
            this.ToggleSwitch_NewUpdateAlert.Click -= ToggleSwitch_NewUpdateAlert_Click;
            this.ToggleSwitch_LowBatteryAlert.Click -= ToggleSwitch_LowBatteryAlert_Click;
            this.ToggleSwitch_ChargingCompletedAlert.Click -= ToggleSwitch_ChargingCompletedAlert_Click;
            this.ToggleSwitch_PowerConsumptionAlert.Click -= ToggleSwitch_PowerConsumptionAlert_Click;
            this.ToggleSwitch_FreeAppsPromo.Click -= ToggleSwitch_FreeAppsPromo_Click;
            this.ToggleSwitch_SmallTileDisplayBatteryLife.Click -= ToggleSwitch_SmallTileDisplayBatteryLife_Click;
            this.ToggleSwitch_InviteJoinToSocialNetWork.Click -= ToggleSwitch_InviteJoinToSocialNetWork_Click;
            this.ToggleSwitch_InviteRate.Click -= ToggleSwitch_InviteRate_Click;
            this.Button_LockScreen.Click -= Button_LockScreen_Click;
            this.Button_Facebook.Click -= Button_Facebook_Click;
            this.Button_Twitter.Click -= Button_Twitter_Click;
            this.Button_Weibo.Click -= Button_Weibo_Click;
            this.Button_Review.Click -= Button_Review_Click;
            this.Button_More.Click -= Button_More_Click;
            this.CheckBox_FastRefresh.Click -= CheckBox_FastRefresh_Click;
            this.CheckBox_Flashlight.Click -= CheckBox_Flashlight_Click;
            this.CheckBox_Level.Click -= CheckBox_Level_Click;
            this.CheckBox_Compass.Click -= CheckBox_Compass_Click;
            CheckBox_OneClickLockScreen.Click -= CheckBox_OneClickLockScreen_Click;
        }

        /// <summary>
        /// 加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Setting_enus_Loaded(object sender, RoutedEventArgs e)
        {
            // Handlers are attached here rather than in the constructor so that Unloaded can
            // remove them as a pair. Attaching before the checkboxes are synced below is harmless,
            // because Click fires only on user input, not when code sets IsChecked.
            this.CheckBox_PageLock.Click += CheckBox_PageLock_Click;
            this.ToggleSwitch_StartAnimation.Click += ToggleSwitch_StartAnimation_Click;
            this.ToggleSwitch_NewUpdateAlert.Click += ToggleSwitch_NewUpdateAlert_Click;
            this.ToggleSwitch_LowBatteryAlert.Click += ToggleSwitch_LowBatteryAlert_Click;
            this.ToggleSwitch_ChargingCompletedAlert.Click += ToggleSwitch_ChargingCompletedAlert_Click;
            this.ToggleSwitch_PowerConsumptionAlert.Click += ToggleSwitch_PowerConsumptionAlert_Click;
            this.ToggleSwitch_FreeAppsPromo.Click += ToggleSwitch_FreeAppsPromo_Click;
            this.ToggleSwitch_SmallTileDisplayBatteryLife.Click += ToggleSwitch_SmallTileDisplayBatteryLife_Click;
            this.ToggleSwitch_InviteJoinToSocialNetWork.Click += ToggleSwitch_InviteJoinToSocialNetWork_Click;
            this.ToggleSwitch_InviteRate.Click += ToggleSwitch_InviteRate_Click;
            this.Button_LockScreen.Click += Button_LockScreen_Click;
            this.Button_Facebook.Click += Button_Facebook_Click;
            this.Button_Twitter.Click += Button_Twitter_Click;
            this.Button_Weibo.Click += Button_Weibo_Click;
            this.Button_Review.Click += Button_Review_Click;
            this.Button_More.Click += Button_More_Click;
            this.CheckBox_FastRefresh.Click += CheckBox_FastRefresh_Click;

            #region 快速刷新磁贴
            // A checkbox is checked exactly when a pinned tile's navigation URI contains the
            // action text. This is the same test AddRefreshTile uses, so the box also reflects
            // tiles the user unpinned from Start while away from this page.
            ShellTile fastRefreshTile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("Action=FastRefresh"));
            if (fastRefreshTile == null)
            {
                CheckBox_FastRefresh.IsChecked = false;
            }
            else
            {
                CheckBox_FastRefresh.IsChecked = true;
            }
            #endregion

            #region 水平仪磁贴
            // The Level region also attaches the Flashlight handler, before the Flashlight box is
            // synced below. That order causes no tile change, since syncing IsChecked does not
            // raise Click.
            ShellTile levelTile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("Action=Level"));
            if (levelTile == null)
            {
                CheckBox_Level.IsChecked = false;
            }
            else
            {
                CheckBox_Level.IsChecked = true;
            }
            this.CheckBox_Flashlight.Click += CheckBox_Flashlight_Click;
            this.CheckBox_Level.Click += CheckBox_Level_Click;
            #endregion


            #region 手电筒磁贴
            // Flashlight state comes from a pinned tile whose URI contains "Action=Flashlight",
            // the same lookup AddFlashlightTile uses.
            ShellTile flashlightTile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("Action=Flashlight"));
            if (flashlightTile == null)
            {
                CheckBox_Flashlight.IsChecked = false;
            }
            else
            {
                CheckBox_Flashlight.IsChecked = true;
            }
            #endregion

            #region 指南针磁贴
            // Matched on "Action=Compass", the text AddCompassTile puts into the CompassPage tile
            // URI.
            ShellTile compassTile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("Action=Compass"));
            if (compassTile == null)
            {
                CheckBox_Compass.IsChecked = false;
            }
            else
            {
                CheckBox_Compass.IsChecked = true;
            }
            this.CheckBox_Compass.Click += CheckBox_Compass_Click;
            #endregion


            #region 一键锁屏磁贴
            // Matched on "Action=OneClickLockScreen", the action AddOneClickLockScreenTile uses
            // for its FunctionPage tile.
            ShellTile one_clickLockScreen_Tile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("Action=OneClickLockScreen"));
            if (one_clickLockScreen_Tile == null)
            {
                CheckBox_OneClickLockScreen.IsChecked = false;
            }
            else
            {
                CheckBox_OneClickLockScreen.IsChecked = true;
            }
            this.CheckBox_OneClickLockScreen.Click += CheckBox_OneClickLockScreen_Click;
            #endregion

            #region 页面跳转
            // TryGetValue leaves action null when the query string has no "Action" key, and
            // IsNullOrEmpty covers both null and an empty value. Only a navigation with an Action
            // key changes what is shown.
            string action = string.Empty;
            NavigationContext.QueryString.TryGetValue("Action", out action);
            if (!string.IsNullOrEmpty(action))
            {
                // "Tools" selects the second pivot item (index 1). Values other than "Tools" and
                // "ProfitSharing" are ignored, and the pivot keeps its default item.
                if (action == "Tools")
                    this.myPivot.SelectedIndex = 1;
                else if (action == "ProfitSharing")
                {
                    // The key is removed before forwarding. When the user comes back from
                    // ProfitSharing.xaml, Loaded runs again and finds no Action, so it does not
                    // send them straight back to that page.
                    NavigationContext.QueryString.Remove("Action");
                    NavigationService.Navigate(new Uri("/ProfitSharing.xaml", UriKind.Relative));
                }
            }
            #endregion
        }

        /// <summary>
        /// Each tile checkbox delegates to a toggle method. That method decides from the actual
        /// pinned tiles, not from the checkbox value, whether to pin or to unpin.
        /// </summary>
        private void CheckBox_Level_Click(object sender, RoutedEventArgs e)
        {
            AddLevelTile();
        }

        private void CheckBox_Flashlight_Click(object sender, RoutedEventArgs e)
        {
            AddFlashlightTile();
        }

        private void CheckBox_Compass_Click(object sender, RoutedEventArgs e)
        {
            AddCompassTile();
        }

        private void CheckBox_OneClickLockScreen_Click(object sender, RoutedEventArgs e)
        {
            AddOneClickLockScreenTile();
        }

        /// <summary>
        /// Opens a store search for applications matching the fixed search term.
        /// </summary>
        private void Button_More_Click(object sender, RoutedEventArgs e)
        {
            MarketplaceSearchTask marketPlaceSearchTask = new MarketplaceSearchTask();
            marketPlaceSearchTask.ContentType = MarketplaceContentType.Applications;
            marketPlaceSearchTask.SearchTerms = "Sample Studio";
            marketPlaceSearchTask.Show();
        }

        /// <summary>
        /// Opens the store review page for this application.
        /// </summary>
        private void Button_Review_Click(object sender, RoutedEventArgs e)
        {
            MarketplaceReviewTask reviewTask = new MarketplaceReviewTask();
            reviewTask.Show();
        }

        /// <summary>
        /// The Weibo, Twitter and Facebook buttons each open the system browser at a fixed page.
        /// </summary>
        private void Button_Weibo_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserTask browser = new WebBrowserTask();
            browser.URL = "http://weibo.cn/SamplePowerApp";
            browser.Show();
        }

        private void Button_Twitter_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserTask browser = new WebBrowserTask();
            browser.URL = "https://twitter.com/SamplePowerApp";
            browser.Show();
        }

        private void Button_Facebook_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserTask browser = new WebBrowserTask();
            browser.URL = "http://www.facebook.com/SamplePowerApp";
            browser.Show();
        }

        /// <summary>
        /// ms-settings-lock: opens the system lock-screen settings. The bool returned by
        /// LaunchUriAsync is not checked, and the method is async void because it is an event
        /// handler.
        /// </summary>
        private async void Button_LockScreen_Click(object sender, RoutedEventArgs e)
        {
            await Windows.System.Launcher.LaunchUriAsync(new Uri("ms-settings-lock:"));
        }

        /// <summary>
        /// GetValueOrDefault is true only when IsChecked is true. So a false or null
        /// (indeterminate) switch stores false, and only a checked switch stores true; every toggle
        /// handler below follows this rule.
        /// </summary>
        private void ToggleSwitch_FreeAppsPromo_Click(object sender, RoutedEventArgs e)
        {
            bool? state = this.ToggleSwitch_FreeAppsPromo.IsChecked;
            if (state.GetValueOrDefault() && state != null)
            {
                App.BatterySettings.IsFreeAppsPromoOpened = true;
            }
            else
            {
                App.BatterySettings.IsFreeAppsPromoOpened = false;
            }
        }

        /// <summary>
        /// Writes the flag that the constructor reads into this switch when the page is built.
        /// </summary>
        private void ToggleSwitch_PowerConsumptionAlert_Click(object sender, RoutedEventArgs e)
        {
            bool? state = this.ToggleSwitch_PowerConsumptionAlert.IsChecked;
            if (state.GetValueOrDefault() && state != null)
            {
                App.BatterySettings.IsPowerConsumptionAlertOpened = true;
            }
            else
            {
                App.BatterySettings.IsPowerConsumptionAlertOpened = false;
            }
        }

        /// <summary>
        /// Writes the flag that the constructor reads into this switch when the page is built.
        /// </summary>
        private void ToggleSwitch_ChargingCompletedAlert_Click(object sender, RoutedEventArgs e)
        {
            bool? state = this.ToggleSwitch_ChargingCompletedAlert.IsChecked;
            if (state.GetValueOrDefault() && state != null)
            {
                App.BatterySettings.IsChargingCompletedAlertOpened = true;
            }
            else
            {
                App.BatterySettings.IsChargingCompletedAlertOpened = false;
            }
        }

        /// <summary>
        /// Writes the flag that the constructor reads into this switch when the page is built.
        /// </summary>
        private void ToggleSwitch_LowBatteryAlert_Click(object sender, RoutedEventArgs e)
        {
            bool? state = this.ToggleSwitch_LowBatteryAlert.IsChecked;
            if (state.GetValueOrDefault() && state != null)
            {
                App.BatterySettings.IsLowBatteryAlertOpened = true;
            }
            else
            {
                App.BatterySettings.IsLowBatteryAlertOpened = false;
            }
        }

        /// <summary>
        /// Writes the flag that the constructor reads into this switch when the page is built.
        /// </summary>
        private void ToggleSwitch_NewUpdateAlert_Click(object sender, RoutedEventArgs e)
        {
            bool? state = this.ToggleSwitch_NewUpdateAlert.IsChecked;
            if (state.GetValueOrDefault() && state != null)
            {
                App.BatterySettings.IsNewUpdateAlertOpened = true;
            }
            else
            {
                App.BatterySettings.IsNewUpdateAlertOpened = false;
            }
        }

        /// <summary>
        /// Writes the flag that the constructor reads into this switch when the page is built.
        /// </summary>
        private void ToggleSwitch_StartAnimation_Click(object sender, RoutedEventArgs e)
        {
            bool? state = this.ToggleSwitch_StartAnimation.IsChecked;
            if (state.GetValueOrDefault() && state != null)
            {
                App.BatterySettings.IsStartAnimationOpened = true;
            }
            else
            {
                App.BatterySettings.IsStartAnimationOpened = false;
            }
        }

        /// <summary>
        /// Writes the flag that the constructor reads into this switch when the page is built.
        /// </summary>
        private void ToggleSwitch_SmallTileDisplayBatteryLife_Click(object sender, RoutedEventArgs e)
        {
            bool? state = this.ToggleSwitch_SmallTileDisplayBatteryLife.IsChecked;
            if (state.GetValueOrDefault() && state != null)
            {
                App.BatterySettings.IsShowBatteryLifeOnSmallTileOpened = true;
            }
            else
            {
                App.BatterySettings.IsShowBatteryLifeOnSmallTileOpened = false;
            }
        }

        /// <summary>
        /// Only reachable for patrons, since the constructor disables this switch for everyone
        /// else.
        /// </summary>
        private void ToggleSwitch_InviteRate_Click(object sender, RoutedEventArgs e)
        {
            bool? state = this.ToggleSwitch_InviteRate.IsChecked;
            if (state.GetValueOrDefault() && state != null)
            {
                App.BatterySettings.IsInviteRate = true;
            }
            else
            {
                App.BatterySettings.IsInviteRate = false;
            }
        }

        /// <summary>
        /// Only reachable for patrons, since the constructor disables this switch for everyone
        /// else.
        /// </summary>
        private void ToggleSwitch_InviteJoinToSocialNetWork_Click(object sender, RoutedEventArgs e)
        {
            bool? state = this.ToggleSwitch_InviteJoinToSocialNetWork.IsChecked;
            if (state.GetValueOrDefault() && state != null)
            {
                App.BatterySettings.IsInviteJoinToSocialNetWork = true;
            }
            else
            {
                App.BatterySettings.IsInviteJoinToSocialNetWork = false;
            }
        }

        /// <summary>
        /// Unlike the toggles, this state is not saved to App.BatterySettings. It only sets the
        /// pivot's IsLocked, and a new page instance starts from the checkbox's default.
        /// </summary>
        private void CheckBox_PageLock_Click(object sender, RoutedEventArgs e)
        {
            bool? state = this.CheckBox_PageLock.IsChecked;
            if (state.GetValueOrDefault() && state != null)
            {
                myPivot.IsLocked = true;
            }
            else
            {
                myPivot.IsLocked = false;
            }
        }

        /// <summary>
        /// Pins or unpins the fast-refresh tile according to what is pinned now, as the other tile
        /// checkboxes do.
        /// </summary>
        private void CheckBox_FastRefresh_Click(object sender, RoutedEventArgs e)
        {
            AddRefreshTile();
        }

        /// <summary>
        /// Works as a toggle. If no pinned tile's URI contains "Action=Flashlight", a flip tile is
        /// created; otherwise that tile is deleted and a confirmation is shown. The small and
        /// medium backgrounds use the same image, and the title follows the UI culture, Simplified
        /// Chinese or English.
        /// </summary>
        private void AddFlashlightTile()
        {
            var smallTileUri = new Uri("/Assets/LiveTiles/M-Flashlight.png", UriKind.Relative);
            var mediumTileUri = new Uri("/Assets/LiveTiles/M-Flashlight.png", UriKind.Relative);
            ShellTile tileToFind = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("Action=Flashlight"));
            if (tileToFind == null)
            {
                var flipTile = new FlipTileData();
                if (UICultureHelper.GetUICulture() == UICultureType.SimplifiedChinese)
                {
                    flipTile.Title = "手电筒(电池+)";
                }
                else
                {
                    flipTile.Title = "Flashlight(Battery+)";
                }
                flipTile.BackgroundImage = mediumTileUri;
                flipTile.SmallBackgroundImage = smallTileUri;
                // The false argument creates the tile without wide-tile support. The
                // "Action=Flashlight" in this URI is the text that the lookups in Loaded and in
                // this method match against.
                ShellTile.Create(new Uri("/FunctionPage.xaml?Action=Flashlight", UriKind.Relative), flipTile, false);
            }
            else
            {
                // Only removal shows a message; creating a tile shows none. The message text is
                // chosen by the same culture check used for the title.
                tileToFind.Delete();
                string tag = "";
                string content = "";
                if (UICultureHelper.GetUICulture() == UICultureType.SimplifiedChinese)
                {
                    tag = "成功移除手电筒快捷磁贴";
                    content = "手电筒快捷磁贴已经被移除，您可以再按一次将磁贴钉回桌面。";
                }
                else
                {
                    tag = "Removed successfully!";
                    content = "Flashlight Tile has been removed!";
                }
                MessageBox.Show(content, tag, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Same toggle as AddFlashlightTile, but the tile opens LevelPage.xaml rather than
        /// FunctionPage.xaml. The URI still carries "Action=Level", so Loaded can find it.
        /// </summary>
        private void AddLevelTile()
        {
            var smallTileUri = new Uri("/Assets/LiveTiles/M-Level.png", UriKind.Relative);
            var mediumTileUri = new Uri("/Assets/LiveTiles/M-Level.png", UriKind.Relative);
            ShellTile tileToFind = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("Action=Level"));
            if (tileToFind == null)
            {
                var flipTile = new FlipTileData();
                if (UICultureHelper.GetUICulture() == UICultureType.SimplifiedChinese)
                {
                    flipTile.Title = "水平仪(电池+)";
                }
                else
                {
                    flipTile.Title = "Level(Battery+)";
                }
                flipTile.BackgroundImage = mediumTileUri;
                flipTile.SmallBackgroundImage = smallTileUri;
                // The "Action=Level" query is what both lookups match on; the page path itself is
                // not tested.
                ShellTile.Create(new Uri("/LevelPage.xaml?Action=Level", UriKind.Relative), flipTile, false);
            }
            else
            {
                tileToFind.Delete();
                string tag = "";
                string content = "";
                if (UICultureHelper.GetUICulture() == UICultureType.SimplifiedChinese)
                {
                    tag = "成功移除水平仪快捷磁贴";
                    content = "水平仪快捷磁贴已经被移除，您可以再按一次将磁贴钉回桌面。";
                }
                else
                {
                    tag = "Removed successfully!";
                    content = "Level Tile has been removed!";
                }
                MessageBox.Show(content, tag, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Same toggle as AddFlashlightTile, with a tile that opens CompassPage.xaml and carries
        /// "Action=Compass" for the lookups.
        /// </summary>
        private void AddCompassTile()
        {
            var smallTileUri = new Uri("/Assets/LiveTiles/M-Compass.png", UriKind.Relative);
            var mediumTileUri = new Uri("/Assets/LiveTiles/M-Compass.png", UriKind.Relative);
            ShellTile tileToFind = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("Action=Compass"));
            if (tileToFind == null)
            {
                var flipTile = new FlipTileData();
                if (UICultureHelper.GetUICulture() == UICultureType.SimplifiedChinese)
                {
                    flipTile.Title = "指南针(电池+)";
                }
                else
                {
                    flipTile.Title = "Compass(Battery+)";
                }
                flipTile.BackgroundImage = mediumTileUri;
                flipTile.SmallBackgroundImage = smallTileUri;
                ShellTile.Create(new Uri("/CompassPage.xaml?Action=Compass", UriKind.Relative), flipTile, false);
            }
            else
            {
                tileToFind.Delete();
                string tag = "";
                string content = "";
                if (UICultureHelper.GetUICulture() == UICultureType.SimplifiedChinese)
                {
                    tag = "成功移除指南针快捷磁贴";
                    content = "指南针快捷磁贴已经被移除，您可以再按一次将磁贴钉回桌面。";
                }
                else
                {
                    tag = "Removed successfully!";
                    content = "Compass Tile has been removed!";
                }
                MessageBox.Show(content, tag, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Same toggle as AddFlashlightTile. Its English title has no "(Battery+)" suffix, while
        /// the Chinese title keeps it.
        /// </summary>
        private void AddOneClickLockScreenTile()
        {
            var smallTileUri = new Uri("/Assets/LiveTiles/M-OneClickLockScreen.png", UriKind.Relative);
            var mediumTileUri = new Uri("/Assets/LiveTiles/M-OneClickLockScreen.png", UriKind.Relative);
            ShellTile tileToFind = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("Action=OneClickLockScreen"));
            if (tileToFind == null)
            {
                var flipTile = new FlipTileData();
                if (UICultureHelper.GetUICulture() == UICultureType.SimplifiedChinese)
                {
                    flipTile.Title = "一键锁屏(电池+)";
                }
                else
                {
                    flipTile.Title = "One-Click Lock Screen";
                }
                flipTile.BackgroundImage = mediumTileUri;
                flipTile.SmallBackgroundImage = smallTileUri;
                // Flashlight, one-click lock screen and fast-refresh tiles all open
                // FunctionPage.xaml. Their URIs differ only in the Action value, which is also the
                // text every lookup matches.
                ShellTile.Create(new Uri("/FunctionPage.xaml?Action=OneClickLockScreen", UriKind.Relative), flipTile, false);
            }
            else
            {
                tileToFind.Delete();
                string tag = "";
                string content = "";
                if (UICultureHelper.GetUICulture() == UICultureType.SimplifiedChinese)
                {
                    tag = "成功移除一键锁屏快捷磁贴";
                    content = "一键锁屏快捷磁贴已经被移除，您可以再按一次将磁贴钉回桌面。";
                }
                else
                {
                    tag = "Removed successfully!";
                    content = "One-Click Lock Screen Tile has been removed!";
                }
                MessageBox.Show(content, tag, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Same toggle as AddFlashlightTile for the fast-refresh tile. It matches and creates on
        /// "Action=FastRefresh".
        /// </summary>
        private void AddRefreshTile()
        {
            var smallTileUri = new Uri("/Assets/LiveTiles/M-Refresh.png", UriKind.Relative);
            var mediumTileUri = new Uri("/Assets/LiveTiles/M-Refresh.png", UriKind.Relative);
            ShellTile tileToFind = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("Action=FastRefresh"));
            if (tileToFind == null)
            {
                var flipTile = new FlipTileData();
                if (UICultureHelper.GetUICulture() == UICultureType.SimplifiedChinese)
                {
                    flipTile.Title = "快速刷新电量(电池+)";
                }
                else
                {
                    flipTile.Title = "Refresh(Battery+)";
                }
                flipTile.BackgroundImage = mediumTileUri;
                flipTile.SmallBackgroundImage = smallTileUri;
                ShellTile.Create(new Uri("/FunctionPage.xaml?Action=FastRefresh", UriKind.Relative), flipTile, false);
            }
            else
            {
                tileToFind.Delete();
                string tag = "";
                string content = "";
                if (UICultureHelper.GetUICulture() == UICultureType.SimplifiedChinese)
                {
                    tag = "成功移除快速刷新电量快捷磁贴";
                    content = "快速刷新电量快捷磁贴已经被移除，您可以再按一次将磁贴钉回桌面。";
                }
                else
                {
                    tag = "Removed successfully!";
                    content = "Refresh Tile has been removed!";
                }
                MessageBox.Show(content, tag, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Builds the text shown in TextBlock_Version from the executing assembly's version.
        /// </summary>
        private void BuildVersion()
        {
            // Parsing the assembly's FullName gives an AssemblyName whose Version has major,
            // minor, build and revision parts.
            AssemblyName N = new AssemblyName(Assembly.GetExecutingAssembly().FullName);
            string version = "";
            if (N.Version.Major > 0)
            {
                version = string.Format("Version {0}.{1} (Build {2}.{3})", N.Version.Major, N.Version.Minor, N.Version.Build, N.Version.Revision);
            }
            else
            {
                version = string.Format("Beta {0}.{1} (Build {2}.{3})", N.Version.Major, N.Version.Minor, N.Version.Build, N.Version.Revision);
            }
            TextBlock_Version.Text = version;
        }
    }
}
