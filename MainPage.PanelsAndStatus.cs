/*
 * Slides and fades two pairs of panel grids along the X axis, routes the settings buttons to
 * another page or to the phone's connection settings, and reacts to battery events by switching
 * the page between a charging layout and a discharging layout. Each animation method builds a new
 * one-second storyboard that eases the CompositeTransform.TranslateX of a tap-area grid and its
 * page grid to a fixed position, so the grids must already carry a CompositeTransform as their
 * RenderTransform. The More pair rests at 0, -480 or -960, and the Save pair at 0, 480 or 960.
 * Power-source and charge-percent events are queued onto the UI thread with Dispatcher.BeginInvoke
 * before any control is touched; UpdateUI then treats a remaining discharge time of more than 20
 * days as charging.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Shell;
using System.Resources;
using Microsoft.Phone.Scheduler;
using WP8_Battery.Resources;

namespace WP8_Battery
{
    public partial class MainPage : PhoneApplicationPage
    {

        #region Page Animations

        /// <summary>
        /// Slides the More pair to -960, one step left of -480, where BackFromStats takes it. Only
        /// To is set, with no From, so the motion starts from the current TranslateX: from -480 the
        /// grids travel 480 pixels, and from 0 they travel the full 960 in the same second.
        /// </summary>
        private void MoveToStats()
        {
            double gridX = 0;
            double pageX = 0;

            gridX = -960;
            pageX = -960;

            // EaseOut on a quartic curve makes the move fast at first and slow at the end. The one
            // instance is shared by both animations so the tap area and the page follow the same
            // curve and stay aligned while moving.
            QuarticEase qe = new QuarticEase();
            qe.EasingMode = EasingMode.EaseOut;

            DoubleAnimation daGrid = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = gridX };
            DoubleAnimation daPage = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = pageX };

            daGrid.EasingFunction = qe;
            daPage.EasingFunction = qe;

            Storyboard sb = new Storyboard();

            sb.Children.Add(daGrid);
            sb.Children.Add(daPage);

            // The tap-area grid and the page grid get identical targets and timing, so they move
            // as one block. If either grid's RenderTransform were not a CompositeTransform, the
            // storyboard could not resolve this path when it begins.
            Storyboard.SetTarget(daGrid, Grid_TapArea_More);
            Storyboard.SetTarget(daPage, Grid_Page_More);
            Storyboard.SetTargetProperty(daGrid, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTargetProperty(daPage, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));

            // The storyboard is a local and is not kept. With the default HoldEnd fill behavior
            // the grids stay at the final offset, which becomes the From point for the next call.
            sb.Begin();
        }

        /// <summary>
        /// Returns the More pair from -960 to the middle position at -480. Called from that middle
        /// position, it starts and ends at the same value, so nothing visibly moves.
        /// </summary>
        private void BackFromStats()
        {
            double gridX = 0;
            double pageX = 0;

            gridX = -480;
            pageX = -480;

            QuarticEase qe = new QuarticEase();
            qe.EasingMode = EasingMode.EaseOut;

            DoubleAnimation daGrid = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = gridX };
            DoubleAnimation daPage = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = pageX };

            daGrid.EasingFunction = qe;
            daPage.EasingFunction = qe;

            Storyboard sb = new Storyboard();

            sb.Children.Add(daGrid);
            sb.Children.Add(daPage);

            Storyboard.SetTarget(daGrid, Grid_TapArea_More);
            Storyboard.SetTarget(daPage, Grid_Page_More);
            Storyboard.SetTargetProperty(daGrid, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTargetProperty(daPage, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));

            sb.Begin();
        }

        /// <summary>
        /// Takes the More pair all the way to 0 from either -480 or -960 in one second. Because the
        /// duration is fixed, the longer trip from -960 moves twice as fast on average.
        /// </summary>
        private void BackFromStatsToMain()
        {
            double gridX = 0;
            double pageX = 0;

            gridX = 0;
            pageX = 0;

            QuarticEase qe = new QuarticEase();
            qe.EasingMode = EasingMode.EaseOut;

            DoubleAnimation daGrid = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = gridX };
            DoubleAnimation daPage = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = pageX };

            daGrid.EasingFunction = qe;
            daPage.EasingFunction = qe;

            Storyboard sb = new Storyboard();

            sb.Children.Add(daGrid);
            sb.Children.Add(daPage);

            Storyboard.SetTarget(daGrid, Grid_TapArea_More);
            Storyboard.SetTarget(daPage, Grid_Page_More);
            Storyboard.SetTargetProperty(daGrid, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTargetProperty(daPage, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));

            sb.Begin();
        }

        /// <summary>
        /// Same move to 0 as BackFromStatsToMain, but it also animates both grids' Opacity to 0.8
        /// in the same storyboard. The grids therefore end slightly see-through whatever opacity
        /// they had before.
        /// </summary>
        private void BackFromMore()
        {
            double gridX = 0;
            double pageX = 0;
            double gridOpacity = 0;
            double pageOpacity = 0;

            gridX = 0;
            pageX = 0;
            gridOpacity = 0.8;
            pageOpacity = 0.8;


            QuarticEase qe = new QuarticEase();
            qe.EasingMode = EasingMode.EaseOut;


            DoubleAnimation daGridX = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = gridX };
            DoubleAnimation daPageX = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = pageX };
            DoubleAnimation daGridOpacity = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = gridOpacity };
            DoubleAnimation daPageOpacity = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = pageOpacity };


            // Only the two X animations get the quartic ease. The opacity animations run linearly,
            // so the fade and the slide finish together but follow different curves.
            daGridX.EasingFunction = qe;
            daPageX.EasingFunction = qe;

            Storyboard sb = new Storyboard();


            sb.Children.Add(daGridX);
            sb.Children.Add(daPageX);
            sb.Children.Add(daGridOpacity);
            sb.Children.Add(daPageOpacity);


            Storyboard.SetTarget(daGridX, Grid_TapArea_More);
            Storyboard.SetTarget(daPageX, Grid_Page_More);
            // Opacity and position target the same elements through separate animations. This is
            // allowed because each animation drives a different property.
            Storyboard.SetTarget(daGridOpacity, Grid_TapArea_More);
            Storyboard.SetTarget(daPageOpacity, Grid_Page_More);


            Storyboard.SetTargetProperty(daGridX, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTargetProperty(daPageX, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTargetProperty(daGridOpacity, new PropertyPath("(UIElement.Opacity)"));
            Storyboard.SetTargetProperty(daPageOpacity, new PropertyPath("(UIElement.Opacity)"));


            sb.Begin();
        }

        /// <summary>
        /// Mirrors the More pair on the other side: the Save pair slides right to 480 and fades to
        /// full opacity. A later BackFromSave call reverses both changes, ending at 0 and 0.8.
        /// </summary>
        private void MoveToSave()
        {
            double gridX = 0;
            double pageX = 0;
            double gridOpacity = 0;
            double pageOpacity = 0;

            gridX = 480;
            pageX = 480;
            gridOpacity = 1;
            pageOpacity = 1;


            QuarticEase qe = new QuarticEase();
            qe.EasingMode = EasingMode.EaseOut;


            DoubleAnimation daGridX = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = gridX };
            DoubleAnimation daPageX = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = pageX };
            DoubleAnimation daGridOpacity = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = gridOpacity };
            DoubleAnimation daPageOpacity = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = pageOpacity };


            daGridX.EasingFunction = qe;
            daPageX.EasingFunction = qe;

            Storyboard sb = new Storyboard();


            sb.Children.Add(daGridX);
            sb.Children.Add(daPageX);
            sb.Children.Add(daGridOpacity);
            sb.Children.Add(daPageOpacity);


            Storyboard.SetTarget(daGridX, Grid_TapArea_Save);
            Storyboard.SetTarget(daPageX, Grid_Page_Save);
            Storyboard.SetTarget(daGridOpacity, Grid_TapArea_Save);
            Storyboard.SetTarget(daPageOpacity, Grid_Page_Save);


            Storyboard.SetTargetProperty(daGridX, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTargetProperty(daPageX, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTargetProperty(daGridOpacity, new PropertyPath("(UIElement.Opacity)"));
            Storyboard.SetTargetProperty(daPageOpacity, new PropertyPath("(UIElement.Opacity)"));


            sb.Begin();
        }

        /// <summary>
        /// Brings the Save pair back to 0 at 0.8 opacity. This gives it the same resting opacity
        /// that BackFromMore gives the More pair.
        /// </summary>
        private void BackFromSave()
        {
            double gridX = 0;
            double pageX = 0;
            double gridOpacity = 0;
            double pageOpacity = 0;

            gridX = 0;
            pageX = 0;
            gridOpacity = 0.8;
            pageOpacity = 0.8;


            QuarticEase qe = new QuarticEase();
            qe.EasingMode = EasingMode.EaseOut;


            DoubleAnimation daGridX = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = gridX };
            DoubleAnimation daPageX = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = pageX };
            DoubleAnimation daGridOpacity = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = gridOpacity };
            DoubleAnimation daPageOpacity = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = pageOpacity };


            daGridX.EasingFunction = qe;
            daPageX.EasingFunction = qe;

            Storyboard sb = new Storyboard();


            sb.Children.Add(daGridX);
            sb.Children.Add(daPageX);
            sb.Children.Add(daGridOpacity);
            sb.Children.Add(daPageOpacity);


            Storyboard.SetTarget(daGridX, Grid_TapArea_Save);
            Storyboard.SetTarget(daPageX, Grid_Page_Save);
            Storyboard.SetTarget(daGridOpacity, Grid_TapArea_Save);
            Storyboard.SetTarget(daPageOpacity, Grid_Page_Save);


            Storyboard.SetTargetProperty(daGridX, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTargetProperty(daPageX, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTargetProperty(daGridOpacity, new PropertyPath("(UIElement.Opacity)"));
            Storyboard.SetTargetProperty(daPageOpacity, new PropertyPath("(UIElement.Opacity)"));


            sb.Begin();
        }

        /// <summary>
        /// Pushes the Save pair one more step right, to 960, and changes only the position. The
        /// opacity stays at whatever MoveToSave left, normally 1.
        /// </summary>
        private void MoveToTips()
        {
            double gridX = 0;
            double pageX = 0;

            gridX = 960;
            pageX = 960;

            QuarticEase qe = new QuarticEase();
            qe.EasingMode = EasingMode.EaseOut;

            DoubleAnimation daGrid = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = gridX };
            DoubleAnimation daPage = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = pageX };

            daGrid.EasingFunction = qe;
            daPage.EasingFunction = qe;

            Storyboard sb = new Storyboard();

            sb.Children.Add(daGrid);
            sb.Children.Add(daPage);

            Storyboard.SetTarget(daGrid, Grid_TapArea_Save);
            Storyboard.SetTarget(daPage, Grid_Page_Save);
            Storyboard.SetTargetProperty(daGrid, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTargetProperty(daPage, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));

            sb.Begin();
        }

        /// <summary>
        /// Returns the Save pair from 960 to 480, the position MoveToSave uses. A call to
        /// BackFromSave is needed after this to reach 0.
        /// </summary>
        private void BackFromTips()
        {
            double gridX = 0;
            double pageX = 0;

            gridX = 480;
            pageX = 480;

            QuarticEase qe = new QuarticEase();
            qe.EasingMode = EasingMode.EaseOut;

            DoubleAnimation daGrid = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = gridX };
            DoubleAnimation daPage = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(1000), To = pageX };

            daGrid.EasingFunction = qe;
            daPage.EasingFunction = qe;

            Storyboard sb = new Storyboard();

            sb.Children.Add(daGrid);
            sb.Children.Add(daPage);

            Storyboard.SetTarget(daGrid, Grid_TapArea_Save);
            Storyboard.SetTarget(daPage, Grid_Page_Save);
            Storyboard.SetTargetProperty(daGrid, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTargetProperty(daPage, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));

            sb.Begin();
        }

        #endregion

        #region Primary Tile

        /// <summary>
        /// The pin button hands all tile work to AddSecondaryTile and adds nothing of its own.
        /// </summary>
        private void Button_Pin_Click(object sender, RoutedEventArgs e)
        {
            AddSecondaryTile();
        }

        #endregion

        #region Setting Click Event Handler

        // Setting
        private void Button_Setting_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons open the same page. Only the Action query value, Setting or Tools,
            // tells that page which view to show. The leading slash makes the relative URI resolve
            // from the application root.
            var url = "/Setting_en-us.xaml?Action=Setting";
            NavigationService.Navigate(new Uri(url, UriKind.Relative));
        }

        // Tools (Others)
        private void Button_Tools_Click(object sender, RoutedEventArgs e)
        {
            var url = "/Setting_en-us.xaml?Action=Tools";
            NavigationService.Navigate(new Uri(url, UriKind.Relative));
        }

        private void Button_Airplane_Click(object sender, RoutedEventArgs e)
        {
            // SettingsTask is shared by the four connection buttons. Each handler sets
            // ConnectionSettingsType right before Show, so the screen opened never depends on
            // which button was pressed earlier.
            SettingsTask.ConnectionSettingsType = ConnectionSettingsType.AirplaneMode;
            SettingsTask.Show();
        }

        private void Button_Cellular_Click(object sender, RoutedEventArgs e)
        {
            SettingsTask.ConnectionSettingsType = ConnectionSettingsType.Cellular;
            SettingsTask.Show();
        }

        private void Button_Wifi_Click(object sender, RoutedEventArgs e)
        {
            SettingsTask.ConnectionSettingsType = ConnectionSettingsType.WiFi;
            SettingsTask.Show();
        }

        private void Button_BlueTooth_Click(object sender, RoutedEventArgs e)
        {
            SettingsTask.ConnectionSettingsType = ConnectionSettingsType.Bluetooth;
            SettingsTask.Show();
        }

        #endregion

        #region DeviceStatus Change Evenn Handler

        /// <summary>
        /// The handler posts its work to the UI thread, where all three steps run in order. The
        /// layout is refreshed first, and the two stats calls run after it.
        /// </summary>
        private void DeviceStatus_PowerSourceChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                UpdateUI();
                RecordCurrentStats();
                SetCurrentStats();
            });
        }

        /// <summary>
        /// Chooses between the charging and the discharging layout from the battery's remaining
        /// discharge time, then refreshes the power-usage display in both cases.
        /// </summary>
        private void UpdateUI()
        {
            // A remaining time of more than 20 days is read as charging. Example: 21 days takes
            // this branch, and exactly 20 days takes the discharging branch.
            if (_battery.RemainingDischargeTime.Days > 20)
            {
                // Charging
                SB_Anim.Begin();
                // The close storyboard runs only while the panel is visible. This keeps repeated
                // events from replaying the close animation on a panel that is already hidden.
                if (StackPanel_MainLifeTime.Visibility ==
                System.Windows.Visibility.Visible)
                {
                    // Both storyboards are stopped before the close one begins. Otherwise an open
                    // animation still in progress would keep driving the same properties against
                    // the close animation.
                    SB_CloseMainLifeTime.Stop();
                    SB_OpenMainLifeTime.Stop();

                    SB_CloseMainLifeTime.Begin();
                }
                if (StackPanel_PowerUsage.Visibility ==
                System.Windows.Visibility.Visible)
                {
                    SB_ClosePowerUsage.Stop();
                    SB_OpenPowerUsage.Stop();

                    SB_ClosePowerUsage.Begin();
                }

                TextBlock_Status.Text = AppResources.Charging;
                // The argument tells UpdateBatteryLife which mode to show: false in the charging
                // branch, true in the discharging branch.
                UpdateBatteryLife(false);
            }
            else
            {
                // Mirrors the charging branch: the panels reopen only if they are collapsed, so a
                // panel that is already open is not animated again.
                if (StackPanel_MainLifeTime.Visibility ==
                System.Windows.Visibility.Collapsed)
                {
                    SB_OpenMainLifeTime.Stop();
                    SB_CloseMainLifeTime.Stop();

                    SB_OpenMainLifeTime.Begin();
                }
                if (StackPanel_PowerUsage.Visibility ==
                System.Windows.Visibility.Collapsed)
                {
                    SB_ClosePowerUsage.Stop();
                    SB_OpenPowerUsage.Stop();

                    SB_OpenPowerUsage.Begin();
                }

                // Stops the charging animation that the other branch starts. Calling Stop on a
                // storyboard that is not running is harmless, so this runs on every discharging
                // update.
                SB_Anim.Stop();
                TextBlock_Status.Text = AppResources.BatteryUsed;
                UpdateBatteryLife(true);
            }

            // Power usage is recomputed and redrawn after either branch, so the figures always
            // match the layout just chosen.
            SetPowerUsage();
            UpdatePowerUsageUI();
        }

        /// <summary>
        /// The second parameter is typed object to match the event's signature; it is not read.
        /// Both calls are posted to the UI thread because they touch controls and may show a
        /// message box.
        /// </summary>
        private void OnRemainingChargePercentChanged(object sender, object e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                UpdateUI();
                ChargingCompletedAlert();
            });
        }

        /// <summary>
        /// The alert needs three conditions at once: the setting is on, the charge reads exactly
        /// 100 percent, and the remaining time is above 50 days. This day limit is stricter than
        /// the 20 days used in UpdateUI.
        /// </summary>
        private void ChargingCompletedAlert()
        {
            if (App.BatterySettings.IsChargingCompletedAlertOpened)
            {
                if (_battery.RemainingChargePercent == 100)
                {
                    // A reading between 21 and 50 days shows the charging layout but raises no
                    // alert. Example: at 100 percent with 30 days remaining, the page reads as
                    // charging and no message appears.
                    if (_battery.RemainingDischargeTime.Days > 50)
                    {
                        // The page is in the foreground here, where the phone shows no toast.
                        MessageBox.Show(AppResources.ChargingCompletedAlertMessage, AppResources.ChargingCompletedAlertTitle, MessageBoxButton.OK);
                    }
                }
            }
        }

        #endregion
    }
}
