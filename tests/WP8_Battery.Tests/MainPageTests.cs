/*
 * Tests the main page against a simulated battery, network and Bluetooth. It covers the figures,
 * battery paths and usage estimates; refresh and pin with their live tiles; the stats panel and
 * its confirmed reset; quick-settings buttons; quick tiles that need a license; sliding panels
 * with Back; and the prompts at later starts. The helpers read a named element's text, visibility
 * or TranslateX, or search Phone.Log. Each test runs in its own TestPhone.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Shell;
using PhoneHost;
using Xunit;

namespace WP8_Battery.Tests
{
    public class MainPageTests
    {
        private static string Text(string name)
        {
            return ((TextBlock)Phone.Find(name)).Text;
        }

        private static bool Shown(string name)
        {
            return Phone.Find(name).Visibility == Visibility.Visible;
        }

        private static double TranslateX(string name)
        {
            return ((CompositeTransform)Phone.Find(name).RenderTransform).TranslateX;
        }

        /// <summary>
        /// True when any log line contains the text, so part of a message is enough.
        /// </summary>
        private static bool Reported(string text)
        {
            return Phone.Log.Any(line => line.Contains(text));
        }

        [Fact]
        public void BatteryStatusAndUsageFollowTheBattery()
        {
            using (var phone = new TestPhone())
            {
                // At 57% on battery with five hours left, the life reads 57 and the hours read 5
                // with the day part hidden. Only the half-battery path is shown.
                Phone.SetBattery(57, false, TimeSpan.FromHours(5));
                phone.Launch();
                Assert.Equal("57", Text("TextBlock_BatteryLife"));
                Assert.Equal("5", Text("TextBlock_Main_Time_HH"));
                Assert.False(Shown("StackPanel_Main_Time_DD"));
                Assert.True(Shown("Path_BatteryHelf") && !Shown("Path_BatteryFull") && !Shown("Path_BatteryLow"));
                Assert.Equal("Battery in use", Text("TextBlock_Status"));
                // Usage rows are written as days, hours and minutes. For the same charge, standby
                // reads 0d 5h 0m, the 2G phone row 0d 0h 10m and music 0d 0h 48m.
                Assert.Equal("0d 5h 0m", Text("TextBlock_Standby"));
                Assert.Equal("0d 0h 10m", Text("TextBlock_Phone2G"));
                Assert.Equal("0d 0h 48m", Text("TextBlock_MUSIC"));

                // Plugging in at 100% switches the status to Charging and hides the life-time and
                // usage panels. It also reports the fully-charged message.
                Phone.SetBattery(100, true, TimeSpan.Zero);
                Assert.Equal("Charging", Text("TextBlock_Status"));
                Assert.False(Shown("StackPanel_MainLifeTime"));
                Assert.False(Shown("StackPanel_PowerUsage"));
                Assert.True(Reported("[message] Battery+: Your battery is fully charged."));
            }
        }

        [Fact]
        public void RefreshRecomputesAndUpdatesTheTiles()
        {
            using (var phone = new TestPhone())
            {
                phone.Launch();
                // Pinning makes a second active tile. A refresh at 30% with 90 minutes left then
                // shows standby 0d 1h 30m and sets that tile's title to 30%.
                Phone.Tap("Button_Pin");
                Assert.Equal(2, ShellTile.ActiveTiles.Count());
                Phone.SetBattery(30, false, TimeSpan.FromMinutes(90));
                Phone.Tap("Button_RefreshBatteryLife");
                Assert.Equal("0d 1h 30m", Text("TextBlock_Standby"));
                Assert.Equal("30%", ShellTile.ActiveTiles.Last().Data.Title);
                Assert.True(Reported("[tile] updated / \"Battery+\""));

                // While charging, a refresh writes a back text beginning "Last updated" on the
                // first tile. Thirty minutes later, a tile update must appear in the log after the
                // periodic task's start line.
                Phone.SetBattery(50, true, TimeSpan.Zero);
                Phone.Tap("Button_RefreshBatteryLife");
                Assert.StartsWith("Last updated", ((StandardTileData)ShellTile.ActiveTiles.First().Data).BackContent);
                Phone.Wait(TimeSpan.FromMinutes(30));
                Assert.Contains(Phone.Log.SkipWhile(line => line != "[scheduler] running Battery_Periodic_Task"), line => line.StartsWith("[tile] updated / "));

                // A second Pin tap unpins, leaving a single active tile.
                Phone.Tap("Button_Pin");
                Assert.Single(ShellTile.ActiveTiles);
            }
        }

        [Fact]
        public void StatsShowTheHistoryAndResetOnlyAfterTheConfirm()
        {
            using (var phone = new TestPhone())
            {
                // Launching while charging records one charge, so stats show 1 and a real
                // last-charge time. The chart holds a single bar of height 80 at the 40% level.
                Phone.SetBattery(40, true, TimeSpan.Zero);
                phone.Launch();
                Phone.Tap("Button_ToMore");
                Phone.Tap("Button_GotoStats");
                // Opening stats slides the More panel to -960, twice the -480 it takes when only
                // More is open.
                Assert.Equal(-960, TranslateX("Grid_Page_More"));
                Assert.Equal("1", Text("TextBlock_ChargesNumber"));
                Assert.NotEqual("???", Text("TextBlock_LastChargeTime"));
                Assert.Equal("NOKIA RM-821_eu_euro1_342", Text("TextBlock_Device"));
                Assert.Equal(80, ((FrameworkElement)((StackPanel)Phone.Find("StackPanel_BatteryChart")).Children.Single()).Height);

                Phone.SetBattery(40, false, TimeSpan.FromHours(4));
                // Reset asks first. A queued Cancel keeps the count at 1, while a queued OK drops
                // it to 0 and puts ??? back as the last charge time.
                Phone.Answers.Enqueue(MessageBoxResult.Cancel);
                Phone.Tap("Button_RefreshBatteryStats");
                Assert.Equal("1", Text("TextBlock_ChargesNumber"));
                Phone.Answers.Enqueue(MessageBoxResult.OK);
                Phone.Tap("Button_RefreshBatteryStats");
                Assert.Equal("0", Text("TextBlock_ChargesNumber"));
                Assert.Equal("???", Text("TextBlock_LastChargeTime"));
            }
        }

        [Fact]
        public void QuickSettingsOpenThePhonesSettingsAndShowTheState()
        {
            using (var phone = new TestPhone())
            {
                Phone.SetNetwork("cellular");
                phone.Launch();
                // Active quick settings are painted this green. The Bluetooth button follows the
                // simulated state as it changes, without a restart.
                var green = Color.FromArgb(255, 51, 153, 51);
                Assert.Equal(green, ((SolidColorBrush)((Button)Phone.Find("Button_Cellular")).Background).Color);
                Assert.NotEqual(green, ((SolidColorBrush)((Button)Phone.Find("Button_Wifi")).Background).Color);
                Phone.SetBluetooth(true);
                Assert.Equal(green, ((SolidColorBrush)((Button)Phone.Find("Button_BlueTooth")).Background).Color);
                Phone.SetBluetooth(false);
                Assert.NotEqual(green, ((SolidColorBrush)((Button)Phone.Find("Button_BlueTooth")).Background).Color);
                // Each button opens the matching phone settings page, as the log shows. Stop Music
                // logs that the music stopped.
                foreach (string name in new[] { "Button_Airplane", "Button_Wifi", "Button_Cellular", "Button_BlueTooth" })
                    Phone.Tap(name);
                Assert.True(Reported("settings open: AirplaneMode") && Reported("settings open: WiFi") && Reported("settings open: Cellular") && Reported("settings open: Bluetooth"));
                Phone.Tap("Button_StopMusic");
                Assert.True(Reported("[music] stopped"));
            }
        }

        [Fact]
        public void PatronsPinQuickActionTilesThatOthersCannot()
        {
            using (var phone = new TestPhone())
            {
                phone.Launch();
                // On a fresh phone, the locked button stands in place of the Wifi quick pin.
                Assert.True(Shown("Button_FastPin_Wifi_Lock"));
                Assert.False(Shown("Button_FastPin_Wifi"));

                // After the Gold_Durable license and a restart, the real button shows. It pins a
                // FunctionPage tile with Action=Wifi.
                Phone.ActivateLicenseForTest("Gold_Durable");
                phone.Restart();
                Assert.False(Shown("Button_FastPin_Wifi_Lock"));
                Phone.Tap("Button_FastPin_Wifi");
                Assert.Contains(ShellTile.ActiveTiles, t => t.NavigationUri.OriginalString == "/FunctionPage.xaml?Action=Wifi");
                // Switching to cellular and coming back from Settings sets that tile's back image
                // to the Wifi-off picture. A second tap unpins the tile.
                Phone.SetNetwork("cellular");
                Phone.Tap("Button_Setting");
                Phone.Back();
                Assert.Equal("/Assets/LiveTiles/M-WIFI-Off.png", ((FlipTileData)ShellTile.ActiveTiles.Last().Data).BackgroundImage.OriginalString);
                Phone.Tap("Button_FastPin_Wifi");
                Assert.DoesNotContain(ShellTile.ActiveTiles, t => t.NavigationUri.OriginalString.Contains("Action=Wifi"));
            }
        }

        [Fact]
        public void PanelsSlideAndBackClosesThemThenLeaves()
        {
            using (var phone = new TestPhone())
            {
                // The promo flag is set to false both before and after launch. The final Back is
                // then expected to close the app.
                App.BatterySettings.IsFreeAppsPromoOpened = false;
                phone.Launch();
                App.BatterySettings.IsFreeAppsPromoOpened = false;
                // A 100 swipe opens the Save panel to 480, and Tips pushes it to 960. Each Back
                // undoes one step: 960 to 480 to 0, then More from -480 to 0. Only after that does
                // Back leave the app.
                Phone.Swipe("Grid_TapArea_Save", 100, 0);
                Assert.Equal(480, TranslateX("Grid_Page_Save"));
                Phone.Tap("Button_GotoTips");
                Assert.Equal(960, TranslateX("Grid_Page_Save"));
                Phone.Back();
                Assert.Equal(480, TranslateX("Grid_Page_Save"));
                Phone.Back();
                Assert.Equal(0, TranslateX("Grid_Page_Save"));
                Phone.Swipe("Grid_TapArea_More", -100, 0);
                Assert.Equal(-480, TranslateX("Grid_Page_More"));
                Phone.Back();
                Assert.Equal(0, TranslateX("Grid_Page_More"));
                Assert.True(Phone.IsRunning);
                Phone.Back();
                Assert.False(Phone.IsRunning);
            }
        }

        [Fact]
        public void PromptsComeAtTheSixthStartAndForANewerVersion()
        {
            using (var phone = new TestPhone())
            {
                // The rate texts are served from the start, yet five restarts open no browser.
                // After the update file is served, the sixth start shows the served title and
                // text, opens the store review and the social page, and later reports a newer
                // version.
                phone.Web.Serve("http://ratedata.example/MoblieServices/MobileRateDescriptionData/BatteryPlusNext/RateDescriptionData.xml",
                    "<Descriptions><Description Title=\"Served title\" Content=\"Served text\" UICultureType=\"enus\" /></Descriptions>");
                for (int start = 1; start <= 5; start++)
                    phone.Restart();
                Assert.False(Reported("browser opens"));
                phone.Web.Serve("http://updates.example/MoblieServices/MobileUpdateSetting/BatteryPlus/WPUpdateSettings.xml",
                    "<UpdateSettings><UpdateSetting Version=\"02.00.00.00\" /></UpdateSettings>");
                phone.Restart();
                Assert.Equal(6, App.NumberOfStarts);
                Assert.True(Reported("[message] Served title: Served text") && Reported("store opens the review of this app"));
                Assert.True(Reported("browser opens http://social.example/BatteryPlus"));
                Assert.True(TestWeb.PumpUntil(() => Reported("A new version")));
            }
        }
    }
}
