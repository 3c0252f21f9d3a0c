/*
 * Tests the four readers that fetch XML settings from fixed addresses. Each raises ReadCompleted
 * with the parsed result as sender, or ReadFailed when nothing is served. The file also tests the
 * static version check UpdateConfirm. Each reader test serves one document on a TestWeb, calls
 * Read and pumps until the handler has stored the result, which arrives asynchronously.
 */
using System;
using System.Linq;
using System.Threading;
using BatteryUtility;
using Custom.AD;
using Custom.FreeApps;
using Custom.RateDescription;
using Xunit;

namespace WP8_Battery.Tests
{
    public class SettingReaderTests
    {
        [Fact]
        public void UpdateSettingReaderHandsOnTheServedVersion()
        {
            using (var web = new TestWeb())
            {
                web.Serve("http://updates.example/MoblieServices/MobileUpdateSetting/BatteryPlus/WPUpdateSettings.xml",
                    "<UpdateSettings><UpdateSetting Version=\"01.17.02.00\" /></UpdateSettings>");
                object version = null;
                var reader = new UpdateSettingReader();
                // The update reader hands on the version string itself as the sender, not a model.
                reader.ReadCompleted += (s, e) => version = s;
                reader.Read();
                Assert.True(TestWeb.PumpUntil(() => version != null));
                Assert.Equal("01.17.02.00", version);
            }
        }

        [Fact]
        public void AdSettingReaderKeepsTheActiveNetworksItKnows()
        {
            using (var web = new TestWeb())
            {
                // Of these four entries, TelvoVan is dropped for Status 0, and Nobody is dropped
                // even though its Status is 1. The result is Smaato from lower-case "smaato", then
                // HouseAD, in served order with their IDs kept.
                web.Serve("http://ads.example/MoblieServices/MobileADSetting/BatteryPlus/WPAdSettings.xml",
                    "<AdSettings>" +
                    "<AdSetting AdType=\"smaato\" AppID=\"pub\" SecondaryID=\"space\" Status=\"1\" />" +
                    "<AdSetting AdType=\"TelvoVan\" AppID=\"off\" SecondaryID=\"\" Status=\"0\" />" +
                    "<AdSetting AdType=\"Nobody\" AppID=\"x\" SecondaryID=\"\" Status=\"1\" />" +
                    "<AdSetting AdType=\"HouseAD\" AppID=\"http://ads.example/go\" SecondaryID=\"http://ads.example/ad.png\" Status=\"1\" />" +
                    "</AdSettings>");
                ADViewModel list = null;
                var reader = new ADSettingReader();
                reader.ReadCompleted += (s, e) => list = (ADViewModel)s;
                reader.Read();
                Assert.True(TestWeb.PumpUntil(() => list != null));
                Assert.Equal(new[] { ADType.Smaato, ADType.HouseAD }, list.AD.Select(a => a.AdType));
                Assert.Equal("pub", list.AD[0].AppID);
                Assert.Equal("space", list.AD[0].SecondaryID);
            }
        }

        [Fact]
        public void FreeAppSettingReaderReplacesTheBuiltInList()
        {
            using (var web = new TestWeb())
            {
                // The served entries replace the built-in list entirely, so only One and Two
                // remain. IsHot values 1 and 0 become true and false, and a web AppID is kept as
                // given.
                web.Serve("http://freeapps.example/MoblieServices/MobileFreeAppSetting/BatteryPlus/WPFreeAppSettings.xml",
                    "<FreeAppsSettings>" +
                    "<FreeAppSetting AppName=\"One\" AppImageUri=\"http://img.example/1.png\" AppID=\"id-1\" AppDescription=\"first\" IsHot=\"1\" />" +
                    "<FreeAppSetting AppName=\"Two\" AppImageUri=\"http://img.example/2.png\" AppID=\"http://apps.example/two\" AppDescription=\"second\" IsHot=\"0\" />" +
                    "</FreeAppsSettings>");
                FreeAppViewModel list = null;
                var reader = new FreeAppSettingReader();
                reader.ReadCompleted += (s, e) => list = (FreeAppViewModel)s;
                reader.Read();
                Assert.True(TestWeb.PumpUntil(() => list != null));
                Assert.Equal(new[] { "One", "Two" }, list.FreeApp.Select(a => a.AppName));
                Assert.Equal(new[] { true, false }, list.FreeApp.Select(a => a.IsHot));
                Assert.Equal("http://apps.example/two", list.FreeApp[1].AppID);
            }
        }

        [Fact]
        public void RateDescriptionReaderHandsOnTheServedTexts()
        {
            using (var web = new TestWeb())
            {
                web.Serve("http://ratedata.example/MoblieServices/MobileRateDescriptionData/BatteryPlusNext/RateDescriptionData.xml",
                    "<Descriptions><Description Title=\"Rate us\" Content=\"Five stars\" UICultureType=\"enus\" /></Descriptions>");
                RateDescriptionViewModel list = null;
                var reader = new RateDescriptionSettingReader();
                reader.ReadCompleted += (s, e) => list = (RateDescriptionViewModel)s;
                reader.Read();
                Assert.True(TestWeb.PumpUntil(() => list != null));
                // Assert.Single also checks that exactly one description was read.
                var only = Assert.Single(list.RateDescription);
                Assert.Equal("Rate us", only.Title);
                Assert.Equal("Five stars", only.Content);
                Assert.Equal("enus", only.UICultureType);
            }
        }

        [Fact]
        public void EveryReaderReportsAnUnservedFileAsFailedOnTheUIThread()
        {
            using (var web = new TestWeb())
            {
                // A failure counts only when raised on the test's own thread. Reaching 4 therefore
                // means every reader failed and raised ReadFailed on that thread.
                int failed = 0;
                Thread ui = Thread.CurrentThread;
                EventHandler onUI = (s, e) => { if (Thread.CurrentThread == ui) failed++; };
                var update = new UpdateSettingReader();
                update.ReadFailed += onUI;
                var ads = new ADSettingReader();
                ads.ReadFailed += onUI;
                var apps = new FreeAppSettingReader();
                apps.ReadFailed += onUI;
                var rate = new RateDescriptionSettingReader();
                rate.ReadFailed += onUI;
                // All four reads run at the same time against a server that serves none of their
                // files.
                update.Read();
                ads.Read();
                apps.Read();
                rate.Read();
                Assert.True(TestWeb.PumpUntil(() => failed == 4));
            }
        }

        [Fact]
        public void UpdateConfirmSignalsOnlyANewerVersion()
        {
            int signals = 0;
            EventHandler count = (s, e) => signals++;
            // HasNewUpdate is static, so the handler is removed in finally. Otherwise it would
            // keep counting in other tests.
            UpdateConfirm.HasNewUpdate += count;
            try
            {
                UpdateConfirm.CheckUpdateFormServer("01.16.01.00");
                UpdateConfirm.CheckUpdateFormServer("01.15.09.00");
                Assert.Equal(0, signals);
                UpdateConfirm.CheckUpdateFormServer("01.16.02.00");
                Assert.Equal(1, signals);
            }
            finally
            {
                UpdateConfirm.HasNewUpdate -= count;
            }
        }
    }
}
