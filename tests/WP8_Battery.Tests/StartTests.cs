/*
 * Checks what an app start does on a fresh TestPhone: the start counter, persisted battery
 * settings, the update and ad settings downloaded at start, and that patron status comes only from
 * a licence. Each test launches, changes state, then restarts as a new process and checks what
 * survived or was fetched.
 */
using System;
using System.Linq;
using Custom.AD;
using PhoneHost;
using Xunit;

namespace WP8_Battery.Tests
{
    public class StartTests
    {
        [Fact]
        public void LaunchCountsStartsKeepsSettingsAndReadsTheServedSettings()
        {
            using (var phone = new TestPhone())
            {
                phone.Launch("/Tips-Recharge.xaml");
                Assert.Equal(1, App.NumberOfStarts);
                // Before any ad settings are served, the app's ad list holds the same ad types, in
                // the same order, as a freshly built ADViewModel.
                Assert.Equal(new ADViewModel().AD.Select(a => a.AdType), ((App)App.Current).ADList.AD.Select(a => a.AdType));
                App.BatterySettings.IsStartAnimationOpened = false;

                // Served before the restart so that the next start's settings requests find these
                // files.
                phone.Web.Serve("http://updates.example/MoblieServices/MobileUpdateSetting/BatteryPlus/WPUpdateSettings.xml",
                    "<UpdateSettings><UpdateSetting Version=\"01.20.00.00\" /></UpdateSettings>");
                phone.Web.Serve("http://ads.example/MoblieServices/MobileADSetting/BatteryPlus/WPAdSettings.xml",
                    "<AdSettings><AdSetting AdType=\"HouseAD\" AppID=\"http://ads.example/go\" SecondaryID=\"http://ads.example/ad.png\" Status=\"1\" /></AdSettings>");
                phone.Restart("/Tips-Recharge.xaml");

                Assert.Equal(2, App.NumberOfStarts);
                Assert.False(App.BatterySettings.IsStartAnimationOpened);
                // The downloads finish asynchronously, so the UI thread is pumped until the served
                // version appears, failing after ten seconds.
                Assert.True(TestWeb.PumpUntil(() => App.NewVersionNumber == "01.20.00.00"));
                Assert.True(TestWeb.PumpUntil(() => ((App)App.Current).ADList.AD.Count == 1));
            }
        }

        [Fact]
        public void OnlyAnActivePatronLicenceMakesAPatron()
        {
            using (var phone = new TestPhone())
            {
                phone.Launch("/Tips-Recharge.xaml");
                Assert.False(App.IsPatron);
                // A stored IsPatron flag on its own is not honoured on the next start; only the
                // licence activated below makes a patron.
                System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["IsPatron"] = true;
                ((App)App.Current).SaveStorageSeetings();
                phone.Restart("/Tips-Recharge.xaml");
                Assert.False(App.IsPatron);

                Phone.ActivateLicenseForTest("Platinum_Durable");
                phone.Restart("/Tips-Recharge.xaml");
                Assert.True(App.IsPatron);
            }
        }
    }
}
