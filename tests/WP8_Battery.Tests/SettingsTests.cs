/*
 * Tests the settings page. Turning off the start animation is saved across a restart. The tools
 * pivot pins and removes tool tiles, with Level and FastRefresh disabled on a fresh phone. Opening
 * quick action tiles performs their action.
 */
using System.Linq;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PhoneHost;
using Xunit;

namespace WP8_Battery.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ATurnedOffToggleIsKeptAndTheStartNoLongerFades()
        {
            using (var phone = new TestPhone())
            {
                phone.Launch();
                Phone.Tap("Button_Setting");
                Phone.Tap("ToggleSwitch_StartAnimation");
                phone.Restart();
                Assert.False(App.BatterySettings.IsStartAnimationOpened);
                // With the toggle off, after the restart the root is fully opaque at once, the
                // live tile tips grid is collapsed, and the toggle reads unchecked.
                Assert.Equal(1, Phone.Find("LayoutRoot").Opacity);
                Assert.Equal(Visibility.Collapsed, Phone.Find("Grid_LiveTileTips").Visibility);
                Phone.Tap("Button_Setting");
                Assert.False(((ToggleSwitch)Phone.Find("ToggleSwitch_StartAnimation")).IsChecked);
            }
        }

        [Fact]
        public void ToolTilesArePinnedAndRemovedAndSomeAreForPatronsOnly()
        {
            using (var phone = new TestPhone())
            {
                phone.Launch();
                Phone.Tap("Button_Tools");
                // Tools opens the second pivot item.
                Assert.Equal(1, ((Pivot)Phone.Find("myPivot")).SelectedIndex);
                Assert.False(((System.Windows.Controls.Control)Phone.Find("CheckBox_Level")).IsEnabled);
                Assert.False(((System.Windows.Controls.Control)Phone.Find("CheckBox_FastRefresh")).IsEnabled);
                // Checking Compass pins a CompassPage tile, and the box is still checked on the
                // next visit. Unchecking it removes the tile and reports a message.
                Phone.Tap("CheckBox_Compass");
                Assert.Contains(ShellTile.ActiveTiles, t => t.NavigationUri.OriginalString == "/CompassPage.xaml?Action=Compass");
                Phone.Back();
                Phone.Tap("Button_Tools");
                Assert.True(((System.Windows.Controls.CheckBox)Phone.Find("CheckBox_Compass")).IsChecked);
                Phone.Tap("CheckBox_Compass");
                Assert.Single(ShellTile.ActiveTiles);
                Assert.Contains("[message] Removed successfully!: Compass Tile has been removed!", Phone.Log);
                // The page lock box locks the pivot.
                Phone.Tap("CheckBox_PageLock");
                Assert.True(((Pivot)Phone.Find("myPivot")).IsLocked);
            }
        }

        [Fact]
        public void QuickActionTilesDoTheirAction()
        {
            using (var phone = new TestPhone())
            {
                phone.Launch();
                // The tiles are opened only after a five-second wait. The Wifi tile logs the WiFi
                // settings task, and FastRefresh writes the new 42% into the first tile's Count.
                Phone.Wait(System.TimeSpan.FromSeconds(5));
                Phone.OpenTile("/FunctionPage.xaml?Action=Wifi");
                Assert.Contains("[task] settings open: WiFi", Phone.Log);
                Phone.SetBattery(42, false, System.TimeSpan.FromHours(3));
                Phone.OpenTile("/FunctionPage.xaml?Action=FastRefresh");
                Assert.Equal(42, ((FlipTileData)ShellTile.ActiveTiles.First().Data).Count);
            }
        }
    }
}
