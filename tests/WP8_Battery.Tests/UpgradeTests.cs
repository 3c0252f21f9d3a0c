/*
 * Checks the upgrade flow from the main page's wifi-lock pin button: which upgrade page opens, the
 * store prices on its buy buttons, and that a patron is made only when a purchase meets an active
 * licence. ListProducts registers three durable products with the phone's store.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using PhoneHost;
using Xunit;

namespace WP8_Battery.Tests
{
    public class UpgradeTests
    {
        private static Button Buy(string name)
        {
            return (Button)Phone.Find(name);
        }

        private static void ListProducts()
        {
            Phone.ListProduct("Gold_Durable", "$0.99");
            Phone.ListProduct("Platinum_Durable", "$2.99");
            Phone.ListProduct("Diamond_Durable", "$9.99");
        }

        [Fact]
        public void TheBuyingTipLeadsToThePricesAndAnUnpaidPurchaseUnlocksNothing()
        {
            using (var phone = new TestPhone())
            {
                phone.Launch();
                Phone.Tap("Button_FastPin_Wifi_Lock");
                Assert.IsType<UpgradeNormal>(Phone.Page);
                // No products are listed yet, so the buy button stays disabled.
                Assert.False(Buy("Button_BuyGold").IsEnabled);

                ListProducts();
                // Leaving and reopening the page makes it read the newly listed prices.
                Phone.Back();
                Phone.Tap("Button_FastPin_Wifi_Lock");
                Assert.Equal("$0.99", Buy("Button_BuyGold").Content);
                Assert.Equal("$9.99", Buy("Button_BuyDiamond").Content);
                // Buying without an active licence leaves the app a non-patron and keeps the pin
                // button visible.
                Phone.Tap("Button_BuyGold");
                Assert.False(App.IsPatron);
                Phone.Back();
                Assert.Equal(Visibility.Visible, Phone.Find("Button_FastPin_Wifi_Lock").Visibility);

                // Four restarts bring the count to five starts, after which the same tap opens
                // Upgrade instead of UpgradeNormal.
                for (int start = 2; start <= 5; start++) phone.Restart();
                Phone.Tap("Button_FastPin_Wifi_Lock");
                Assert.IsType<Upgrade>(Phone.Page);
            }
        }

        [Fact]
        public void AnActiveLicenceAfterBuyingMakesAPatron()
        {
            using (var phone = new TestPhone())
            {
                ListProducts();
                for (int start = 1; start <= 3; start++) phone.Restart();
                Phone.Tap("Button_FastPin_Wifi_Lock");
                Phone.ActivateLicenseForTest("Gold_Durable");
                Phone.Tap("Button_BuyGold");
                Phone.Wait(System.TimeSpan.FromSeconds(2));
                Assert.True(App.IsPatron);
                Assert.False(App.BatterySettings.IsFreeAppsPromoOpened);
                // The purchase also writes a profit-sharing record to the mobile service's table
                // files, so the test polls until that record appears.
                Assert.True(TestWeb.PumpUntil(() => App.PSM != null && File.Exists(Path.Combine(phone.Cloud, "ProfitSharingMember.json"))));
                Assert.Contains(Phone.Log, line => line.StartsWith("[message] Purchase complete"));
                Assert.IsType<MainPage>(Phone.Page);
                // A null Parent shows the ad control was removed from the visual tree.
                Assert.Null(Phone.Find("myADController").Parent);
                Assert.Equal(Visibility.Collapsed, Phone.Find("Button_FastPin_Wifi_Lock").Visibility);
            }
        }
    }
}
