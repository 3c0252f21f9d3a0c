// The host's side of the phone stand-in: what the Emulator and the tests use to start the app, touch it,
// set the device's values and hear what the app makes the phone do (message boxes, toasts, tasks, tiles,
// navigation), all on the one UI thread that they pump.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    public static class Phone
    {
        private static readonly List<string> log = new List<string>();

        /// <summary>Answers for the next OK/Cancel message boxes, in order, those of the next start included (none: OK).</summary>
        public static readonly Queue<MessageBoxResult> Answers = new Queue<MessageBoxResult>();

        /// <summary>Each thing the app makes the phone do, as "[kind] text".</summary>
        public static event Action<string> Reported;

        public static PhoneApplicationFrame Frame { get; internal set; }

        public static bool IsRunning { get; private set; }

        public static Dispatcher Dispatcher
        {
            get { return Deployment.Current.Dispatcher; }
        }

        public static List<string> Log
        {
            get { lock (log) return new List<string>(log); }
        }

        public static PhoneApplicationPage Page
        {
            get { return Frame == null ? null : Frame.Content as PhoneApplicationPage; }
        }

        internal static void Report(string kind, string text)
        {
            string line = "[" + kind + "] " + text;
            lock (log) log.Add(line);
            Action<string> handler = Reported;
            if (handler != null) handler(line);
        }

        /// <summary>The phone's language, for the UI thread and every thread started after.</summary>
        public static void SetCulture(string name)
        {
            var culture = new PhoneCulture(name);
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        /// <summary>A culture as the phone names it: a Chinese one says its script in English, "Chinese (Simplified, China)".</summary>
        private sealed class PhoneCulture : CultureInfo
        {
            public PhoneCulture(string name) : base(name) { }

            public override string EnglishName
            {
                get
                {
                    string script = Parent.Name == "zh-Hans" ? "Simplified" : Parent.Name == "zh-Hant" ? "Traditional" : null;
                    return script == null || base.EnglishName.Contains(script) ? base.EnglishName : base.EnglishName.Replace("(", "(" + script + ", ");
                }
            }
        }

        /// <summary>The battery's charge; charging (power source External), else the time the charge lasts.</summary>
        public static void SetBattery(int percent, bool charging, TimeSpan left)
        {
            var battery = Windows.Phone.Devices.Power.Battery.GetDefault();
            var source = charging ? Microsoft.Phone.Info.PowerSource.External : Microsoft.Phone.Info.PowerSource.Battery;
            bool sourceChanged = source != Microsoft.Phone.Info.DeviceStatus.powerSource;
            battery.percent = percent;
            battery.dischargeTime = left;
            Microsoft.Phone.Info.DeviceStatus.powerSource = source;
            if (sourceChanged) Microsoft.Phone.Info.DeviceStatus.RaisePowerSourceChanged();
            battery.RaiseChanged();
            Pump();
        }

        /// <summary>The network the phone is on: "wifi", "cellular" or "none".</summary>
        public static void SetNetwork(string network)
        {
            Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.network = network;
            Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.RaiseChanged();
            Pump();
        }

        /// <summary>The user switches Bluetooth on or off in the phone's settings and comes back to the app.</summary>
        public static void SetBluetooth(bool on)
        {
            Windows.Networking.Proximity.PeerFinder.bluetoothOn = on;
            BackFromSettings();
        }

        /// <summary>The user switches the location service on or off in the phone's settings and comes back to the app.</summary>
        public static void SetLocation(bool on)
        {
            Windows.Devices.Geolocation.Geolocator.locationOn = on;
            BackFromSettings();
        }

        /// <summary>The app is switched away from and comes back: Deactivated, Activated, and its page is shown again.</summary>
        private static void BackFromSettings()
        {
            PhoneApplicationService.Current.RaiseDeactivated();
            Page.RaiseNavigatedFrom(new System.Windows.Navigation.NavigationEventArgs { NavigationMode = System.Windows.Navigation.NavigationMode.New });
            Report("app", "activated from the phone's settings");
            PhoneApplicationService.Current.RaiseActivated();
            Page.RaiseNavigatedTo(new System.Windows.Navigation.NavigationEventArgs { Uri = Frame.CurrentSource, Content = Page, NavigationMode = System.Windows.Navigation.NavigationMode.Back });
            Pump();
        }

        public static void SetDeviceId(string id)
        {
            Microsoft.Phone.Info.DeviceExtendedProperties.deviceId = id;
        }

        /// <summary>A reading of the accelerometer, in g.</summary>
        public static void Accelerometer(double x, double y, double z)
        {
            Microsoft.Devices.Sensors.Accelerometer.Report(x, y, z);
            Pump();
        }

        /// <summary>A reading of the compass: heading and accuracy, in degrees.</summary>
        public static void Compass(double heading, double accuracy)
        {
            Microsoft.Devices.Sensors.Compass.Report(heading, accuracy);
            Pump();
        }

        /// <summary>A product the store lists, with its formatted price.</summary>
        public static void ListProduct(string productId, string price)
        {
            Windows.ApplicationModel.Store.CurrentApp.Products[productId] = price;
        }

        /// <summary>A phone as new: no pinned tile, agent, purchase or answer, the store empty, music stopped, the log empty.</summary>
        public static void Reset()
        {
            Windows.ApplicationModel.Store.CurrentApp.Products.Clear();
            Windows.ApplicationModel.Store.CurrentApp.Active.Clear();
            ShellTile.Reset();
            Microsoft.Phone.Scheduler.ScheduledActionService.Reset();
            Microsoft.Xna.Framework.Media.MediaPlayer.state = Microsoft.Xna.Framework.Media.MediaState.Stopped;
            Answers.Clear();
            lock (log) log.Clear();
        }

        /// <summary>For tests only: makes a product's licence active, as a paid purchase would. No Emulator command calls it.</summary>
        public static void ActivateLicenseForTest(string productId)
        {
            Windows.ApplicationModel.Store.CurrentApp.Active.Add(productId);
        }

        /// <summary>Starts the app as the phone does: creates App, raises Launching, then opens the page.</summary>
        public static Application Launch(Assembly appAssembly, string uri)
        {
            Type appType = appAssembly.GetTypes().First(t => typeof(Application).IsAssignableFrom(t) && !t.IsAbstract);
            if (launched.Contains(appAssembly)) StartProcessAnew(appAssembly);
            launched.Add(appAssembly);
            var app = (Application)Activator.CreateInstance(appType);
            IsRunning = true;
            Report("app", "launching");
            // The first page is opened as soon as Launching returns, before any answer from the network.
            Frame.Navigate(new Uri(uri ?? "/MainPage.xaml", UriKind.Relative));
            PhoneApplicationService.Current.RaiseLaunching();
            Pump();
            return app;
        }

        private static readonly HashSet<Assembly> launched = new HashSet<Assembly>();

        /// <summary>
        /// Each start of the app is a new process on the phone: nothing of the app that ran before is left
        /// (queued work, started sensors, event handlers, the state of its singletons, the settings read
        /// from storage).
        /// </summary>
        private static void StartProcessAnew(Assembly appAssembly)
        {
            IsRunning = false;
            Dispatcher.Clear();
            lock (Microsoft.Devices.Sensors.SensorBase.Started) Microsoft.Devices.Sensors.SensorBase.Started.Clear();
            Windows.Phone.Devices.Power.Battery.GetDefault().ClearHandlers();
            Microsoft.Phone.Info.DeviceStatus.ClearHandlers();
            Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.ClearHandlers();
            System.IO.IsolatedStorage.IsolatedStorageSettings.Reset();
            foreach (Type type in appAssembly.GetTypes())
            {
                if (type.ContainsGenericParameters) continue;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // A real new process starts every static afresh. Here only static delegate
                    // fields are cleared, and readonly singletons with a parameterless constructor
                    // get a fresh instance's fields copied in. Other static fields, and singletons
                    // without such a constructor, keep their values into the next start.
                    if (!field.IsInitOnly && typeof(Delegate).IsAssignableFrom(field.FieldType)) field.SetValue(null, null);
                    object single = field.IsInitOnly && field.FieldType.Assembly == appAssembly && field.FieldType.IsClass ? field.GetValue(null) : null;
                    if (single != null && single.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null) != null)
                    {
                        object fresh = Activator.CreateInstance(single.GetType(), true);
                        foreach (FieldInfo member in single.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                            member.SetValue(single, member.GetValue(fresh));
                    }
                }
            }
        }

        /// <summary>The user opens a pinned tile while the app runs: it is switched away from, comes back, and opens the tile's page.</summary>
        public static void OpenTile(string uri)
        {
            PhoneApplicationService.Current.RaiseDeactivated();
            Report("app", "activated from a tile");
            PhoneApplicationService.Current.RaiseActivated();
            Frame.Navigate(new Uri(uri, UriKind.Relative));
            Pump();
        }

        public static void Back()
        {
            Frame.BackKey();
            Pump();
        }

        /// <summary>The user leaves the app by the back key or ends it: Closing, then the app is gone.</summary>
        public static void Close()
        {
            if (!IsRunning) return;
            PhoneApplicationService.Current.RaiseClosing();
            Terminate();
        }

        internal static void Terminate()
        {
            if (!IsRunning) return;
            IsRunning = false;
            Report("app", "closed");
        }

        /// <summary>Runs the UI thread until the app has nothing more to do for a moment (web answers included).</summary>
        public static void Pump()
        {
            Dispatcher.RunUntilIdle(TimeSpan.FromMilliseconds(300));
        }

        /// <summary>Lets time pass on the phone's clock (timers and animations run), then settles.</summary>
        public static void Wait(TimeSpan span)
        {
            Dispatcher.Advance(span);
            Pump();
        }

        /// <summary>
        /// A named element of the current page (its own names first, then those of the controls in it),
        /// or, for a "quoted text", the first element that shows that text.
        /// </summary>
        public static FrameworkElement Find(string name)
        {
            PhoneApplicationPage page = Page;
            if (page == null) return null;
            if (IsShownText(name))
                return Descendants(page).Where(e => What(e).StartsWith(name)).OrderBy(e => !Reachable(e)).FirstOrDefault();
            var named = page.FindName(name) as FrameworkElement;
            return named ?? Descendants(page).FirstOrDefault(e => e.Name == name);
        }

        /// <summary>A "quoted text" names the element showing it, not an element's name.</summary>
        private static bool IsShownText(string name)
        {
            return name.Length > 1 && name.StartsWith("\"") && name.EndsWith("\"");
        }

        private static FrameworkElement Require(string name)
        {
            FrameworkElement element = Find(name);
            if (element == null) throw new ArgumentException("No element named " + name + " on this page");
            if (!Reachable(element)) throw new ArgumentException(name + " is collapsed or disabled: a finger cannot touch it");
            return element;
        }

        /// <summary>A finger reaches an element unless it or a parent is collapsed, or is a disabled control.</summary>
        private static bool Reachable(FrameworkElement element)
        {
            // Only Collapsed and disabled controls block a finger here. IsHitTestVisible is not
            // looked at, though on the phone an element with it false takes no touch.
            for (DependencyObject e = element; e != null; e = VisualTreeHelper.GetParent(e))
            {
                var ui = e as UIElement;
                var control = e as Control;
                if ((ui != null && ui.Visibility == Visibility.Collapsed) || (control != null && !control.IsEnabled)) return false;
            }
            return true;
        }

        /// <summary>
        /// What a finger on the middle of an element touches: the element, if it takes touches itself, else its
        /// topmost reachable child not aligned to a side (the last in the tree), and so on down.
        /// </summary>
        private static FrameworkElement UnderFinger(FrameworkElement element)
        {
            while (!element.TakesTouch)
            {
                // A child aligned to a side is never chosen, even where it covers the middle. The
                // phone's hit testing goes by where elements are drawn instead.
                FrameworkElement top = element.TreeChildren().OfType<FrameworkElement>().LastOrDefault(child => Reachable(child) &&
                    (child.HorizontalAlignment == HorizontalAlignment.Stretch || child.HorizontalAlignment == HorizontalAlignment.Center) &&
                    (child.VerticalAlignment == VerticalAlignment.Stretch || child.VerticalAlignment == VerticalAlignment.Center));
                if (top == null) break;
                element = top;
            }
            return element;
        }

        /// <summary>A tap on the named element (on what a finger on its middle touches) or on the element showing a "quoted text".</summary>
        public static void Tap(string name)
        {
            FrameworkElement element = Require(name);
            (IsShownText(name) ? element : UnderFinger(element)).RaiseTap();
            Pump();
        }

        public static void Swipe(string name, double dx, double dy)
        {
            Require(name).RaiseSwipe(dx, dy);
            Pump();
        }

        public static void Type(string name, string text)
        {
            var box = Require(name) as TextBox;
            if (box == null) throw new ArgumentException(name + " is no text box");
            // The whole text is set at once, so TextChanged fires once. On the phone, typing
            // raises it for each key.
            box.RaiseFocusChange(true);
            box.Text = text;
            box.RaiseFocusChange(false);
            Pump();
        }

        internal static IEnumerable<FrameworkElement> Descendants(FrameworkElement root)
        {
            foreach (UIElement child in root.TreeChildren())
            {
                var element = child as FrameworkElement;
                if (element == null) continue;
                yield return element;
                foreach (FrameworkElement below in Descendants(element)) yield return below;
            }
        }

        /// <summary>The current page as text: each named element with its type, visibility and what it shows.</summary>
        public static List<string> Show()
        {
            var lines = new List<string>();
            PhoneApplicationPage page = Page;
            if (page == null) return lines;
            lines.Add("page " + Frame.CurrentSource.OriginalString + " (" + page.GetType().Name + ")");
            Describe(page, 1, lines, true);
            return lines;
        }

        private static void Describe(FrameworkElement element, int depth, List<string> lines, bool shown)
        {
            foreach (UIElement child in element.TreeChildren())
            {
                var fe = child as FrameworkElement;
                if (fe == null) continue;
                bool visible = shown && fe.Visibility == Visibility.Visible && fe.Opacity > 0;
                string what = What(fe);
                bool listed = !string.IsNullOrEmpty(fe.Name) || (what.Length > 0 && (fe is TextBlock || fe is ContentControl || fe is Image || fe is WebBrowser || fe is Shape));
                if (listed)
                {
                    lines.Add(new string(' ', depth * 2) + (string.IsNullOrEmpty(fe.Name) ? "-" : fe.Name) + " : " + fe.GetType().Name +
                        (visible ? "" : " (hidden)") + (what.Length > 0 ? " " + what.Replace("\n", "\\n") : ""));
                }
                Describe(fe, listed ? depth + 1 : depth, lines, visible);
            }
        }

        private static string What(FrameworkElement element)
        {
            var parts = new List<string>();
            var text = element as TextBlock;
            if (text != null && !string.IsNullOrEmpty(text.Text)) parts.Add("\"" + text.Text + "\"");
            var box = element as TextBox;
            if (box != null) parts.Add("text=\"" + box.Text + "\"");
            PropertyInfo header = element.GetType().GetProperty("Header");
            if (header != null && header.GetValue(element) is string) parts.Add("\"" + header.GetValue(element) + "\"");
            var pivot = element as Pivot;
            if (pivot != null) parts.Add("item " + pivot.SelectedIndex + (pivot.IsLocked ? " [locked]" : ""));
            var content = element as ContentControl;
            if (content != null && content.Content is string) parts.Add("\"" + content.Content + "\"");
            PropertyInfo isChecked = element.GetType().GetProperty("IsChecked");
            if (isChecked != null) parts.Add(Equals(isChecked.GetValue(element), true) ? "[checked]" : "[unchecked]");
            var control = element as Control;
            if (control != null && !control.IsEnabled) parts.Add("(disabled)");
            PropertyInfo backgroundOf = element.GetType().GetProperty("Background");
            var background = backgroundOf == null ? null : backgroundOf.GetValue(element) as SolidColorBrush;
            if (background != null && background.Color.A > 0) parts.Add("background=" + background.Color);
            if (element is Shape && !(double.IsNaN(element.Width) && double.IsNaN(element.Height))) parts.Add(string.Format(CultureInfo.InvariantCulture, "size={0:0.#}x{1:0.#}", element.ActualWidth, element.ActualHeight));
            var image = element as Image;
            if (image != null && image.Source != null) parts.Add("source=" + image.Source);
            var browser = element as WebBrowser;
            if (browser != null && browser.Page != null) parts.Add("page=" + browser.Page);
            var transform = element.RenderTransform as CompositeTransform;
            if (transform != null && (transform.TranslateX != 0 || transform.TranslateY != 0 || transform.Rotation != 0))
                parts.Add(string.Format(CultureInfo.InvariantCulture, "transform(x={0:0.#}, y={1:0.#}, rotation={2:0.#})", transform.TranslateX, transform.TranslateY, transform.Rotation));
            if (element.Opacity > 0 && element.Opacity < 1) parts.Add(string.Format(CultureInfo.InvariantCulture, "opacity={0:0.##}", element.Opacity));
            return string.Join(" ", parts);
        }
    }
}
