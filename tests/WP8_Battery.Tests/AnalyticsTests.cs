/*
 * Checks that a closed usage session, kept as a file under Telemetry in isolated storage, is
 * posted on the next start and deleted once sent, but stays stored when the server cannot be
 * reached. StoredSessions counts those files. Each test drives one TestPhone through launches,
 * restarts and tile openings.
 */
using System;
using System.IO.IsolatedStorage;
using System.Text;
using PhoneHost;
using Xunit;

namespace WP8_Battery.Tests
{
    public class AnalyticsTests
    {
        private static int StoredSessions()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                return store.GetFileNames("Telemetry/*").Length;
        }

        [Fact]
        public void TheNextStartReportsTheClosedSessionAndDeletesItOn200ButKeepsItWithoutInternet()
        {
            using (var phone = new TestPhone())
            {
                phone.Launch("/Tips-Recharge.xaml");
                Assert.True(TestWeb.PumpUntil(() => phone.Web.Server.Posts.Count == 1));
                phone.Restart("/Tips-Recharge.xaml");
                // The restart must send the closed session as the second post, and that post goes
                // to the analytics address with the en_US culture in its UTF-8 body.
                Assert.True(TestWeb.PumpUntil(() => phone.Web.Server.Posts.Count == 2 && StoredSessions() == 0));
                Assert.Equal("http://test.analytics.example:8080/aar.do", phone.Web.Server.Posts[1].Address.ToString());
                Assert.Contains("en_US", Encoding.UTF8.GetString(phone.Web.Server.Posts[1].Body));

                // Disposing the server stands for a phone without internet. After this restart and
                // a five-second wait, the closed session must still be on disk.
                phone.Web.Server.Dispose();
                phone.Restart("/Tips-Recharge.xaml");
                Phone.Wait(TimeSpan.FromSeconds(5));
                Assert.Equal(1, StoredSessions());
            }
        }

        [Fact]
        public void AnActivationWithinTheContinueWindowKeepsTheSession()
        {
            using (var phone = new TestPhone())
            {
                // With the server gone nothing is posted, so the stored count after Close shows
                // how many sessions were recorded. The test expects one, even though a tile was
                // opened in between.
                phone.Web.Server.Dispose();
                phone.Launch("/Tips-Recharge.xaml");
                Phone.OpenTile("/Tips-PowerSaving.xaml");
                Phone.Close();
                Assert.Equal(1, StoredSessions());
            }
        }
    }
}
