/*
 * Tests the profit-sharing pages under a Chinese culture, on simulated devices that the TestPhone
 * switches between, sharing phone.Cloud. It covers creating a member, registering another member's
 * code, and saving a payment account. It also covers failures when the service stores nothing, and
 * recovering a member on another phone. JoinOn waits until the code the service returns has twelve
 * characters, then returns it.
 */
using System.IO;
using System.Linq;
using System.Windows.Controls;
using PhoneHost;
using Xunit;

namespace WP8_Battery.Tests
{
    public class ProfitSharingTests
    {
        private static string Text(string name)
        {
            return ((TextBlock)Phone.Find(name)).Text;
        }

        /// <summary>A Chinese phone accepts the invitation at its first start and creates a member.</summary>
        private static string JoinOn(TestPhone phone, string deviceId)
        {
            phone.SwitchTo(deviceId);
            Phone.SetCulture("zh-Hans-CN");
            phone.Launch();
            Assert.IsType<ProfitSharing>(Phone.Page);
            Phone.Tap("Button_CreateMember");
            // The code arrives asynchronously; a length of 12 marks it as filled in.
            Assert.True(TestWeb.PumpUntil(() => Text("TextBlock_ProfitSharingCode").Length == 12));
            return Text("TextBlock_ProfitSharingCode");
        }

        [Fact]
        public void AMemberRegistersACustomersCodeOnceAndSavesAPaymentAccount()
        {
            using (var phone = new TestPhone())
            {
                // B registers A's code, and its earnings show 2.
                string codeA = JoinOn(phone, "A");
                JoinOn(phone, "B");
                Phone.Type("TextBox_ProfitSharingCodeInput", codeA);
                Phone.Tap("Button_SubmitProfitSharingCode");
                Assert.True(TestWeb.PumpUntil(() => Text("TextBlock_Earnings") == "2"));

                // The same code is refused a second time. Clearing the input puts back the hint
                // text, which is rejected as invalid, and earnings stay at 2.
                Phone.Type("TextBox_ProfitSharingCodeInput", codeA);
                Phone.Tap("Button_SubmitProfitSharingCode");
                Assert.Contains(Phone.Log, line => line.Contains("You have already registered"));
                Phone.Type("TextBox_ProfitSharingCodeInput", "");
                Assert.Equal("Enter a friend's profit sharing code", ((TextBox)Phone.Find("TextBox_ProfitSharingCodeInput")).Text);
                Phone.Tap("Button_SubmitProfitSharingCode");
                Assert.Contains(Phone.Log, line => line.Contains("This profit sharing code is not valid"));
                Assert.Equal("2", Text("TextBlock_Earnings"));

                // Saving with nothing typed stores an empty account. The typed account and the
                // PayPal type survive a restart.
                Phone.Tap("Button_SavePayment");
                Assert.Equal("", App.PSM.PaymentAccount);
                Phone.Type("TextBox_PaymentAccount", "pay@mail.example");
                Phone.Tap("RadioButton_PaymentAccountTypePaypal");
                Phone.Tap("Button_SavePayment");
                phone.Restart();
                Assert.Equal("pay@mail.example", App.PSM.PaymentAccount);
                Assert.Equal("PayPal", App.PSM.PaymentAccountType);
            }
        }

        [Fact]
        public void ASaleOrAMemberThatTheServiceDoesNotStoreIsNotCounted()
        {
            using (var phone = new TestPhone())
            {
                string codeA = JoinOn(phone, "A");
                JoinOn(phone, "B");
                // The directory takes up the file's path, so the sale cannot be written.
                // Submitting then reports a network error, and earnings stay at 0.
                Directory.CreateDirectory(Path.Combine(phone.Cloud, "SalesHistory.json")); // the service stores no sale
                Phone.Type("TextBox_ProfitSharingCodeInput", codeA);
                Phone.Tap("Button_SubmitProfitSharingCode");
                Assert.True(TestWeb.PumpUntil(() => Phone.Log.Any(line => line.StartsWith("[message] Network error"))));
                Assert.Equal("0", Text("TextBlock_Earnings"));

                phone.SwitchTo("C");
                // Device C gets the same treatment for the member file, so creating a member
                // reports a registration failure and App.PSM stays null.
                File.Delete(Path.Combine(phone.Cloud, "ProfitSharingMember.json"));
                Directory.CreateDirectory(Path.Combine(phone.Cloud, "ProfitSharingMember.json")); // nor a member
                Phone.SetCulture("zh-Hans-CN");
                phone.Launch();
                Phone.Tap("Button_CreateMember");
                Assert.True(TestWeb.PumpUntil(() => Phone.Log.Any(line => line.StartsWith("[message] Registration failed: Your profit sharing account could not be created"))));
                Assert.Null(App.PSM);
            }
        }

        [Fact]
        public void AnotherPhoneRecoversAMemberByItsOldDeviceIdAndCode()
        {
            using (var phone = new TestPhone())
            {
                string codeA = JoinOn(phone, "A");
                phone.SwitchTo("B");
                Phone.SetCulture("zh-Hans-CN");
                phone.Launch();
                // A wrong code with the typed device id finds no member and leaves App.PSM null.
                // The right code loads A's member, and two Backs then return to MainPage.
                Phone.Type("TextBox_UDID", "QQ==");
                Phone.Type("TextBox_ProfitSharing", "wrongcode123");
                Phone.Tap("Button_FindMember");
                Assert.Null(App.PSM);
                Phone.Type("TextBox_ProfitSharing", codeA);
                Phone.Tap("Button_FindMember");
                Assert.True(TestWeb.PumpUntil(() => Text("TextBlock_ProfitSharingCode") == codeA));
                Assert.Equal("Qg==", App.PSM.UDID);
                Phone.Back();
                Phone.Back();
                Assert.IsType<MainPage>(Phone.Page);
            }
        }
    }
}
