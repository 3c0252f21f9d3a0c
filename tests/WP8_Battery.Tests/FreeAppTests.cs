/*
 * Tests the free-app list read from a served XML file. The More panel shows eight built-in items,
 * and a served list replaces them after a restart. Back from home offers one served app on a
 * Promotion page. Served holds three entries: the first is marked hot, one has a web address as
 * its AppID and one has a plain id. This lets taps be matched against the browser and store lines
 * in Phone.Log.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PhoneHost;
using Xunit;

namespace WP8_Battery.Tests
{
    public class FreeAppTests
    {
        private const string Served =
            "<FreeAppsSettings>" +
            "<FreeAppSetting AppName=\"Torch Pro\" AppImageUri=\"http://img.example/torch.png\" AppID=\"11111111-2222\" AppDescription=\"A torch.\" IsHot=\"1\" />" +
            "<FreeAppSetting AppName=\"Web Weather\" AppImageUri=\"http://img.example/weather.png\" AppID=\"http://weather.example/app\" AppDescription=\"Weather.\" IsHot=\"0\" />" +
            "<FreeAppSetting AppName=\"Notes\" AppImageUri=\"http://img.example/notes.png\" AppID=\"99999999-8888\" AppDescription=\"Notes.\" IsHot=\"0\" />" +
            "</FreeAppsSettings>";

        private static void ServeApps(TestPhone phone)
        {
            phone.Web.Serve("http://freeapps.example/MoblieServices/MobileFreeAppSetting/BatteryPlus/WPFreeAppSettings.xml", Served);
        }

        /// <summary>
        /// Reads the item controls from StackPanel_FreeApps. The cast requires every child to be a
        /// ControlFreeAppItem.
        /// </summary>
        private static ControlFreeAppItem[] Items()
        {
            return ((StackPanel)Phone.Find("StackPanel_FreeApps")).Children.Cast<ControlFreeAppItem>().ToArray();
        }

        [Fact]
        public void TheMorePanelListsTheServedAppsAndOpensThem()
        {
            using (var phone = new TestPhone())
            {
                phone.Launch();
                // No file is served yet, so the panel holds the eight built-in items.
                Assert.Equal(8, Items().Length);

                ServeApps(phone);
                // The test restarts before it expects the served list. That list arrives
                // asynchronously, so the test pumps until three items show.
                phone.Restart();
                Assert.True(TestWeb.PumpUntil(() => Items().Length == 3));
                // In served order, IsHot="1" gives a visible Grid_IsHot and "0" a collapsed one.
                Assert.Equal(new[] { Visibility.Visible, Visibility.Collapsed, Visibility.Collapsed }, Items().Select(i => ((FrameworkElement)i.FindName("Grid_IsHot")).Visibility));
                Phone.Tap("Button_ToMore");
                Phone.Tap("\"Web Weather\"");
                Phone.Tap("\"Notes\"");
                // The web-address AppID opens in the browser, and the plain id opens in the store.
                Assert.Contains("[task] browser opens http://weather.example/app", Phone.Log);
                Assert.Contains("[task] store opens the app 99999999-8888", Phone.Log);
            }
        }

        [Fact]
        public void BackAtHomeOffersAServedAppAndExitSavesAndCloses()
        {
            using (var phone = new TestPhone())
            {
                ServeApps(phone);
                phone.Launch();
                // The start-animation flag is cleared before Back. Which served app the Promotion
                // page picks is not fixed, so its icon is checked against all three.
                App.BatterySettings.IsStartAnimationOpened = false;
                Phone.Back();
                Assert.IsType<Promotion>(Phone.Page);
                string icon = ((Image)Phone.Find("Image_PromAppIcon")).Source.ToString();
                Assert.Contains(icon, new[] { "http://img.example/torch.png", "http://img.example/weather.png", "http://img.example/notes.png" });
                // Exit must close the app. The next launch still sees the flag as false, so the
                // cleared value was saved.
                Phone.Tap("Button_Exit");
                Assert.False(Phone.IsRunning);

                phone.Launch();
                Assert.False(App.BatterySettings.IsStartAnimationOpened);
                // With the promo flag also cleared, Back from home closes the app.
                App.BatterySettings.IsFreeAppsPromoOpened = false;
                Phone.Back();
                Assert.False(Phone.IsRunning);
            }
        }
    }
}
