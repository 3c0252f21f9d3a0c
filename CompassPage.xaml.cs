/*
 * Drives a compass screen from the phone's compass sensor. The constructor localizes texts, colors
 * labels for the light or dark theme, subscribes to the sensor's reading and calibration events,
 * and starts the sensor at 400 ms intervals. Each valid reading is handed to the UI thread. There
 * it either updates the heading and reciprocal texts and rotates the dial, or, while the
 * Calibrating flag is set, only shows the accuracy. A calibration request swaps the compass panel
 * for instructions until the calibration button swaps it back, and other buttons stop or restart
 * the sensor or switch between degree and compass-point text.
 */
using Microsoft.Devices.Sensors;
using Microsoft.Phone.Shell;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace WP8_Battery
{
    public partial class CompassPage
    {
        /// <summary>
        /// One sensor instance is shared by the constructor, which wires its events and starts it,
        /// and by the lock and unlock buttons, which stop and restart it.
        /// </summary>
        private Compass compass = new Compass();  
        private double TrueHeading;
        /// <summary>
        /// The opposite bearing of TrueHeading, kept between 0 and 360 by the branch in
        /// compass_CurrentValueChanged.
        /// </summary>
        private double ReciprocalHeading;
        /// <summary>
        /// The latest accuracy from the sensor, updated on every valid reading even while
        /// calibrating, and compared against 10 to decide whether calibration is complete.
        /// </summary>
        private double HeadingAccuracy;
        private RotateTransform transform = new RotateTransform();
        /// <summary>
        /// Chooses compass-point letters over degree numbers in HeadingText; the buttons only flip
        /// it, so the shown text changes on the next reading, not at once.
        /// </summary>
        private bool Alphabetic;
        /// <summary>
        /// Set when the sensor requests calibration and cleared by the calibration button; while
        /// set, readings update only the accuracy text and the dial stays still.
        /// </summary>
        private bool Calibrating;
        /// <summary>
        /// True while a rotation storyboard runs; RenderTransformAnim ignores new targets until the
        /// storyboard's Completed handler clears it, so animations never overlap.
        /// </summary>
        private bool IsAnimWorking;  

        public CompassPage()
        {
            try
            {
                InitializeComponent();
                SetLocalization();
                                
                this.compass.CurrentValueChanged += new EventHandler<SensorReadingEventArgs<CompassReading>>(this.compass_CurrentValueChanged);
                this.compass.Calibrate += new EventHandler<CalibrationEventArgs>(this.compass_Calibrate);
                
                // This theme resource is Visible only under the light theme, so light backgrounds
                // get black labels with red values and dark ones get two shades of gray.
                if ((Visibility)this.Resources["PhoneLightThemeVisibility"] == Visibility.Visible)
                {
                    SolidColorBrush BlackBrush = new SolidColorBrush(Colors.Black);
                    SolidColorBrush RedBrush = new SolidColorBrush(Colors.Red);
                    RecipLabelTextBlock.Foreground = BlackBrush;
                    HeadingLabelTextBlock.Foreground = BlackBrush;
                    RecipTextBlock.Foreground = RedBrush;
                    HeadingTextBlock.Foreground = RedBrush;
                    LockButton.Foreground = BlackBrush;
                    UnlockButton.Foreground = BlackBrush;
                    AlphaButton.Foreground = BlackBrush;
                    NumericButton.Foreground = BlackBrush;
                }
                else
                {
                    SolidColorBrush DarkGrayBrush = new SolidColorBrush(Colors.DarkGray);
                    SolidColorBrush LightGrayBrush = new SolidColorBrush(Colors.LightGray);
                    RecipLabelTextBlock.Foreground = DarkGrayBrush;
                    HeadingLabelTextBlock.Foreground = DarkGrayBrush;
                    RecipTextBlock.Foreground = LightGrayBrush;
                    HeadingTextBlock.Foreground = LightGrayBrush;
                    LockButton.Foreground = DarkGrayBrush;
                    UnlockButton.Foreground = DarkGrayBrush;
                    AlphaButton.Foreground = DarkGrayBrush;
                    NumericButton.Foreground = DarkGrayBrush;
                }

                // The same 400 ms interval is applied again when the unlock button restarts the
                // sensor.
                this.compass.TimeBetweenUpdates = TimeSpan.FromMilliseconds(400);
                this.compass.Start();

                SetImages();
            }
            catch (Exception c)
            {
                System.Windows.MessageBox.Show(c.Message.ToString(), "Error!", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Only Simplified Chinese overrides these texts; every other culture keeps the strings set
        /// in markup.
        /// </summary>
        private void SetLocalization()
        {
            if (HelperLibrary.UICultureHelper.GetUICulture() == HelperLibrary.UICultureType.SimplifiedChinese)
            {
                TextBlock_Flashlightisrunning.Text = "指南针运行中…";
                TextBlock_PressBACKtoleave.Text = "按下「硬件返回键」离开";
                TextBlock_CalibrationDescription.Text = "您设备的指南针需要校准，请把设备拿在你的面前，并像图上画8的方式挥动，来校准您的指南针，务必确保精确度字段出现「校准完成」绿色字样，方可保证您的指南针准确，校准后，请按下完成按钮回到指南针模式。";
                TextBlock_Accuracy.Text = "精确度: ";
                calibrationButton.Content = "完成";
            }
        }

        /// <summary>
        /// Swaps in the Chinese dial image for Simplified Chinese; other cultures keep the image
        /// from markup.
        /// </summary>
        private void SetImages()
        {
            if (HelperLibrary.UICultureHelper.GetUICulture() == HelperLibrary.UICultureType.SimplifiedChinese)
            {
                CompassFace.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Images/compass/compass_zh-cn.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// Animates the dial's rotation to mValue over 20 ms, starting from its current angle
        /// because only To is set. The property path resolves only if CompassFace's RenderTransform
        /// is a CompositeTransform. A call made while a storyboard is still running is dropped, not
        /// queued.
        /// </summary>
        private void RenderTransformAnim(double mValue)
        {
            if (IsAnimWorking == false)
            {
                DoubleAnimation myDoubleAnimation = new DoubleAnimation();
                myDoubleAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(20));
                myDoubleAnimation.To = mValue;
                Storyboard storyBoard = new Storyboard();
                storyBoard.Children.Add(myDoubleAnimation);

                Storyboard.SetTarget(myDoubleAnimation, this.CompassFace);
                Storyboard.SetTargetProperty(myDoubleAnimation, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.Rotation)"));

                IsAnimWorking = true;
                storyBoard.Completed += (s, e) => IsAnimWorking = false;

                storyBoard.Begin();
            }
        }

        /// <summary>
        /// The panel swap goes through the Dispatcher because it touches controls, while
        /// Calibrating is set right away; readings check the flag inside their own dispatched code.
        /// </summary>
        private void compass_Calibrate(object sender, CalibrationEventArgs e)
        {
            try
            {
                this.Dispatcher.BeginInvoke(() =>
                                                   {
                                                       this.calibrationStackPanel.Visibility = Visibility.Visible;
                                                       this.ContentPanel.Visibility = Visibility.Collapsed;
                                                   }
                );
                Calibrating = true;
            }
            catch (Exception c)
            {
                System.Windows.MessageBox.Show(c.Message.ToString(), "Error!", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// This is the only way out of calibration mode: it restores the compass panel and lets
        /// readings drive the dial again, whether or not accuracy reached 10.
        /// </summary>
        private void calibrationButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.calibrationStackPanel.Visibility = Visibility.Collapsed;
                this.ContentPanel.Visibility = Visibility.Visible;
                Calibrating = false;
            }
            catch (Exception c)
            {
                System.Windows.MessageBox.Show(c.Message.ToString(), "Error!", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Readings are ignored while IsDataValid is false. The lambda captures e and runs on the
        /// UI thread, where the fields and controls are updated.
        /// </summary>
        private void compass_CurrentValueChanged(object sender, SensorReadingEventArgs<CompassReading> e)
        {
            try
            {
                if (this.compass.IsDataValid)
                {
                    this.Dispatcher.BeginInvoke(() =>
                    {
                        HeadingAccuracy = e.SensorReading.HeadingAccuracy;
                        if (Calibrating == false)
                        {
                            TrueHeading = e.SensorReading.TrueHeading;

                            // For example, 250 gives 70 and 30 gives 210; both 180 and 360 take
                            // the first branch, giving 0 and 180.
                            if ((TrueHeading >= 180) && (TrueHeading <= 360))
                                ReciprocalHeading = TrueHeading - 180;
                            else
                                ReciprocalHeading = TrueHeading + 180;

                            HeadingTextBlock.Text = HeadingText(TrueHeading);
                            RecipTextBlock.Text = HeadingText(ReciprocalHeading);
                            // Turns the dial by the negative of the heading: a heading of 90 sets
                            // a rotation of 270, which is a quarter turn counterclockwise.
                            RenderTransformAnim(360 - TrueHeading);
                        }
                        else
                        {
                            // An accuracy of 10 or less counts as calibrated. Higher values are
                            // shown in red with one decimal, so 12.34 shows as 12.3.
                            if (HeadingAccuracy <= 10)
                            {
                                CalibrationTextBlock.Foreground = new SolidColorBrush(Colors.Green);
                                if (HelperLibrary.UICultureHelper.GetUICulture() == HelperLibrary.UICultureType.SimplifiedChinese)
                                    CalibrationTextBlock.Text = "校准完成";
                                else
                                    CalibrationTextBlock.Text = "Complete!";
                            }
                            else
                            {
                                CalibrationTextBlock.Foreground = new SolidColorBrush(Colors.Red);
                                CalibrationTextBlock.Text = HeadingAccuracy.ToString("0.0");
                            }
                        }
                    }
                    );
                }
            }
            catch (Exception c)
            {
                System.Windows.MessageBox.Show(c.Message.ToString(), "Error!", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Letters divide the heading by 45 and round to the nearest of eight sectors, wrapping
        /// with % 8. For example, 350 gives 7.78, which rounds to 8, then 0, showing N; 100 gives
        /// 2.22, showing E. Math.Round sends halves to the even number, so 22.5 shows N and 67.5
        /// shows E. Numbers use whole degrees, so 359.6 shows 360.
        /// </summary>
        private string HeadingText(double heading)
        {
            string[] points = { "N", "NE", "E", "SE", "S", "SW", "W", "NW" };
            return Alphabetic ? points[(int)Math.Round(heading / 45) % 8] : heading.ToString("0");
        }

        /// <summary>
        /// Stopping the sensor freezes the dial and texts at the last reading until unlock.
        /// </summary>
        private void LockButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.compass.Stop();
            }
            catch (Exception c)
            {
                System.Windows.MessageBox.Show(c.Message.ToString(), "Error!", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Restarts readings; the interval is applied after Start.
        /// </summary>
        private void UnlockButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.compass.Start();
                this.compass.TimeBetweenUpdates = TimeSpan.FromMilliseconds(400);
            }
            catch (Exception c)
            {
                System.Windows.MessageBox.Show(c.Message.ToString(), "Error!", MessageBoxButton.OK);
            }
        }

        private void NumericButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Alphabetic = false;
            }
            catch (Exception c)
            {
                System.Windows.MessageBox.Show(c.Message.ToString(), "Error!", MessageBoxButton.OK);
            }
        }

        private void AlphaButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Alphabetic = true;
            }
            catch (Exception c)
            {
                System.Windows.MessageBox.Show(c.Message.ToString(), "Error!", MessageBoxButton.OK);
            }
        }
    }
}
