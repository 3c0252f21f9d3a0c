/*
 * Drives the level and compass pages with simulated sensor readings and checks the transforms,
 * visibility and texts they produce, then checks that tip pages follow the phone's culture. The
 * two helpers look up named elements on the current page.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PhoneHost;
using Xunit;

namespace WP8_Battery.Tests
{
    public class ToolPageTests
    {
        private static CompositeTransform TransformOf(string name)
        {
            return (CompositeTransform)Phone.Find(name).RenderTransform;
        }

        private static string Text(string name)
        {
            return ((TextBlock)Phone.Find(name)).Text;
        }

        [Fact]
        public void LevelMovesTheBubbleWhenFlatAndTheBarsWhenUpright()
        {
            using (var phone = new TestPhone())
            {
                phone.Launch("/LevelPage.xaml?Action=Level");
                // Flat phone, with z near -1: the asserted offsets imply 200 per unit of reading,
                // so x 0.1 gives TranslateX -20 and y -0.2 gives TranslateY -40.
                Phone.Accelerometer(0.1, -0.2, -0.9);
                Assert.Equal(Visibility.Visible, Phone.Find("Canvas_All").Visibility);
                Assert.Equal(-20, TransformOf("Ellipse_Bubble").TranslateX, 3);
                Assert.Equal(-40, TransformOf("Ellipse_Bubble").TranslateY, 3);

                // Upright phone, with z small: the flat canvas hides and the bar grid shows. The X
                // bar gets -60 from x 0.3, while the flat bubble keeps its last offset of -20.
                // With y dominant, only Grid_X shows.
                Phone.Accelerometer(0.3, -0.9, 0.1);
                Assert.Equal(Visibility.Collapsed, Phone.Find("Canvas_All").Visibility);
                Assert.Equal(Visibility.Visible, Phone.Find("Grid_XY").Visibility);
                Assert.Equal(-60, TransformOf("Ellipse_BubbleX").TranslateX, 3);
                Assert.Equal(-20, TransformOf("Ellipse_Bubble").TranslateX, 3);
                Assert.True(Phone.Find("Grid_X").Visibility == Visibility.Visible && Phone.Find("Grid_Y").Visibility == Visibility.Collapsed);

                // With x dominant, the bars swap and only Grid_Y shows.
                Phone.Accelerometer(-0.95, 0.15, 0.1);
                Assert.True(Phone.Find("Grid_X").Visibility == Visibility.Collapsed && Phone.Find("Grid_Y").Visibility == Visibility.Visible);
            }
        }

        [Fact]
        public void CompassTurnsTheFaceAndCalibratesWhenInaccurate()
        {
            using (var phone = new TestPhone())
            {
                phone.Launch("/CompassPage.xaml?Action=Compass");
                // Heading 90 with accuracy 5 turns the face the other way, to 270, and the
                // reciprocal heading is 90 + 180 = 270.
                Phone.Compass(90, 5);
                Assert.Equal(270, TransformOf("CompassFace").Rotation, 3);
                Assert.Equal(Visibility.Collapsed, Phone.Find("calibrationStackPanel").Visibility);
                Assert.Equal("90 270", Text("HeadingTextBlock") + " " + Text("RecipTextBlock"));
                // AlphaButton switches the readouts to compass letters, and the change shows on
                // the next reading.
                Phone.Tap("AlphaButton");
                Phone.Compass(90, 5);
                Assert.Equal("E W", Text("HeadingTextBlock") + " " + Text("RecipTextBlock"));

                // Accuracy 35 opens the calibration panel, which shows the accuracy to one
                // decimal. A later accuracy of 8 reports completion, and the button brings back
                // the content panel.
                Phone.Compass(100, 35);
                Assert.Equal(Visibility.Visible, Phone.Find("calibrationStackPanel").Visibility);
                Assert.Equal("35.0", Text("CalibrationTextBlock"));
                Phone.Compass(100, 8);
                Assert.Equal("Complete!", Text("CalibrationTextBlock"));
                Phone.Tap("calibrationButton");
                Assert.Equal(Visibility.Visible, Phone.Find("ContentPanel").Visibility);
            }
        }

        [Fact]
        public void TipsAreListedInThePhonesLanguage()
        {
            using (var phone = new TestPhone())
            {
                phone.Launch("/Tips-Recharge.xaml");
                Assert.Contains(Phone.Show(), line => line.Contains("\"Charging Tips\""));

                // The culture is set before a restart so that the new process loads the Chinese
                // tip texts.
                Phone.SetCulture("zh-Hans-CN");
                phone.Restart("/Tips-PowerSaving.xaml");
                var shown = Phone.Show();
                Assert.Contains(shown, line => line.Contains("TextBlock_MainTitle") && line.Contains("省电秘诀"));
                Assert.Contains(shown, line => line.Contains("\"更新系统软件\""));
            }
        }
    }
}
