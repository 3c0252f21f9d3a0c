// Stand-in of the phone's launchers (Microsoft.Phone.Tasks, Windows.System.Launcher): showing a task
// opens another part of the phone (browser, store, settings, mail, dialer); the host reports it.
using System;
using System.Threading.Tasks;

namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType { Applications, Music }

    public enum ConnectionSettingsType { WiFi, Bluetooth, Cellular, AirplaneMode }

    public sealed class WebBrowserTask
    {
        public Uri Uri { get; set; }
        public string URL { get; set; }

        public void Show()
        {
            PhoneHost.Phone.Report("task", "browser opens " + (Uri != null ? Uri.ToString() : URL));
        }
    }

    public sealed class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }
        public MarketplaceContentType ContentType { get; set; }

        public void Show()
        {
            PhoneHost.Phone.Report("task", "store opens the app " + ContentIdentifier);
        }
    }

    public sealed class MarketplaceReviewTask
    {
        public void Show()
        {
            PhoneHost.Phone.Report("task", "store opens the review of this app");
        }
    }

    public sealed class MarketplaceSearchTask
    {
        public string SearchTerms { get; set; }
        public MarketplaceContentType ContentType { get; set; }

        public void Show()
        {
            PhoneHost.Phone.Report("task", "store searches for " + SearchTerms);
        }
    }

    public sealed class EmailComposeTask
    {
        public string To { get; set; }
        public string Cc { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        public void Show()
        {
            PhoneHost.Phone.Report("task", "mail to " + To + ": " + Subject + " | " + Body);
        }
    }

    public sealed class PhoneCallTask
    {
        public string PhoneNumber { get; set; }
        public string DisplayName { get; set; }

        public void Show()
        {
            PhoneHost.Phone.Report("task", "call " + PhoneNumber);
        }
    }

    public sealed class ConnectionSettingsTask
    {
        public ConnectionSettingsType ConnectionSettingsType { get; set; }

        public void Show()
        {
            PhoneHost.Phone.Report("task", "settings open: " + ConnectionSettingsType);
        }
    }
}

namespace Windows.System
{
    public static class Launcher
    {
        public static Task<bool> LaunchUriAsync(Uri uri)
        {
            PhoneHost.Phone.Report("task", "launch " + uri);
            // Always answers true in this stub, and only reports the URI; the phone's Launcher
            // opens the app that handles the URI and gives false when the launch fails.
            return Task.FromResult(true);
        }
    }
}
