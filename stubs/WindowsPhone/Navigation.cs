// Stand-in of the phone's pages and navigation (Microsoft.Phone.Controls PhoneApplicationFrame and
// PhoneApplicationPage, System.Windows.Navigation): a page is found by its XAML file name, whatever the
// URI's folder or assembly; navigating creates it, fills its query string, calls OnNavigatedFrom and
// OnNavigatedTo and raises Loaded/Unloaded; the back key goes back or closes the app.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh, Reset }

    public class NavigationEventArgs : EventArgs
    {
        public Uri Uri { get; internal set; }
        public object Content { get; internal set; }
        public NavigationMode NavigationMode { get; internal set; }
        public bool IsNavigationInitiator { get; internal set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public class NavigatingCancelEventArgs : CancelEventArgs
    {
        public Uri Uri { get; internal set; }
        public NavigationMode NavigationMode { get; internal set; }
    }

    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);

    public class NavigationFailedEventArgs : EventArgs
    {
        public Exception Exception { get; internal set; }
        public Uri Uri { get; internal set; }
        public bool Handled { get; set; }
    }

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class JournalEntry
    {
        public Uri Source { get; internal set; }
        internal Microsoft.Phone.Controls.PhoneApplicationPage Page { get; set; }
    }

    public sealed class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; internal set; }
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool CanGoBack { get { return frame.CanGoBack; } }
        public Uri CurrentSource { get { return frame.CurrentSource; } }

        public bool Navigate(Uri source) { return frame.Navigate(source); }
        public void GoBack() { frame.GoBack(); }
    }
}

namespace System.Windows.Controls
{
    public class Page : UserControl
    {
        public NavigationContext NavigationContext { get; internal set; }
        public NavigationService NavigationService { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }

        internal void RaiseNavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void RaiseNavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
        internal void RaiseNavigatingFrom(NavigatingCancelEventArgs e) { OnNavigatingFrom(e); }
    }

    public class Frame : ContentControl
    {
    }
}

namespace Microsoft.Phone.Controls
{
    public enum SupportedPageOrientation { Portrait, Landscape, PortraitOrLandscape }

    public enum PageOrientation { None, Portrait, Landscape, PortraitUp, PortraitDown, LandscapeLeft, LandscapeRight }

    public class PhoneApplicationPage : Page
    {
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public PageOrientation Orientation { get; set; }
        public IDictionary<string, object> State { get; private set; }

        public event EventHandler<CancelEventArgs> BackKeyPress;

        public PhoneApplicationPage()
        {
            // State here is a plain in-memory dictionary that can be read at any time and is lost
            // when the app closes; on the phone, touching it outside the span from OnNavigatedTo
            // to OnNavigatedFrom throws InvalidOperationException, and it is kept when the app is
            // tombstoned.
            State = new Dictionary<string, object>();
        }

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
            if (BackKeyPress != null) BackKeyPress(this, e);
        }

        internal void RaiseBackKeyPress(CancelEventArgs e)
        {
            OnBackKeyPress(e);
        }
    }

    public class PhoneApplicationFrame : Frame
    {
        private readonly List<JournalEntry> backStack = new List<JournalEntry>();
        private readonly NavigationService service;

        public event NavigatedEventHandler Navigated;
        public event NavigatingCancelEventHandler Navigating;
        public event NavigationFailedEventHandler NavigationFailed;

        public PhoneApplicationFrame()
        {
            service = new NavigationService(this);
            PhoneHost.Phone.Frame = this;
        }

        public Uri CurrentSource { get; private set; }
        public Uri Source { get { return CurrentSource; } }
        public bool CanGoBack { get { return backStack.Count > 0; } }

        /// <summary>Navigation happens on the UI thread after the caller returns, as on the phone.</summary>
        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => NavigateNow(source, NavigationMode.New));
            return true;
        }

        public void GoBack()
        {
            if (backStack.Count == 0) throw new InvalidOperationException("No entry in the back stack.");
            Dispatcher.BeginInvoke(() => NavigateNow(null, NavigationMode.Back));
        }

        internal void NavigateNow(Uri source, NavigationMode mode)
        {
            var oldPage = Content as PhoneApplicationPage;
            PhoneApplicationPage newPage;
            if (mode == NavigationMode.Back)
            {
                JournalEntry entry = backStack[backStack.Count - 1];
                source = entry.Source;
                newPage = entry.Page;
            }
            else
            {
                newPage = null;
            }

            var navigating = new NavigatingCancelEventArgs { Uri = source, NavigationMode = mode };
            if (oldPage != null) oldPage.RaiseNavigatingFrom(navigating);
            if (Navigating != null) Navigating(this, navigating);
            if (navigating.Cancel) return;

            if (newPage == null)
            {
                try
                {
                    newPage = CreatePage(source);
                }
                catch (Exception e)
                {
                    var failed = new NavigationFailedEventArgs { Exception = e, Uri = source };
                    if (NavigationFailed != null) NavigationFailed(this, failed);
                    if (!failed.Handled) throw;
                    return;
                }
            }
            if (mode == NavigationMode.Back) backStack.RemoveAt(backStack.Count - 1);
            else if (oldPage != null) backStack.Add(new JournalEntry { Source = CurrentSource, Page = oldPage });

            var args = new NavigationEventArgs { Uri = source, Content = newPage, NavigationMode = mode, IsNavigationInitiator = true };
            if (oldPage != null) oldPage.RaiseNavigatedFrom(args);
            CurrentSource = source;
            PhoneHost.Phone.Report("navigate", source.OriginalString + (mode == NavigationMode.Back ? " (back)" : ""));
            if (Navigated != null) Navigated(this, args);
            newPage.RaiseNavigatedTo(args);
            Content = newPage;
            // Every page is laid out at a fixed 480 by 800, whatever its SupportedOrientations or
            // Orientation say, and Orientation only holds what was last set; the phone sizes the
            // page to the frame and turns it to landscape when the device is rotated and the page
            // allows it.
            newPage.Arrange(new Rect(0, 0, 480, 800));
        }

        private PhoneApplicationPage CreatePage(Uri source)
        {
            var xaml = XamlLoader.FindXaml(source, Application.Current == null ? null : Application.Current.GetType().Assembly);
            Type type = xaml == null ? null : XamlLoader.ClassOf(xaml);
            if (type == null) throw new InvalidOperationException("No page for " + source);
            var page = (PhoneApplicationPage)Activator.CreateInstance(type);
            string query = source.OriginalString.Contains('?') ? source.OriginalString.Substring(source.OriginalString.IndexOf('?') + 1) : "";
            var values = new Dictionary<string, string>();
            foreach (string pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                values[key] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            page.NavigationContext = new NavigationContext { QueryString = values };
            page.NavigationService = service;
            return page;
        }

        /// <summary>Host: the hardware back key. Unless the page cancels it, go back, or close the app.</summary>
        internal void BackKey()
        {
            var page = Content as PhoneApplicationPage;
            var args = new CancelEventArgs();
            if (page != null) page.RaiseBackKeyPress(args);
            if (args.Cancel) return;
            if (CanGoBack) NavigateNow(null, NavigationMode.Back);
            else PhoneHost.Phone.Close();
        }
    }
}
