// Stand-in of Microsoft.Phone.Controls.WebBrowser (used by the SOMA and Torranor ad code): it keeps the
// address or the page it was given and fetches nothing; a page's inline scripts and its body's onload run
// in Jint, with navigator.userAgent and window.external.notify (raising ScriptNotify); InvokeScript calls
// the page's functions. Navigated and LoadCompleted follow on the UI thread. Nothing is drawn.
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Navigation;
using Jint;
using Jint.Runtime;

namespace System.Windows.Navigation
{
    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);
}

namespace Microsoft.Phone.Controls
{
    public class NotifyEventArgs : EventArgs
    {
        public string Value { get; internal set; }
    }

    public class NavigatingEventArgs : System.ComponentModel.CancelEventArgs
    {
        public Uri Uri { get; internal set; }
    }

    public class WebBrowser : Control
    {
        private Engine engine = new Engine();

        public bool IsScriptEnabled { get; set; }
        public string Base { get; set; }
        public Uri Source { get; private set; }

        /// <summary>The page given by NavigateToString.</summary>
        internal string Html { get; private set; }

        /// <summary>What the browser shows, for the host: its address, or its page without scripts.</summary>
        internal string Page
        {
            get { return Source != null ? Source.OriginalString : Html == null ? null : Regex.Replace(Html, "<script.*?</script>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase); }
        }

        public event EventHandler<NavigatingEventArgs> Navigating;
        public event EventHandler<NavigationEventArgs> Navigated;
        public event LoadCompletedEventHandler LoadCompleted;
        public event EventHandler<NotifyEventArgs> ScriptNotify;

        public void Navigate(Uri uri)
        {
            Source = uri;
            Html = null;
            Dispatcher.BeginInvoke(() => Complete(uri));
        }

        public void NavigateToString(string html)
        {
            Source = null;
            Html = html;
            Dispatcher.BeginInvoke(() =>
            {
                engine = new Engine();
                engine.SetValue("notify", new Action<object>(value => { if (ScriptNotify != null) ScriptNotify(this, new NotifyEventArgs { Value = Convert.ToString(value) }); }));
                engine.Execute("var window = this; window.external = { notify: notify }; var navigator = { userAgent: 'Mozilla/5.0 (compatible; MSIE 10.0; Windows Phone 8.0; Trident/6.0; IEMobile/10.0; ARM; Touch; " +
                    Info.DeviceStatus.DeviceManufacturer + "; " + Info.DeviceStatus.DeviceName + ")' };");
                if (IsScriptEnabled)
                {
                    foreach (Match script in Regex.Matches(html, "<script[^>]*>(.*?)</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
                        Run(script.Groups[1].Value);
                    Match onload = Regex.Match(html, "<body[^>]*\\sonload=\"([^\"]*)\"", RegexOptions.IgnoreCase);
                    if (onload.Success) Run(WebUtility.HtmlDecode(onload.Groups[1].Value));
                }
                Complete(null);
            });
        }

        /// <summary>A tap on the page follows its first link: Navigating, then, unless cancelled, the link opens here.</summary>
        internal override void OnTapped()
        {
            Match link = Regex.Match(Html ?? "", "<a\\s[^>]*href=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            if (!link.Success) return;
            var args = new NavigatingEventArgs { Uri = new Uri(WebUtility.HtmlDecode(link.Groups[1].Value), UriKind.RelativeOrAbsolute) };
            if (Navigating != null) Navigating(this, args);
            if (!args.Cancel) Navigate(args.Uri);
        }

        /// <summary>As in a browser, a failing script stops itself only.</summary>
        private void Run(string script)
        {
            try
            {
                engine.Execute(script);
            }
            catch (JavaScriptException)
            {
            }
        }

        public object InvokeScript(string scriptName, params string[] args)
        {
            return engine.Invoke(scriptName, args).ToObject();
        }

        private void Complete(Uri uri)
        {
            var args = new NavigationEventArgs { Uri = uri };
            if (Navigated != null) Navigated(this, args);
            if (LoadCompleted != null) LoadCompleted(this, args);
        }
    }
}
