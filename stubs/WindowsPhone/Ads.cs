// Stand-in of the outside ad networks that Battery+ shows (Microsoft.Advertising pubCenter, InMobi, MobFox,
// GoogleAds AdMob): plain controls that ask no server; when asked for an ad they report, on the UI thread,
// that there is none, through their error event.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Advertising
{
    public class AdErrorEventArgs : EventArgs
    {
    }
}

namespace Microsoft.Advertising.Mobile.UI
{
    /// <summary>pubCenter's banner: it asks for an ad once it is in a page.</summary>
    public class AdControl : Control
    {
        public event EventHandler AdRefreshed;
        public event EventHandler<Microsoft.Advertising.AdErrorEventArgs> ErrorOccurred;

        public AdControl(string applicationId, string adUnitId, bool isAutoRefreshEnabled)
        {
            Loaded += (s, e) => Dispatcher.BeginInvoke(() => { if (ErrorOccurred != null) ErrorOccurred(this, new Microsoft.Advertising.AdErrorEventArgs()); });
        }
    }
}

namespace InMobi.WP.AdSDK
{
    public enum LogLevels { Off, Debug, Verbose }

    public enum IMAdAnimationType { NONE, ROLL_HORIZONTAL }

    public static class SDKUtility
    {
        public static LogLevels LogLevel { get; set; }
    }

    public class IMAdRequest
    {
    }

    public class IMAdViewErrorEventArgs : EventArgs
    {
    }

    public delegate void AdRequestErrorHandler(object sender, IMAdViewErrorEventArgs e);

    /// <summary>InMobi's banner: it asks for an ad when LoadNewAd is called.</summary>
    public class IMAdView : Control
    {
        public int AdSize { get; set; }
        public string AppId { get; set; }
        public int RefreshInterval { get; set; }
        public IMAdAnimationType AnimationType { get; set; }

        public event AdRequestErrorHandler OnAdRequestFailed;
        public event EventHandler OnAdRequestLoaded;

        public void LoadNewAd(IMAdRequest request)
        {
            Dispatcher.BeginInvoke(() => { if (OnAdRequestFailed != null) OnAdRequestFailed(this, new IMAdViewErrorEventArgs()); });
        }
    }
}

namespace MobFox.Ads
{
    public class NewAdEventArgs : EventArgs
    {
    }

    public class NoAdEventArgs : EventArgs
    {
    }

    public delegate void NewAdEventHandler(object sender, NewAdEventArgs args);

    public delegate void NoAdEventHandler(object sender, NoAdEventArgs args);

    /// <summary>MobFox's banner: it asks for an ad once it is in a page.</summary>
    public class AdControl : Control
    {
        public bool TestMode { get; set; }
        public string PublisherID { get; set; }

        public event NewAdEventHandler NewAd;
        public event NoAdEventHandler NoAd;

        public AdControl()
        {
            Loaded += (s, e) => Dispatcher.BeginInvoke(() => { if (NoAd != null) NoAd(this, new NoAdEventArgs()); });
        }
    }
}

namespace GoogleAds
{
    public enum AdFormats { Banner, SmartBanner }

    public class AdEventArgs : EventArgs
    {
    }

    public class AdErrorEventArgs : EventArgs
    {
    }

    /// <summary>AdMob's banner: it asks for an ad once it is in a page.</summary>
    public class AdView : Control
    {
        public AdFormats Format { get; set; }
        public string AdUnitID { get; set; }

        public event EventHandler<AdEventArgs> ReceivedAd;
        public event EventHandler<AdErrorEventArgs> FailedToReceiveAd;

        public AdView()
        {
            Loaded += (s, e) => Dispatcher.BeginInvoke(() => { if (FailedToReceiveAd != null) FailedToReceiveAd(this, new AdErrorEventArgs()); });
        }
    }
}
