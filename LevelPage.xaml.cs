/*
 * Runs a bubble level from accelerometer readings. The constructor sets the captions, subscribes
 * to readings and starts the sensor, and each reading is queued onto the UI thread. There
 * UpdateBubble chooses a flat two-axis view or an upright one-axis view and animates bubbles to
 * offsets of 200 pixels per g. The two-axis bubble moves only while its target stays within 175
 * pixels of the center, which GetDistance checks, but the one-axis bubbles move on every reading.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Battery.Utility;
using HelperLibrary;
using WP8_Battery.Resources;
using Microsoft.Devices.Sensors;
using Microsoft.Xna.Framework;

namespace WP8_Battery
{
    public partial class LevelPage : PhoneApplicationPage
    {
        private Accelerometer accelSensor = null;
        private Vector3 accelReading = new Vector3();

        double PreviousCoordinatesX = 0;
        double PreviousCoordinatesY = 0;

        Storyboard SB = new Storyboard();

        public LevelPage()
        {
            InitializeComponent();
            SetLocalization();

            this.accelSensor = new Accelerometer();
            this.accelSensor.ReadingChanged += new EventHandler<AccelerometerReadingEventArgs>(AccelerometerReadingChanged);
            // If Start throws AccelerometerFailedException, the page still opens but receives no
            // readings, so the bubbles never move.
            try
            {
                accelSensor.Start();
            }
            catch (AccelerometerFailedException)
            {
            }

        }

        private void SetLocalization()
        {
            if (UICultureHelper.GetUICulture() == UICultureType.TraditionalChinese)
            {
                TextBlock_Flashlightisrunning.Text = "水平仪运行中…";
                TextBlock_PressBACKtoleave.Text = "按下「硬件返回键」离开";
            }
        }

        public void AccelerometerReadingChanged(object sender, AccelerometerReadingEventArgs e)
        {
            // UpdateBubble changes visibility and starts storyboards on page elements, so each
            // reading is queued on the dispatcher.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                UpdateBubble(e);
            });
        }

        protected void UpdateBubble(AccelerometerReadingEventArgs e)
        {
            // Readings are in units of g, so |Z| of at least 0.5 means the phone is within about
            // 60 degrees of lying flat, and the two-axis canvas is shown.
            if (Math.Abs(e.Z) >= 0.5)
            {
                Grid_XY.Visibility = System.Windows.Visibility.Collapsed;
                Canvas_All.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                Grid_XY.Visibility = System.Windows.Visibility.Visible;
                Canvas_All.Visibility = System.Windows.Visibility.Collapsed;

                // When the phone is upright, the axis carrying most of the gravity picks the grid:
                // in portrait Y is near ±1 and Grid_X shows. If neither X nor Y reaches 0.5, both
                // grids keep their last visibility.
                if (Math.Abs(e.Y) >= 0.5)
                {
                    Grid_X.Visibility = Visibility.Visible;
                    Grid_Y.Visibility = Visibility.Collapsed;
                }
                else if (Math.Abs(e.X) >= 0.5)
                {
                    Grid_X.Visibility = Visibility.Collapsed;
                    Grid_Y.Visibility = Visibility.Visible;
                }
            }

            #region 运行气泡AllRegion

            // The target is the reading times 200, with X negated. For X = 0.6 and Y = -0.6 it is
            // (-120, -120), about 170 from the center, so the bubble moves there. For X = 0.9 it
            // is 180 away and the bubble stays where it is.
            if (GetDistance(0, 0, -(float)e.X * 200f, (float)e.Y * 200f) < 175)
            {
                // Each animation has no From value, so it runs for 100 ms from the bubble's
                // current offset.
                SB = new Storyboard();

                DoubleAnimation PA_TX = new DoubleAnimation();
                PA_TX.Duration = new Duration(TimeSpan.FromMilliseconds(100));
                PA_TX.To = -(float)e.X * 200f;

                DoubleAnimation PA_TY = new DoubleAnimation();
                PA_TY.Duration = new Duration(TimeSpan.FromMilliseconds(100));
                PA_TY.To = (float)e.Y * 200f;


                SB.Children.Add(PA_TX);
                SB.Children.Add(PA_TY);

                Storyboard.SetTarget(PA_TX, Ellipse_Bubble);
                Storyboard.SetTarget(PA_TY, Ellipse_Bubble);

                Storyboard.SetTargetProperty(PA_TX, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
                Storyboard.SetTargetProperty(PA_TY, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateY)"));

                SB.Begin();
            }

            Storyboard SB_X = new Storyboard();
            DoubleAnimation PA_TX_X = new DoubleAnimation();
            PA_TX_X.Duration = new Duration(TimeSpan.FromMilliseconds(100));
            PA_TX_X.To = -(float)e.X * 200f;

            DoubleAnimation PA_TY_X = new DoubleAnimation();
            PA_TY_X.Duration = new Duration(TimeSpan.FromMilliseconds(100));
            PA_TY_X.To = -(float)e.Y * 200f;

            SB_X.Children.Add(PA_TX_X);
            SB_X.Children.Add(PA_TY_X);
            Storyboard.SetTarget(PA_TX_X, Ellipse_BubbleX);
            Storyboard.SetTarget(PA_TY_X, Ellipse_BubbleY);
            Storyboard.SetTargetProperty(PA_TX_X, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTargetProperty(PA_TY_X, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            SB_X.Begin();

            #endregion
        }

        private void SB_Completed(object sender, EventArgs e)
        {
            SB = null;
        }

        /// <summary>
        /// This is the straight-line distance. With A at (0, 0) it is the length of the target
        /// offset.
        /// </summary>
        private double GetDistance(double A_x, double A_y, double B_x, double B_y)
        {
            double DistanceX = Math.Abs(B_x - A_x);
            double DistanceY = Math.Abs(B_y - A_y);
            return Math.Sqrt(DistanceX * DistanceX + DistanceY * DistanceY);
        }

    }
}
