/*
 * Tests that drive the app's ad banner on a TestPhone. Each test serves an AdSettings list of
 * networks plus the answers those networks fetch, launches the app, and waits until App.ADList
 * holds every served entry. It then adds an ADController to MainPage's LayoutRoot and pumps the
 * phone until the banner has walked the list to an ad it can show. Checks read the banner's parts
 * by name, the served requests and posts, Phone.Log and Phone.Show().
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using PhoneHost;
using Xunit;
using Xunit.Abstractions;

namespace WP8_Battery.Tests
{
    /// <summary>The ad banner as the pages hold it, walking the served list of networks; the ads are files the test serves.</summary>
    public class AdBannerTests
    {
        /// <summary>
        /// Base64 picture bytes that stand for every image and house ad picture served here; each
        /// test turns them back into bytes with Convert.FromBase64String before serving.
        /// </summary>
        private const string Png = "iVBORw0KGgoAAAANSUhEUgAAAeAAAABQCAIAAABOCzEDAAAA9UlEQVR42u3UMQ0AAAgEsfeBeqyhBBEsDE2q4IZL9QDwUCQAMGgADBrAoAEwaACDBsCgATBoAIMGwKABDBoAgwbAoAEMGgCDBjBoAAwawKABMGgADBrAoAEwaACDBsCgATBoAIMGwKABDBoAgwYwaAAMGgCDBjBoAAwawKABMGgADBrAoAEwaACDBsCgAQxaBQCDBsCgAQwaAIMGMGgADBoAgwYwaAAMGsCgATBoAAwawKABMGgAgwbAoAEMGgCDBsCgAQwaAIMGMGgADBoAgwYwaAAMGsCgATBoAIMGwKABMGgAgwbAoAEMGgCDBsCgAQwagIsFQteiL4gqO00AAAAASUVORK5CYII=";

        /// <summary>
        /// Receives the lines that Print writes, so a test's output shows what the phone displayed.
        /// </summary>
        private readonly ITestOutputHelper output;

        public AdBannerTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        /// <summary>Starts the app with the served ad list read, and puts a banner on MainPage as its XAML does.</summary>
        private static ADController ShowBanner(TestPhone phone, params string[] adSettings)
        {
            // The list must be served before Launch, since the app reads it at start; the
            // AdSetting elements built by Ad are wrapped in one AdSettings root.
            phone.Web.Serve("http://ads.example/MoblieServices/MobileADSetting/BatteryPlus/WPAdSettings.xml", "<AdSettings>" + string.Concat(adSettings) + "</AdSettings>");
            phone.Launch();
            // Waits until the app has parsed one entry per AdSetting, so two Ad(...) arguments
            // need Count 2; asserting the result fails the test if the count is never reached.
            Assert.True(TestWeb.PumpUntil(() => ((App)App.Current).ADList.AD.Count == adSettings.Length));
            Phone.Wait(TimeSpan.FromSeconds(1)); // at the first start MainPage's own banner is gone once the page has faded in
            // The test's own banner; its parts are looked up either through banner.FindName or
            // through Phone.Find.
            var banner = new ADController();
            ((Grid)Phone.Find("LayoutRoot")).Children.Add(banner);
            return banner;
        }

        /// <summary>
        /// For example, Ad("Smaato", "111", "222") gives AdType="Smaato" AppID="111"
        /// SecondaryID="222", and SecondaryID is empty when omitted. For HouseAD the tests pass the
        /// click target as AppID and the picture address as SecondaryID.
        /// </summary>
        private static string Ad(string type, string appId, string secondaryId = "")
        {
            return "<AdSetting AdType=\"" + type + "\" AppID=\"" + appId + "\" SecondaryID=\"" + secondaryId + "\" Status=\"1\" />";
        }

        /// <summary>
        /// Output only; it asserts nothing.
        /// </summary>
        private void Print()
        {
            foreach (string line in Phone.Show()) output.WriteLine(line);
        }

        [Fact]
        public void TelvoVanShowsTheServedTextAdAndTheCloseMarkHidesTheBanner()
        {
            using (var phone = new TestPhone())
            {
                // The text ad JSON is served before the banner exists, so TelvoVan's first request
                // already gets it.
                phone.Web.Serve("http://s.adexchange.example/Serve2/GetAd", Encoding.UTF8.GetBytes(
                    "{\"TextAdId\":7,\"Line1\":\"Battery Saver Pro\",\"Line2\":\"apps.example\",\"Line3\":\"Longer days\",\"Line4\":\"FREE\",\"Url\":\"http://apps.example/saver\",\"AdType\":\"Text\",\"ShowLogo\":true}"));
                ADController banner = ShowBanner(phone, Ad("TelvoVan", "tv-1"));
                // The ad counts as shown once Line1 has the served text and the Grid_DefaultAd
                // placeholder is collapsed.
                Assert.True(TestWeb.PumpUntil(() => ((TextBlock)Phone.Find("Line1")).Text == "Battery Saver Pro"
                    && ((FrameworkElement)banner.FindName("Grid_DefaultAd")).Visibility == Visibility.Collapsed));
                Print();
                Assert.Equal("Longer days", ((TextBlock)Phone.Find("Line3")).Text);
                Phone.Tap("ContentPanel");
                // The click goes through the ad exchange's click log, with hostAppId carrying the
                // AppID "tv-1".
                Assert.Contains(Phone.Log, line => line.StartsWith("[task] browser opens http://s.adexchange.example/Serve2/LogAdClick?hostAppId=tv-1&"));

                bool closed = false;
                // Subscribed before the tap, because the close mark raises the static event during
                // Phone.Tap.
                Events.ADsCloseed += (s, e) => closed = true;
                Phone.Tap("Path_Close");
                Assert.True(closed);
                Assert.Equal(Visibility.Collapsed, banner.Visibility);
                // Besides hiding, closing leaves Grid_TapArea_Patron moved down by 800 on
                // TranslateY.
                Assert.Equal(800, ((System.Windows.Media.CompositeTransform)Phone.Find("Grid_TapArea_Patron").RenderTransform).TranslateY);
            }
        }

        [Fact]
        public void SomaShowsTheServedImageAdForItsPublisherAndAdspace()
        {
            using (var phone = new TestPhone())
            {
                // AdType "Smaato" is answered by reqAd.jsp; the IMG ad's link points to the
                // picture served next.
                phone.Web.Serve("http://adserver.example/oapi/reqAd.jsp",
                    "<response><status>success</status><ads><ad id=\"5\" type=\"IMG\"><link>http://adserver.example/ads/banner.png</link><action target=\"http://apps.example/soma\" /></ad></ads></response>");
                phone.Web.Serve("http://adserver.example/ads/banner.png", Convert.FromBase64String(Png));
                ShowBanner(phone, Ad("Smaato", "111", "222"));
                Assert.True(TestWeb.PumpUntil(() => Phone.Find("imageAdImage").Visibility == Visibility.Visible));
                Print();
                Assert.Equal(480, ((BitmapSource)((Image)Phone.Find("imageAdImage")).Source).PixelWidth);
                // The query carries the SecondaryID as adspace (222) and the AppID as pub (111).
                Assert.Contains(phone.Web.Server.Requests, r => r.Address.Query.Contains("?adspace=222&pub=111&"));
            }
        }

        /// <summary>
        /// Two cases of an IMG ad without a usable picture: no link element at all, or a link to
        /// gone.png, which is never served. Either way the banner must move on to the HouseAD, an
        /// Image in ContentPanel.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("<link>http://adserver.example/ads/gone.png</link>")]
        public void SomaWithoutAPictureForItsImageAdPassesTheWalkOn(string link)
        {
            using (var phone = new TestPhone())
            {
                phone.Web.Serve("http://adserver.example/oapi/reqAd.jsp",
                    "<response><status>success</status><ads><ad id=\"5\" type=\"IMG\">" + link + "<action target=\"http://apps.example/soma\" /></ad></ads></response>");
                phone.Web.Serve("http://ads.example/house.png", Convert.FromBase64String(Png));
                ADController banner = ShowBanner(phone, Ad("Smaato", "111", "222"), Ad("HouseAD", "http://apps.example/house", "http://ads.example/house.png"));
                var content = (Panel)banner.FindName("ContentPanel");
                Assert.True(TestWeb.PumpUntil(() => content.Children.Count == 1 && content.Children[0] is Image
                    && ((FrameworkElement)banner.FindName("Grid_DefaultAd")).Visibility == Visibility.Collapsed));
            }
        }

        [Fact]
        public void TorranorRegistersTheClientAndShowsTheServedBanner()
        {
            using (var phone = new TestPhone())
            {
                // Registration answer whose cid and cuid the Torranor code keeps.
                phone.Web.Serve("http://register.adserver.example/simpleM2M/actions/createClient",
                    "<handShake status=\"OK\">\n<cid>cid-1</cid>\n<cuid>cuid-1</cuid>\n</handShake>");
                // The banner page's script defines the GetIa... functions that the ad code can
                // call through the WebBrowser's InvokeScript.
                phone.Web.Serve("http://wv.adserver.example/simpleM2M/clientRequestWVBannerOnly",
                    "<a href=\"http://apps.example/torranor\"><img id=\"iaAd\" src=\"http://apps.example/t.png\" width=\"480\" height=\"80\"/></a>" +
                    "<script>function GetIaSession() { return 's-1'; } function GetIaAdWidth() { return '480'; } function GetIaAdHeight() { return '80'; }" +
                    " function GetIaCid() { return 'cid-1'; } function GetIaError() { return 'OK'; }</script>");
                ADController banner = ShowBanner(phone, Ad("TorraNor", "tor-1"));
                Assert.True(TestWeb.PumpUntil(() => ((FrameworkElement)banner.FindName("Grid_DefaultAd")).Visibility == Visibility.Collapsed));
                Print();
                // The registration is a POST whose body begins with cn= and the AppID.
                Assert.Contains(phone.Web.Server.Posts, r => r.Address.AbsolutePath.EndsWith("/createClient") && Encoding.UTF8.GetString(r.Body).StartsWith("cn=tor-1&"));
                // Phone.Show() includes the WebBrowser's page with its scripts removed, so the
                // banner's link address appears there.
                Assert.Contains(Phone.Show(), line => line.Contains("apps.example/torranor"));
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                    Assert.True(TestWeb.PumpUntil(() => store.FileExists("cid.txt") && store.FileExists("cuid.txt")));
            }
        }

        [Fact]
        public void TheWalkPassesUnservedNetworksAndThoseWithoutAnAdAndEndsOnTheHouseAd()
        {
            using (var phone = new TestPhone())
            {
                phone.Web.Serve("http://ads.example/house.png", Convert.FromBase64String(Png));
                // None of the first six networks has its address served, so each one fails and
                // passes the walk on, which ends on the HouseAD.
                ADController banner = ShowBanner(phone, Ad("TorraNor", "tor-1"), Ad("TelvoVan", "tv-1"), Ad("PubCenter", "pc-1", "unit-1"), Ad("InMobi", "im-1"),
                    Ad("MobFox", "mf-1"), Ad("AdMob", "am-1"), Ad("HouseAD", "http://apps.example/house", "http://ads.example/house.png"));
                var content = (Panel)banner.FindName("ContentPanel");
                var defaultAd = (FrameworkElement)banner.FindName("Grid_DefaultAd");
                Assert.True(TestWeb.PumpUntil(() => content.Children.Count == 1 && content.Children[0] is Image && defaultAd.Visibility == Visibility.Collapsed));
                var house = (BitmapSource)((Image)content.Children[0]).Source;
                // The picture loads after the Image is placed, so its width is awaited separately.
                Assert.True(TestWeb.PumpUntil(() => house.PixelWidth == 480));
                Print();
                // TelvoVan's GetAd was asked for and answered 404, because it was not served.
                Assert.Contains(phone.Web.Server.Requests, r => r.Address.AbsolutePath == "/Serve2/GetAd" && r.Status == 404);
                Phone.Tap("ContentPanel");
                Assert.Contains("[task] browser opens http://apps.example/house", Phone.Log);
            }
        }

        [Fact]
        public void AHouseAdWhosePictureAddressIsNotAbsoluteIsPassed()
        {
            using (var phone = new TestPhone())
            {
                phone.Web.Serve("http://ads.example/house.png", Convert.FromBase64String(Png));
                // The first HouseAD gives the relative address "house/old.png", so the banner must
                // pass it and show the second one's absolute picture.
                ADController banner = ShowBanner(phone, Ad("HouseAD", "http://apps.example/old", "house/old.png"), Ad("HouseAD", "http://apps.example/house", "http://ads.example/house.png"));
                var content = (Panel)banner.FindName("ContentPanel");
                Assert.True(TestWeb.PumpUntil(() => content.Children.Count == 1 && ((BitmapImage)((Image)content.Children[0]).Source).UriSource.AbsolutePath == "/house.png"));
                // Shows that the relative address did not stop the app.
                Assert.True(Phone.IsRunning);
            }
        }
    }
}
