/*
 * This partial of the main page pins and unpins secondary tiles, handles the page's buttons and
 * back key, and moves the sliding panels. Each Add*Tile method looks for a pinned tile whose
 * navigation URI contains its Action value. If none is found it pins a flip tile that opens
 * FunctionPage.xaml; if one is found it unpins it and tells the user. The back key reads the
 * translate offsets of Grid_TapArea_More, Grid_TapArea_Save and Grid_TapArea_Patron to decide
 * which panel to close. The More-panel drag handlers share FirstTapxPagePoint: Started records it,
 * Delta moves the panel, and Completed snaps the panel and clears the field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Media;
using WP8_Battery.Resources;
using Torranor.Ad;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Xna.Framework;
using Custom;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Devices.Sensors;
using System.Windows.Threading;
using Battery.Utility;
using Microsoft.Advertising.Mobile.UI;

namespace WP8_Battery
{
    public partial class MainPage : PhoneApplicationPage
    {
        #region  LiveTIle
        /// <summary>
        /// Works as a toggle: the first call pins the Bluetooth tile and the next call unpins it.
        /// The lookup uses Contains, so any pinned tile whose URI includes "Action=BlueTooth"
        /// counts as this tile.
        /// </summary>
        private void AddBlueToothTile()
        {
            Uri AltTile, NormalTile;
            // This three-argument overload fills both URIs; AltTile becomes the large background
            // and NormalTile the small one below.
            SetFastTileBackgroundUri(FastTileType.BlueTooth, out AltTile, out NormalTile);
            var shellTile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("Action=BlueTooth"));
            if (shellTile == null)
            {
                FlipTileData tileData = new FlipTileData();
                tileData.Title = AppResources.BlueToothForTile;
                tileData.BackgroundImage = AltTile;
                tileData.SmallBackgroundImage = NormalTile;
                // The query value here must match what UpdateTile searches for, which is "Action="
                // plus the FastTileType name. The last argument false pins the tile without
                // wide-tile support.
                ShellTile.Create(new Uri("/FunctionPage.xaml?Action=BlueTooth", UriKind.Relative), tileData, false);
            }
            else
            {
                // The tile is removed before the message box appears, so the user is told after
                // the unpin has already happened.
                shellTile.Delete();
                String Title = "";
                string MessageBoxContext = "";
                Title = AppResources.BlueToothForTileDeleteTitle;
                MessageBoxContext = AppResources.BlueToothForTileDeleteMessage;
                MessageBox.Show(MessageBoxContext, Title, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Same toggle as AddBlueToothTile, keyed on "Action=StopMusic" and using the stop-music
        /// tile texts.
        /// </summary>
        private void AddStopMusicTile()
        {
            Uri AltTile, NormalTile;
            SetFastTileBackgroundUri(FastTileType.StopMusic, out AltTile, out NormalTile);
            var shellTile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("Action=StopMusic"));
            if (shellTile == null)
            {
                FlipTileData tileData = new FlipTileData();
                tileData.Title = AppResources.StopMusicForTile;
                tileData.BackgroundImage = AltTile;
                tileData.SmallBackgroundImage = NormalTile;
                ShellTile.Create(new Uri("/FunctionPage.xaml?Action=StopMusic", UriKind.Relative), tileData, false);
            }
            else
            {
                shellTile.Delete();
                String Title = "";
                string MessageBoxContext = "";
                Title = AppResources.StopMusicForTileDeleteTitle;
                MessageBoxContext = AppResources.StopMusicForTileDeleteMessage;
                MessageBox.Show(MessageBoxContext, Title, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Same toggle as AddBlueToothTile, keyed on "Action=Location" and using the location tile
        /// texts.
        /// </summary>
        private void AddLocationTile()
        {
            Uri AltTile, NormalTile;
            SetFastTileBackgroundUri(FastTileType.Location, out AltTile, out NormalTile);
            var shellTile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("Action=Location"));
            if (shellTile == null)
            {
                FlipTileData tileData = new FlipTileData();
                tileData.Title = AppResources.LocationForTile;
                tileData.BackgroundImage = AltTile;
                tileData.SmallBackgroundImage = NormalTile;
                ShellTile.Create(new Uri("/FunctionPage.xaml?Action=Location", UriKind.Relative), tileData, false);
            }
            else
            {
                shellTile.Delete();
                String Title = "";
                string MessageBoxContext = "";
                Title = AppResources.LocationForTileDeleteTitle;
                MessageBoxContext = AppResources.LocationForTileDeleteMessage;
                MessageBox.Show(MessageBoxContext, Title, MessageBoxButton.OK);
            }
        }
        #endregion  LiveTIle
        #region AD
        /// <summary>
        /// Chains the storyboards: the ad rotation starts only after the show-ad storyboard has
        /// finished, so the control is fully in view before it rotates.
        /// </summary>
        private void SB_ShowADController_Completed(object sender, EventArgs e)
        {
            SB_ADRotation.Begin();
        }
        #endregion AD


        #region Event
        private void Button_StopMusic_Click(object sender, RoutedEventArgs e)
        {
            // Stopping first ends whatever the user was playing before the app's own song is
            // queued.
            MediaPlayer.Stop();
            // Builds a song from the bundled Music/Background.mp3. Playing it replaces the active
            // media queue, and the Stop right after leaves nothing playing.
            Song mysong = Song.FromUri("MusicStop", new Uri("Music/Background.mp3", UriKind.Relative));
            // XNA media calls made from a Silverlight page need the framework dispatcher pumped,
            // or MediaPlayer can throw.
            FrameworkDispatcher.Update();
            MediaPlayer.Play(mysong);
            MediaPlayer.Stop();
            // Fully opaque colour with red 229, green 20 and blue 0, marking the button as used.
            Button_StopMusic.Background = new SolidColorBrush(Color.FromArgb(255, 229, 20, 0));
            string Title = "";
            string MessageBoxContext = "";
            Title = AppResources.MusicStopTitle;
            MessageBoxContext = AppResources.MusicStopMessage;
            MessageBox.Show(MessageBoxContext, Title, MessageBoxButton.OK);
        }

        /// <summary>
        /// Refreshes the background of a tile that is already pinned and does nothing when none
        /// matches. Only BackgroundImage is set, so the title is not changed. For example,
        /// FastTileType.BlueTooth searches for "Action=BlueTooth", the same string AddBlueToothTile
        /// pinned with.
        /// </summary>
        private void UpdateTile(FastTileType TileType)
        {
            Uri AltTile;
            // Two-argument overload below; it picks the image from the current state flags.
            SetFastTileBackgroundUri(TileType, out AltTile);
            FlipTileData tileData = new FlipTileData();
            tileData.BackgroundImage = AltTile;
            var shellTile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("Action=" + TileType.ToString()));
            if (shellTile != null)
            {
                shellTile.Update(tileData);
            }
        }

        /// <summary>
        /// Picks the tile image from the state flags as they are at call time, so a flag must be
        /// updated before UpdateTile is called. Any tile type without a case here keeps the empty
        /// relative URI set first.
        /// </summary>
        private void SetFastTileBackgroundUri(FastTileType TileType, out Uri Background)
        {
            Background = new Uri("", UriKind.Relative);
            switch (TileType)
            {
                case FastTileType.Wifi:
                    // On and off each map to their own image; Bluetooth and Cellular below follow
                    // the same pattern with IsBluetoothEnable and IsNetWorkEnable.
                    if (IsWifiEnable)
                    {
                        Background = new Uri("/Assets/LiveTiles/M-WIFI-On.png", UriKind.Relative);
                    }
                    else
                    {
                        Background = new Uri("/Assets/LiveTiles/M-WIFI-Off.png", UriKind.Relative);
                    }
                    break;
                case FastTileType.BlueTooth:
                    if (IsBluetoothEnable)
                    {
                        Background = new Uri("/Assets/LiveTiles/M-BlueTooth-On.png", UriKind.Relative);
                    }
                    else
                    {
                        Background = new Uri("/Assets/LiveTiles/M-BlueTooth-Off.png", UriKind.Relative);
                    }
                    break;
                case FastTileType.Cellular:
                    if (IsNetWorkEnable)
                    {
                        Background = new Uri("/Assets/LiveTiles/M-Network-On.png", UriKind.Relative);
                    }
                    else
                    {
                        Background = new Uri("/Assets/LiveTiles/M-Network-Off.png", UriKind.Relative);
                    }
                    break;
                // The stop-music tile has no on/off state, so it always gets the same image.
                case FastTileType.StopMusic:
                    Background = new Uri("/Assets/LiveTiles/M-StopMusic.png", UriKind.Relative);
                    break;
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Runs once the intro animation ends. The ad control is taken out of the layout for
        /// patrons or when the app has started fewer than three times: NumberOfStarts 2 removes it,
        /// 3 shows it.
        /// </summary>
        private void SB_MainAanimationFast_Completed(object sender, EventArgs e)
        {
            if (App.IsPatron || App.NumberOfStarts < 3)
            {
                LayoutRoot.Children.Remove(myADController);
            }
            else
            {
                SB_ShowADController.Begin();
            }
            // The pin-tile tip opens only when no pinned tile's URI contains
            // "DefaultTitle=SecondaryTile".
            var Tile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("DefaultTitle=SecondaryTile"));
            if (Tile == null)
            {
                SB_LiveTileTipsOpen.Begin();
            }
        }
        

        private void MainPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching handlers on unload keeps them from firing on a page that has left the
            // tree.
            UnRegEvents();
        }

        /// <summary>
        /// Closing the ads stops their rotation and starts the patron storyboard in its place.
        /// </summary>
        void Events_ADsCloseed(object sender, EventArgs e)
        {
            SB_ADRotation.Stop();
            SB_PatronOpen.Begin();
        }

        /// <summary>
        /// Asks for confirmation first; Cancel leaves the stats untouched.
        /// </summary>
        private void Button_RefreshBatteryStats_Click(object sender, RoutedEventArgs e)
        {
            string Title = "";
            string MessageBoxContext =  "";
            Title = AppResources.RefreshBatteryStatsTitle;
            MessageBoxContext = AppResources.RefreshBatteryStatsMessage;
            var result = MessageBox.Show(MessageBoxContext, Title, MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                // Order matters: clear the old stats, record the current reading as the new
                // baseline, then show it.
                ResetStats();

                RecordCurrentStats();

                SetCurrentStats();
            }
        }

        private void Button_RefreshBatteryLife_Click(object sender, RoutedEventArgs e)
        {
            // The page values are refreshed first. The power usage is then computed before its UI
            // is drawn, so the display never shows stale usage.
            UpdateUI();

            SetPowerUsage();
            UpdatePowerUsageUI();

            // Parameterless overload, separate from UpdateTile(FastTileType) above.
            UpdateTile();

            MessageBox.Show(AppResources.RefreshBatteryLifeMessage, AppResources.RefreshBatteryLifeTitle, MessageBoxButton.OK);
        }

        private void Button_PinLifeTile_Click(object sender, RoutedEventArgs e)
        {
            // Pins the tile, then closes the tip only if it is showing, so the close storyboard
            // never runs on a hidden grid.
            CreateMajorTile();
            if (Grid_LiveTileTips.Visibility == Visibility.Visible)
            {
                SB_LiveTileTipsClose.Begin();
            }
        }



        /// <summary>
        /// Back is cancelled up front, so every panel case below stays inside the app. Only the
        /// home-screen branch can set Cancel to false and let the app close.
        /// </summary>
        void MainPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;

            // The offsets say which panel is open. More at -480 and Stats at -960 slide left; Save
            // at 480 and Tips at 960 slide right; Patron at 800 slides down.
            var left = (double)Grid_TapArea_More.RenderTransform.GetValue(CompositeTransform.TranslateXProperty);
            var right = (double)Grid_TapArea_Save.RenderTransform.GetValue(CompositeTransform.TranslateXProperty);
            var bottom = (double)Grid_TapArea_Patron.RenderTransform.GetValue(CompositeTransform.TranslateYProperty);

            // The comparisons are exact. A panel caught mid-animation, for example More at -700,
            // matches no branch, so Back is just swallowed.
            if ((left < 0) && (left == -960))
            {
                BackFromStats();
            }
            else if ((left < 0) && (left == -480))
            {
                BackFromMore();
            }
            else if ((right > 0) && (right == 960))
            {
                BackFromTips();
            }
            else if ((right > 0) && (right == 480))
            {
                BackFromSave();
            }
            else if ((bottom > 0) && (bottom == 800))
            {
            }
            else if (
                    (right == 0 && left == 0 && bottom == 0) ||
                    (right == 0 && left == 0 && Grid_TapArea_Patron.Visibility == Visibility.Collapsed)
                )
            {
                {
                    // Reached only when More and Save are at 0 and Patron is at 0 or collapsed.
                    // The promotion opens only if it is enabled, was opened before, and the
                    // network is available.
                    if (IsFreeAppPrmo && App.BatterySettings.IsFreeAppsPromoOpened)
                    {
                        if (((App)Application.Current).IsNetworkAvailableWorker)
                        {
                            if (App.BatterySettings.IsFreeAppsPromoOpened)
                            {
                                e.Cancel = true;
                                // Goes to the promotion page in place of closing the app; Cancel
                                // stays true so the page is not left.
                                this.NavigationService.Navigate(new Uri("/Promotion.xaml", UriKind.Relative));

                            }
                            else
                            {
                                e.Cancel = false;
                            }
                        }
                        else
                        {
                            // With no network the promotion is skipped and Back closes the app.
                            e.Cancel = false;
                        }
                    }
                    else
                    {
                        // With the promotion disabled or never opened, Back closes the app.
                        e.Cancel = false;
                    }

                }
            }

        }


        /// <summary>
        /// Each tap handler below forwards to a Move or Back method. The back key uses the same
        /// Back methods, so both paths close a panel the same way.
        /// </summary>
        private void Button_SaveBack_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            BackFromSave();

        }

        private void Button_MoreBack_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            BackFromMore();
        }

        /// <summary>
        /// The Save and Tips panels slide right; the More and Stats panels slide left.
        /// </summary>
        private void Button_ToSave_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            MoveToSave();
        }

        private void Button_ToMore_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            MoveToMore();
        }

        private void Button_StatsBack_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            BackFromStats();

        }

        private void Button_GotoStats_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            MoveToStats();

        }

        private void Button_TipsBack_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            BackFromTips();

        }

        private void Button_GotoTips_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            MoveToTips();
        }



        #region LiveTileTips

        /// <summary>
        /// Makes the More panel and its tap area follow the finger. Moving left (negative X) raises
        /// opacity by dx/2040: a move of -102 adds 0.05. The position is clamped at -960, the Stats
        /// stop.
        /// </summary>
        private void Grid_Page_More_ManipulationDelta(object sender, System.Windows.Input.ManipulationDeltaEventArgs e)
        {
            double x1 = (double)Grid_TapArea_More.RenderTransform.GetValue(CompositeTransform.TranslateXProperty) + e.DeltaManipulation.Translation.X;
            double x2 = (double)Grid_Page_More.RenderTransform.GetValue(CompositeTransform.TranslateXProperty) + e.DeltaManipulation.Translation.X;
            double mask1 = Grid_TapArea_More.Opacity - (e.DeltaManipulation.Translation.X / 2040);
            double mask2 = Grid_Page_More.Opacity - (e.DeltaManipulation.Translation.X / 2040);
            if (x1 < -960)
            {
                x1 = -960;
            }
            if (x2 < -960)
            {
                x2 = -960;
            }
            if (mask1 > 1)
            {
                mask1 = 1;
            }
            if (mask2 > 1)
            {
                mask2 = 1;
            }
            // Once the panel reaches the -480 More stop, or goes further left, both elements are
            // drawn fully opaque whatever the drag added.
            if (x2 <= -480)
            {
                mask1 = 1;
                mask2 = 1;
            }

            // A zero-duration animation applies its value at once. Going through a Storyboard
            // keeps these values in the same animation layer the snap animations write to, so a
            // held value from an earlier storyboard does not hide them.
            DoubleAnimation animation_X1 = new DoubleAnimation()
            {
                Duration = new Duration(TimeSpan.Zero),
                To = x1
            };

            DoubleAnimation animation_X2 = new DoubleAnimation()
            {
                Duration = new Duration(TimeSpan.Zero),
                To = x2
            };

            DoubleAnimation animation_mask1 = new DoubleAnimation()
            {
                Duration = new Duration(TimeSpan.Zero),
                To = mask1
            };

            DoubleAnimation animation_mask2 = new DoubleAnimation()
            {
                Duration = new Duration(TimeSpan.Zero),
                To = mask2
            };

            // A new storyboard is built on every delta event, each one holding the latest
            // position.
            Storyboard sb = new Storyboard();
            sb.Children.Add(animation_X1);
            sb.Children.Add(animation_X2);
            sb.Children.Add(animation_mask1);
            sb.Children.Add(animation_mask2);


            Storyboard.SetTarget(animation_X1, Grid_TapArea_More);
            Storyboard.SetTarget(animation_X2, Grid_Page_More);
            Storyboard.SetTarget(animation_mask1, Grid_TapArea_More);
            Storyboard.SetTarget(animation_mask2, Grid_Page_More);
            // Both elements must carry a CompositeTransform, which the GetValue reads above also
            // rely on.
            Storyboard.SetTargetProperty(animation_X1, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTargetProperty(animation_X2, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTargetProperty(animation_mask1, new PropertyPath("(UIElement.Opacity)"));
            Storyboard.SetTargetProperty(animation_mask2, new PropertyPath("(UIElement.Opacity)"));
            sb.Begin();
        }

        /// <summary>
        /// Snaps the panel to a stop based on where the gesture began and its total horizontal
        /// travel, with a 45-pixel threshold. Starting at 0, a travel of -60 goes to -960, +50 goes
        /// back to 0, and -20 settles at -480.
        /// </summary>
        private void Grid_Page_More_ManipulationCompleted(object sender, System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            double x_translation = e.TotalManipulation.Translation.X;

            double target1_x = 0;
            // These defaults apply only if the start offset was below -960: X1 goes to 0 and the
            // panel stays where it is.
            double target2_x = (double)Grid_Page_More.RenderTransform.GetValue(CompositeTransform.TranslateXProperty);
            double target1_o = 0;
            double target2_o = 0;

            // A start of exactly -480 falls into this branch, because it is checked first.
            if (FirstTapxPagePoint >= -480)
            {
                if (x_translation >= 45)
                {
                    target1_x = 0;
                    target2_x = 0;
                    // The closed state uses 0.8 opacity, the same floor that the tap-area drag
                    // clamps to.
                    target1_o = 0.8;
                    target2_o = 0.8;
                }
                else if (x_translation <= -45)
                {
                    target1_x = -960;
                    target2_x = -960;
                    target1_o = 1;
                    target2_o = 1;
                }
                else
                {
                    target1_x = -480;
                    target2_x = -480;
                    target1_o = 1;
                    target2_o = 1;
                }

            }
            else if (FirstTapxPagePoint >= -960 && FirstTapxPagePoint <= -480)
            {
                // Starting from the Stats stop, a rightward travel of 45 or more returns to More;
                // anything else stays on Stats.
                if (x_translation >= 45)
                {
                    target1_x = -480;
                    target2_x = -480;
                    target1_o = 1;
                    target2_o = 1;
                }
                else
                {
                    target1_x = -960;
                    target2_x = -960;
                    target1_o = 1;
                    target2_o = 1;
                }
            }

            // Cleared after use; ManipulationStarted sets it again at the start of the next
            // gesture.
            FirstTapxPagePoint = 0;



            // The ease applies to position only; opacity changes linearly over the same 1000 ms.
            var Ease = new QuarticEase();
            Ease.EasingMode = EasingMode.EaseOut;

            DoubleAnimation animation_X1 = new DoubleAnimation()
            {
                Duration = new Duration(TimeSpan.FromMilliseconds(1000)),
                To = target1_x
            };

            DoubleAnimation animation_X2 = new DoubleAnimation()
            {
                Duration = new Duration(TimeSpan.FromMilliseconds(1000)),
                To = target2_x
            };

            DoubleAnimation animation_mask1 = new DoubleAnimation()
            {
                Duration = new Duration(TimeSpan.FromMilliseconds(1000)),
                To = target1_o
            };

            DoubleAnimation animation_mask2 = new DoubleAnimation()
            {
                Duration = new Duration(TimeSpan.FromMilliseconds(1000)),
                To = target2_o
            };

            animation_X1.EasingFunction = Ease;
            animation_X2.EasingFunction = Ease; ;

            Storyboard sb = new Storyboard();
            sb.Children.Add(animation_X1);
            sb.Children.Add(animation_X2);
            sb.Children.Add(animation_mask1);
            sb.Children.Add(animation_mask2);

            Storyboard.SetTarget(animation_X1, Grid_TapArea_More);
            Storyboard.SetTarget(animation_X2, Grid_Page_More);
            Storyboard.SetTarget(animation_mask1, Grid_TapArea_More);
            Storyboard.SetTarget(animation_mask2, Grid_Page_More);
            Storyboard.SetTargetProperty(animation_X1, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTargetProperty(animation_X2, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTargetProperty(animation_mask1, new PropertyPath("(UIElement.Opacity)"));
            Storyboard.SetTargetProperty(animation_mask2, new PropertyPath("(UIElement.Opacity)"));
            sb.Begin();


        }

        private void Grid_Page_More_ManipulationStarted(object sender, System.Windows.Input.ManipulationStartedEventArgs e)
        {
            // Records the panel offset before any delta moves it, so Completed knows which stop
            // the gesture began from.
            FirstTapxPagePoint = (double)Grid_Page_More.RenderTransform.GetValue(CompositeTransform.TranslateXProperty);
        }

        /// <summary>
        /// The drag for the tap area mirrors the panel drag, but clamps the other way. Position
        /// cannot go past 0, the closed stop, and opacity cannot drop below 0.8. Moving right by
        /// 204 lowers opacity by 0.1.
        /// </summary>
        private void Grid_TapArea_More_ManipulationDelta(object sender, System.Windows.Input.ManipulationDeltaEventArgs e)
        {
            double x1 = (double)Grid_TapArea_More.RenderTransform.GetValue(CompositeTransform.TranslateXProperty) + e.DeltaManipulation.Translation.X;
            double x2 = (double)Grid_Page_More.RenderTransform.GetValue(CompositeTransform.TranslateXProperty) + e.DeltaManipulation.Translation.X;
            double mask1 = Grid_TapArea_More.Opacity - (e.DeltaManipulation.Translation.X / 2040);
            double mask2 = Grid_Page_More.Opacity - (e.DeltaManipulation.Translation.X / 2040);
            if (x1 > 0)
            {
                x1 = 0;
            }
            if (x2 > 0)
            {
                x2 = 0;
            }
            if (mask1 < 0.8)
            {
                mask1 = 0.8;
            }
            if (mask2 < 0.8)
            {
                mask2 = 0.8;
            }

            // Both elements receive the same translation, so the tap area and the panel stay
            // aligned during the drag.
            DoubleAnimation animation_X1 = new DoubleAnimation()
            {
                Duration = new Duration(TimeSpan.Zero),
                To = x1
            };

            DoubleAnimation animation_X2 = new DoubleAnimation()
            {
                Duration = new Duration(TimeSpan.Zero),
                To = x2
            };

            DoubleAnimation animation_mask1 = new DoubleAnimation()
            {
                Duration = new Duration(TimeSpan.Zero),
                To = mask1
            };

            DoubleAnimation animation_mask2 = new DoubleAnimation()
            {
                Duration = new Duration(TimeSpan.Zero),
                To = mask2
            };

            // Built and started fresh on each delta, the same way as the panel's drag handler.
            Storyboard sb = new Storyboard();
            sb.Children.Add(animation_X1);
            sb.Children.Add(animation_X2);
            sb.Children.Add(animation_mask1);
            sb.Children.Add(animation_mask2);

            Storyboard.SetTarget(animation_X1, Grid_TapArea_More);
            Storyboard.SetTarget(animation_X2, Grid_Page_More);
            Storyboard.SetTarget(animation_mask1, Grid_TapArea_More);
            Storyboard.SetTarget(animation_mask2, Grid_Page_More);
            Storyboard.SetTargetProperty(animation_X1, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTargetProperty(animation_X2, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTargetProperty(animation_mask1, new PropertyPath("(UIElement.Opacity)"));
            Storyboard.SetTargetProperty(animation_mask2, new PropertyPath("(UIElement.Opacity)"));
            sb.Begin();
        }


        #endregion LiveTileTips

        #endregion  Event

    }
}
