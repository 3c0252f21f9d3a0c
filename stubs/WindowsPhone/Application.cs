// Stand-in of System.Windows.Application and MessageBox: the running app object, its resources, its XAML
// (LoadComponent) and root visual; a message box asks the host for its answer.
using System.Collections.Generic;
using System.Windows.Interop;
using System.Windows.Markup;

namespace System.Windows
{
    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; internal set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        private UIElement rootVisual;

        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; private set; }

        /// <summary>The objects XAML lists under ApplicationLifetimeObjects (the PhoneApplicationService).</summary>
        public List<object> ApplicationLifetimeObjects { get; private set; }

        public SilverlightHost Host { get; private set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
            ApplicationLifetimeObjects = new List<object>();
            Host = new SilverlightHost();
        }

        public UIElement RootVisual
        {
            get { return rootVisual; }
            set
            {
                rootVisual = value;
                var element = value as FrameworkElement;
                if (element != null)
                {
                    element.Arrange(new Rect(0, 0, 480, 800));
                    if (!element.IsLoaded) element.RaiseLoaded();
                }
            }
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.LoadComponent(component, resourceLocator);
        }

        /// <summary>Ends the app at once (no Closing event), as on the phone.</summary>
        public void Terminate()
        {
            PhoneHost.Phone.Terminate();
        }

        /// <summary>Host: an exception that the app's code let through.</summary>
        internal bool RaiseUnhandledException(Exception exception)
        {
            var args = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = exception };
            if (UnhandledException != null) UnhandledException(this, args);
            return args.Handled;
        }
    }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { None, OK, Cancel, Yes, No }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        /// <summary>The host shows the box; an OK/Cancel box takes the answer the user gave beforehand (OK if none).</summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            MessageBoxResult answer = MessageBoxResult.OK;
            if (button == MessageBoxButton.OKCancel && PhoneHost.Phone.Answers.Count > 0) answer = PhoneHost.Phone.Answers.Dequeue();
            PhoneHost.Phone.Report("message", (string.IsNullOrEmpty(caption) ? "" : caption + ": ") + messageBoxText +
                (button == MessageBoxButton.OKCancel ? " [OK/Cancel] -> " + answer : ""));
            return answer;
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Content Content { get; private set; }

        public SilverlightHost()
        {
            Content = new Content();
        }
    }

    /// <summary>The phone's screen: 480 x 800 at scale 100.</summary>
    public class Content
    {
        public double ActualWidth { get { return 480; } }
        public double ActualHeight { get { return 800; } }
        public int ScaleFactor { get { return 100; } }
    }
}
