/*
 * Shows rotating ads from a remote service in a fixed 480×80 templated phone control and reports
 * impressions, clicks and the installation back through a NetworkManager. On load, the control
 * reads stored settings and replays any pending installation or click reports. It then starts a
 * refresh timer whose ticks ask the NetworkManager for a new ad. The NetworkManager answers
 * through events. A text ad is shown at once, while an image ad first needs a second image
 * request. Each displayed ad is snapshotted for a transition, and an impression is logged three
 * seconds after display only if the control passes size, opacity and obstruction checks. Taps are
 * tracked across several template elements and acted on by the ad's phone, marketplace or URL
 * target.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.ComponentModel;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using TelvoVan;
using TelvoVan.Models;
using System.Threading;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.IO;


namespace TelvoVan
{
    /// <summary>
    /// Represents a control that allows test and display ads from TelvoVan service.
    /// </summary>
    public class AdControl : Control
    {
        #region Ad event handlers

        /// <summary>
        /// Fires, when ad is covered by another element and cannot be viewed.
        /// </summary>
        public event EventHandler<AdCoveredEventArgs> AdCovered;

        /// <summary>
        /// Fires, when a new ad is loaded into AdControl.
        /// </summary>
        public event EventHandler<AdLoadedEventArgs> AdLoaded;

        /// <summary>
        /// Fires, when some error occured while loading new ad.
        /// </summary>
        public event EventHandler<AdLoadingErrorEventArgs> AdLoadingError;

        /// <summary>
        /// Fires, when user clicks ad.
        /// </summary>
        public event EventHandler<AdClickEventArgs> AdClick;
        #endregion

        #region Member vars

        /// <summary>
        /// Auto refresh timer.
        /// </summary>
        private DispatcherTimer timer;

        /// <summary>
        /// Impression logging timer.
        /// </summary>
        private DispatcherTimer loggingTimer;

        /// <summary>
        /// Text ad border element.
        /// </summary>
        private Border textAdFrame;

        /// <summary>
        /// Main ad container.
        /// </summary>
        private Panel mainAdPanel;

        /// <summary>
        /// Click target element.
        /// </summary>
        private UIElement clickTarget;

        /// <summary>
        /// First text ad label.
        /// </summary>
        private TextBlock line1;

        /// <summary>
        /// Second text ad label.
        /// </summary>
        private TextBlock line2;

        /// <summary>
        /// Third text ad label.
        /// </summary>
        private TextBlock line3;

        /// <summary>
        /// Fourth text ad label.
        /// </summary>
        private TextBlock line4;

        /// <summary>
        /// First invisible check rectangle.
        /// </summary>
        private FrameworkElement visibilityCheckMarker1;

        /// <summary>
        /// Second invisible check rectangle.
        /// </summary>
        private FrameworkElement visibilityCheckMarker2;

        /// <summary>
        /// Warning TextBlock visible only in Designer when IsTest = true.
        /// </summary>
        private TextBlock visibilityCheckWarningText;

        /// <summary>
        /// Info about current installation.
        /// </summary>
        private InstallationInfo installationInfo;

        /// <summary>
        /// Current ad info.
        /// </summary>
        private TextAdInfo currentAdInfo = new TextAdInfo()
        {
            TextAdId = 0,
            Line1 = "TelvoVan - Ad Exchange",
            Line2 = "http://adexchange.example",
            Line3 = "Promote your WP7 app",
            Line4 = "FREE!",
            Url = "http://adexchange.example"
        };

        /// <summary>
        /// Ad control settings.
        /// </summary>
        private ControlSettings settings;

        /// <summary>
        /// Network manager.
        /// </summary>
        private NetworkManager networkManager;

        /// <summary>
        /// Grid cointining background and text objects.
        /// </summary>
        private Grid dynamicGrid;

        /// <summary>
        /// Rectangle element with transparency animation.
        /// </summary>
        private Rectangle mirrorAd;

        /// <summary>
        /// Storyboard.
        /// </summary>
        private Storyboard hideStoryboard, showStoryboard;

        /// <summary>
        /// Mirror image brush.
        /// </summary>
        private ImageBrush mirrorImageBrush;

        /// <summary>
        /// Holds information if click is actually tap.
        /// </summary>
        private bool tapped;

        /// <summary>
        /// Logo element from the template. SwitchLogo sets its visibility from each ad's ShowLogo
        /// flag, and pressing it opens a web page instead of acting on the ad.
        /// </summary>
        private UIElement telvoVanLogo;

        /// <summary>
        /// Image element for image ads. DisplayTextAd collapses it and DisplayImageAd shows it, so
        /// after an ad is displayed only one of it and the text frame is visible.
        /// </summary>
        private Image imageAd;
        #endregion

        public AdControl()
        {
            // Makes the control look up its default style, and so its template, by the AdControl
            // type. OnApplyTemplate depends on the parts of that template.
            DefaultStyleKey = typeof(AdControl);

            // The string passed here becomes networkManager.ControlVersion, which OnLoaded passes
            // into the installation info.
            networkManager = new NetworkManager("2.8.0.7");
            // Every network result reaches the control through these handlers and not as return
            // values, so display, logging and settings updates all run from these callbacks.
            networkManager.AdLoaded += OnNetworkManagerAdLoaded;
            networkManager.ImageLoaded += OnNetworkManagerImageLoaded;
            networkManager.AdLoadingError += OnNetworkManagerAdLoadingError;
            networkManager.ClickLogCompleted += OnClickLogCompleted;
            networkManager.InstallationLogCompleted += OnInstallationLogCompleted;

            // Timers are created in OnLoaded and stopped in OnUnloaded, so refreshing only runs
            // while the control is in the visual tree.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // The size is fixed at 480×80 because IsUsable treats any other size as unusable and
            // then logs no impressions.
            Width = 480;
            Height = 80;
        }

        /// <summary>
        /// Handles AdControl's Loaded event.
        /// Loads current settings and starts ad auto refresh.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The fixed size is reapplied on load so that values set on the instance before it
            // entered the tree are overwritten before the usability check runs.
            Width = 480;
            Height = 80;

            if (!DesignerProperties.IsInDesignTool)
            {
                // Stored settings are loaded only at run time. The designer path leaves settings
                // null, so the settings handlers below must not run there.
                settings = SettingsManager.GetSettings();

                // The installation id is formatted with the "N" format specifier before it is sent
                // with every request.
                networkManager.InstallationId = settings.InstallationId.ToString("N");
                installationInfo = SettingsManager.GetInstallationInfo(AppId, networkManager.InstallationId, "XAML", networkManager.ControlVersion);
                networkManager.InstallationInfo = installationInfo;

                // The network interface type is determined on a thread-pool thread so that the UI
                // thread does not wait for it. It writes into the shared installationInfo object.
                ThreadPool.QueueUserWorkItem((o) =>
                {
                    SettingsManager.SetNetworkInterfaceType(installationInfo);
                });

                // The installation is reported only until OnInstallationLogCompleted stores a
                // report time, so it is retried on each load until one report succeeds.
                if (!settings.InstallationReportedOn.HasValue)
                {
                    networkManager.ReportInstallation();
                }

                // A click id saved by SaveClickedAdId before leaving the app stays set until
                // OnClickLogCompleted clears it. Any click that was not confirmed is therefore
                // sent again here.
                if (settings.ClickedAdId != null)
                {
                    networkManager.LogPreviousClick(settings.ClickedAdId.Value, settings.ClickedAdType);
                }
            }

            // Visibility is bound into VisibilityHelper so that its change callback runs whenever
            // Visibility changes. The binding is set before the timers exist, so the callback's
            // timer check skips the first value and does not load twice.
            Binding visibilityBinding = new Binding("Visibility");
            visibilityBinding.Source = this;
            SetBinding(VisibilityHelperProperty, visibilityBinding);

            if (!DesignerProperties.IsInDesignTool)
            {
                // The interval is read from RefreshInterval only here. Later changes reach the
                // timer through OnRefreshIntervalChanged.
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(RefreshInterval);
                timer.Tick += OnTimerTick;
                timer.Start();

                // The logging timer is created but not started. LogAdImpression starts it when a
                // displayed ad passes IsUsable, and its tick logs the impression three seconds
                // later.
                loggingTimer = new DispatcherTimer();
                loggingTimer.Interval = TimeSpan.FromSeconds(3);
                loggingTimer.Tick += OnLoggingTimerTick;
            }

            // The first ad is requested right away instead of waiting one full refresh interval.
            // If the control is not Visible, LoadNewAd does nothing.
            LoadNewAd();
        }

        /// <summary>
        /// Handles AdControl's logging timer Tick event.
        /// </summary>
        private void OnLoggingTimerTick(object sender, EventArgs e)
        {
            // Stopping here makes each start of the logging timer produce exactly one impression
            // log.
            if (loggingTimer != null && loggingTimer.IsEnabled)
            {
                loggingTimer.Stop();
            }

            // The ad current at tick time is logged. If another ad replaced currentAdInfo in the
            // three seconds since the timer started, the newer ad is the one reported.
            networkManager.LogAdImpression(currentAdInfo);
        }

        /// <summary>
        /// Handles AdControl's Unloaded event.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Stop timer
            if (timer != null && timer.IsEnabled)
            {
                timer.Stop();
            }

            if (loggingTimer != null && loggingTimer.IsEnabled)
            {
                loggingTimer.Stop();
            }
        }

        /// <summary>
        /// Fires AdLoaded event.
        /// </summary>
        /// <param name="newAd">New ad to send in event args.</param>
        private void OnAdLoaded(TextAdInfo newAd)
        {
            // The delegate is copied to a local first, so a handler removed between the null check
            // and the call cannot cause a null invocation.
            EventHandler<AdLoadedEventArgs> handler = AdLoaded;
            if (handler != null)
            {
                handler(this, new AdLoadedEventArgs(newAd));
            }
        }

        /// <summary>
        /// Fires AdLoadingError event.
        /// </summary>
        /// <param name="error">Exception to send in event args.</param>
        private void OnAdLoadingError(Exception error)
        {
            EventHandler<AdLoadingErrorEventArgs> handler = AdLoadingError;
            if (handler != null)
            {
                handler(this, new AdLoadingErrorEventArgs(error));
            }
        }

        /// <summary>
        /// Fires AdClick event.
        /// </summary>
        /// <param name="ad">Ad to send in AdClick event args.</param>
        private void OnAdClick(TextAdInfo ad)
        {
            EventHandler<AdClickEventArgs> handler = AdClick;
            if (handler != null)
            {
                handler(this, new AdClickEventArgs(ad));
            }
        }

        /// <summary>
        /// Handles network connectivity property changed event.
        /// </summary>
        private static void OnNetworkPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Every network-related dependency property shares this callback, and a change to any
            // one of them copies all four current values into the NetworkManager.
            AdControl control = d as AdControl;
            control.networkManager.AppId = control.AppId;
            control.networkManager.IsTest = control.IsTest;
            control.networkManager.Host = control.Host;
            control.networkManager.Port = control.Port;
        }

        #region Dependency properties

        /// <summary>
        /// Gets PhoneApplicationPage in which ad is hosted.
        /// </summary>
        private PhoneApplicationPage Page
        {
            get
            {
                // Walks the visual parents upward until a PhoneApplicationPage is found. It
                // returns null when the control is not hosted in a page, and IsUsable then fails.
                DependencyObject parent = VisualTreeHelper.GetParent(this);
                while (parent != null && !(parent is PhoneApplicationPage))
                {
                    parent = VisualTreeHelper.GetParent(parent);
                }

                return parent as PhoneApplicationPage;
            }
        }

        /// <summary>
        /// Calculates portrait orientation equivalent for given rectangle.
        /// </summary>
        private Rect TransformBoundsToPortrait(Rect bounds, PhoneApplicationPage page)
        {
            // If the page is in portrait orientation then just return the bounds unmodified.
            if ((page.Orientation & PageOrientation.Portrait) > 0)
            {
                return bounds;
            }

            Rect rect;

            // Orientations with the Portrait flag return unchanged above. LandscapeLeft swaps X
            // with Y and width with height. The other landscape case also mirrors against an
            // 800-pixel edge: bounds (100,0,480,80) become (0, 800−100−480=220, 80, 480).
            if (page.Orientation == PageOrientation.LandscapeLeft)
            {
                // top_landscape => right_portrait
                rect = new Rect(bounds.Y, bounds.X, bounds.Height, bounds.Width);
            }
            else
            {
                // top_landscape => left_portrait
                rect = new Rect(bounds.Y, 800 - bounds.X - bounds.Width, bounds.Height, bounds.Width);
            }

            return rect;
        }

        /// <summary>
        /// Gets value indicating ad control visibility.
        /// </summary>
        private bool IsUsable
        {
            get
            {
                // The result starts false and becomes true only if every check below passes. Any
                // failed check leaves it false and skips the obstruction test.
                bool isUsable = false;

                // Visibilty
                var currentPage = Page;
                if (Visibility == Visibility.Visible && IsHitTestVisible)
                {
                    // Either the laid-out size or the set Width and Height, rounded, must be
                    // exactly 480×80. The set size counts so that the check still passes before
                    // layout has produced actual sizes.
                    if ((Math.Round(ActualHeight) == 80 && Math.Round(ActualWidth) == 480) || (Math.Round(this.Height) == 80 && Math.Round(this.Width) == 480))
                    {
                        // Opacity is multiplied up the visual tree. For example, a control at 0.95
                        // inside a parent at 0.9 gives 0.855, which fails the 0.9 threshold.
                        if (ActualOpacity > 0.9 && currentPage != null)
                        {
                            isUsable = true;
                        }
                    }
                }

                if (isUsable)
                {
                    // First check
                    FrameworkElement coverElement;
                    // The two template markers are passed to the ObstructionDetector, which
                    // reports any covering element. Reading this property can therefore raise
                    // AdCovered as a side effect.
                    isUsable = !ObstructionDetector.IsElementObstructed(this, visibilityCheckMarker1, visibilityCheckMarker2, out coverElement, IsTest);
                    if (!isUsable)
                    {
                        // Raise AdCovered event
                        EventHandler<AdCoveredEventArgs> handler = AdCovered;
                        if (handler != null)
                        {
                            handler(this, new AdCoveredEventArgs(coverElement));
                        }
                    }
                }

                return isUsable;
            }
        }

        /// <summary>
        /// Follows the logical Parent chain from the element's parent upward. The element is never
        /// counted as its own child, and a non-FrameworkElement input returns false.
        /// </summary>
        private bool IsElementChildOf(UIElement element, UIElement parent)
        {
            FrameworkElement fe = element as FrameworkElement;
            while (fe != null)
            {
                fe = fe.Parent as FrameworkElement;
                if (fe == parent)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Gets opacity of ad control and it's ancestors' combined.
        /// </summary>
        private double ActualOpacity
        {
            get
            {
                // The control's own opacity is multiplied by each FrameworkElement ancestor's
                // opacity. Other visual parents are passed over without changing the product.
                double actualOpacity = this.Opacity;
                DependencyObject parent = VisualTreeHelper.GetParent(this);

                while (parent != null)
                {
                    if (parent is FrameworkElement)
                    {
                        actualOpacity *= (parent as FrameworkElement).Opacity;
                    }

                    parent = VisualTreeHelper.GetParent(parent);
                }

                return actualOpacity;
            }
        }
        #endregion

        #region Dependeny properties

        /// <summary>
        /// Defaults to "0". Any change is sent to the NetworkManager together with Host, Port and
        /// IsTest.
        /// </summary>
        [Category("TelvoVan")]
        public string AppId
        {
            get { return (string)GetValue(AppIdProperty); }
            set { SetValue(AppIdProperty, value); }
        }

        /// <summary>
        /// AppId DependencyProperty
        /// </summary>
        public static readonly DependencyProperty AppIdProperty =
           DependencyProperty.Register("AppId", typeof(string), typeof(AdControl), new PropertyMetadata("0", OnNetworkPropertyChanged));

        /// <summary>
        /// Server host used for ad requests. Like the other network properties, it is copied to the
        /// NetworkManager when it changes.
        /// </summary>
        public string Host
        {
            get { return (string)GetValue(HostProperty); }
            set { SetValue(HostProperty, value); }
        }

        /// <summary>
        /// Host DependencyProperty
        /// </summary>
        public static readonly DependencyProperty HostProperty =
            DependencyProperty.Register("Host", typeof(string), typeof(AdControl), new PropertyMetadata("s.adexchange.example", OnNetworkPropertyChanged));

        /// <summary>
        /// Server port, 80 by default, copied to the NetworkManager when it changes.
        /// </summary>
        public int Port
        {
            get { return (int)GetValue(PortProperty); }
            set { SetValue(PortProperty, value); }
        }

        /// <summary>
        /// Port DependencyProperty
        /// </summary>
        public static readonly DependencyProperty PortProperty =
            DependencyProperty.Register("Port", typeof(int), typeof(AdControl), new PropertyMetadata(80, OnNetworkPropertyChanged));

        /// <summary>
        /// Besides being sent to the NetworkManager, IsTest colours the check markers in the
        /// designer, is passed to the obstruction check, and enables the covered-control message
        /// box.
        /// </summary>
        [Category("TelvoVan")]
        public bool IsTest
        {
            get { return (bool)GetValue(IsTestProperty); }
            set { SetValue(IsTestProperty, value); }
        }

        /// <summary>
        /// IsTest DependencyProperty
        /// </summary>
        public static readonly DependencyProperty IsTestProperty =
            DependencyProperty.Register("IsTest", typeof(bool), typeof(AdControl), new PropertyMetadata(false, OnNetworkPropertyChanged));

        /// <summary>
        /// Handles refresh interval DependencyProperty changed event.
        /// </summary>
        private static void OnRefreshIntervalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AdControl adControl = d as AdControl;

            // Values below 20 are raised to 20. Reassigning the property runs this callback again
            // with 20, and that second pass updates the timer. For example, setting 5 gives a
            // 20-second interval.
            int value = (int)e.NewValue;
            if (value < 20)
            {
                value = 20;
                adControl.RefreshInterval = value;
            }
            else
            {
                if (adControl.timer != null)
                {
                    adControl.timer.Interval = TimeSpan.FromSeconds(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets interval in seconds between automatic ad refreshes.
        /// </summary>
        public int RefreshInterval
        {
            get { return (int)GetValue(RefreshIntervalProperty); }
            set { SetValue(RefreshIntervalProperty, value); }
        }

        /// <summary>
        /// RefreshInterval DependencyProperty
        /// </summary>
        public static readonly DependencyProperty RefreshIntervalProperty =
            DependencyProperty.Register("RefreshInterval", typeof(int), typeof(AdControl), new PropertyMetadata(60, OnRefreshIntervalChanged));
        #endregion

        #region Template members

        /// <summary>
        /// Called before the Load event occurs.
        /// Gets control's template parts.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Template parts are fetched by name with as-casts. ClickTarget, the two markers, the
            // warning text, TelvoVanLogo, MirrorAd and DynamicGrid are used directly afterwards,
            // so the template must provide them.
            mainAdPanel = GetTemplateChild("MainAdPanel") as Panel;
            line1 = GetTemplateChild("Line1") as TextBlock;
            line2 = GetTemplateChild("Line2") as TextBlock;
            line3 = GetTemplateChild("Line3") as TextBlock;
            line4 = GetTemplateChild("Line4") as TextBlock;

            visibilityCheckMarker1 = GetTemplateChild("VisibilityCheckMarker1") as FrameworkElement;
            visibilityCheckMarker2 = GetTemplateChild("VisibilityCheckMarker2") as FrameworkElement;
            visibilityCheckWarningText = GetTemplateChild("VisibilityCheckWarningText") as TextBlock;

            clickTarget = GetTemplateChild("ClickTarget") as UIElement;
            // The press, leave and release handlers together make up the tap detection in the tap
            // handlers below.
            clickTarget.MouseLeftButtonDown += OnClickTargetMouseLeftButtonDown;
            clickTarget.MouseLeave += OnClickTargetMouseLeave;
            clickTarget.MouseLeftButtonUp += OnClickTargetMouseLeftButtonUp;

            // The overlay markers and the warning text receive the same tap handlers, so a tap
            // that lands on them still counts as an ad click.
            visibilityCheckMarker1.MouseLeftButtonDown += OnClickTargetMouseLeftButtonDown;
            visibilityCheckMarker1.MouseLeave += OnClickTargetMouseLeave;
            visibilityCheckMarker1.MouseLeftButtonUp += OnClickTargetMouseLeftButtonUp;
            visibilityCheckMarker2.MouseLeftButtonDown += OnClickTargetMouseLeftButtonDown;
            visibilityCheckMarker2.MouseLeave += OnClickTargetMouseLeave;
            visibilityCheckMarker2.MouseLeftButtonUp += OnClickTargetMouseLeftButtonUp;
            visibilityCheckWarningText.MouseLeftButtonDown += OnClickTargetMouseLeftButtonDown;
            visibilityCheckWarningText.MouseLeave += OnClickTargetMouseLeave;
            visibilityCheckWarningText.MouseLeftButtonUp += OnClickTargetMouseLeftButtonUp;

            textAdFrame = GetTemplateChild("TextAd") as Border;
            // Applies BackgroundOpacity as soon as the text frame exists, because a value set
            // before the template was applied had no brush to reach.
            SetBackgroundOpacity();

            telvoVanLogo = GetTemplateChild("TelvoVanLogo") as UIElement;
            telvoVanLogo.MouseLeftButtonDown += OnLogoMouseLeftButtonDown;

            imageAd = GetTemplateChild("ImageAd") as Image;

            if (!DesignerProperties.IsInDesignTool)
            {
                // The template's default animation runs only at run time and not in the designer.
                Storyboard DefaultAnimation = (Storyboard)GetTemplateChild("AdAnimation1");
                DefaultAnimation.Begin();
            }

            DetermineVisibilityCheckMarkerVisibility();
            SetDesignerValues();

            // Transitions
            mirrorAd = (Rectangle)GetTemplateChild("MirrorAd");
            // The storyboards come from element resources, so their target is set explicitly. Both
            // report completion to one shared handler.
            hideStoryboard = (Storyboard)(mirrorAd.Resources["HideAnimation"]);
            Storyboard.SetTarget(hideStoryboard, mirrorAd);
            hideStoryboard.Completed += OnTransitionStoryboardCompleted;

            dynamicGrid = (Grid)GetTemplateChild("DynamicGrid");
            showStoryboard = (Storyboard)(dynamicGrid.Resources["ShowAnimation"]);
            Storyboard.SetTarget(showStoryboard, dynamicGrid);
            showStoryboard.Completed += OnTransitionStoryboardCompleted;
        }

        /// <summary>
        /// Sets design-time text examples.
        /// </summary>
        private void SetDesignerValues()
        {
            // If in designer, display sample ad
            if (DesignerProperties.IsInDesignTool)
            {
                line1.Text = "TelvoVan for Windows Phone";
                line2.Text = "adexchange.example";
                line3.Text = "Promote your apps";
                line4.Text = "FREE";

                textAdFrame.BorderThickness = new Thickness(1);
            }
        }

        /// <summary>
        /// Sets visibility check markers visibility.
        /// </summary>
        private void DetermineVisibilityCheckMarkerVisibility()
        {
            // The markers are cast to Border, so the template must define them as Borders. They
            // show semi-transparent green (alpha 100 of 255) only in the designer with IsTest, and
            // are transparent otherwise.
            if (DesignerProperties.IsInDesignTool && IsTest)
            {
                (visibilityCheckMarker1 as Border).Background = new SolidColorBrush(Color.FromArgb(100, 0, 200, 0));
                (visibilityCheckMarker2 as Border).Background = new SolidColorBrush(Color.FromArgb(100, 0, 200, 0));
                visibilityCheckWarningText.Foreground = new SolidColorBrush(Colors.White);
            }
            else
            {
                (visibilityCheckMarker1 as Border).Background = new SolidColorBrush(Colors.Transparent);
                (visibilityCheckMarker2 as Border).Background = new SolidColorBrush(Colors.Transparent);
                visibilityCheckWarningText.Foreground = new SolidColorBrush(Colors.Transparent);
            }
        }

        /// <summary>
        /// Sets text ad opacity.
        /// </summary>
        private void SetBackgroundOpacity()
        {
            // Only a SolidColorBrush background is adjusted. Any other brush type keeps its own
            // opacity.
            if (textAdFrame != null && textAdFrame.Background is SolidColorBrush)
                (textAdFrame.Background as SolidColorBrush).Opacity = BackgroundOpacity;
        }
        #endregion

        #region Internals

        /// <summary>
        /// Handles timer's Tick event.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            // Load new ad
            LoadNewAd();
        }

        /// <summary>
        /// Loads new TelvoVan ad.
        /// </summary>
        private void LoadNewAd()
        {
            // While the control is not Visible, requests are skipped. The VisibilityHelper
            // callback requests an ad as soon as it becomes visible again.
            if (!DesignerProperties.IsInDesignTool && Visibility == System.Windows.Visibility.Visible)
            {
                networkManager.LoadNewAd();
            }
        }

        /// <summary>
        /// Displays text ad.
        /// </summary>
        private void DisplayTextAd()
        {
            // A null line1 means the template has not been applied yet, and the text is then not
            // set. The default currentAdInfo supplies text until the first ad arrives.
            if (line1 != null && currentAdInfo != null)
            {
                line1.Text = currentAdInfo.Line1;
                line2.Text = currentAdInfo.Line2;
                line3.Text = currentAdInfo.Line3;
                line4.Text = currentAdInfo.Line4;

                this.imageAd.Visibility = System.Windows.Visibility.Collapsed;
                this.textAdFrame.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Logs ad impression.
        /// </summary>
        private void LogAdImpression()
        {
            // Make sure ad control have width and heigth and not obstructed and then log
            if (!DesignerProperties.IsInDesignTool && IsUsable)
            {
                // The impression is not logged at once. The logging timer logs it three seconds
                // later.
                loggingTimer.Start();
            }
            else
            {
                if (!DesignerProperties.IsInDesignTool)
                {
                    // An unusable control is reported through AdLoadingError, and the impression
                    // for this ad is then never logged.
                    OnAdLoadingError(new Exception("Ad control is hidden by other control"));

                    if (this.IsTest)
                    {
                        MessageBox.Show("Some element is covering TelvoVan ad control. Make sure the control is fully visible and is not hidden by other elements or animations.");
                    }
                }
            }
        }

        /// <summary>
        /// Handles ad click on AdControl.
        /// </summary>
        private void HandleAdClick()
        {
            if (currentAdInfo != null)
            {
                // AdClick is raised before any navigation, so handlers run while the app is still
                // in the foreground.
                OnAdClick(currentAdInfo);

                try
                {
                    if (!string.IsNullOrEmpty(currentAdInfo.PhoneNumber))
                    {
                        // The id is persisted before the app is left, so the click can still be
                        // reported on a later load if the app is ended first.
                        SaveClickedAdId();
                        networkManager.DisplayPhone(currentAdInfo.PhoneNumber);


                        // Phone call can be aborted
                        networkManager.LogPreviousClick(currentAdInfo.TextAdId, currentAdInfo.AdType);
                    }
                    else if (!string.IsNullOrEmpty(currentAdInfo.MarketplaceAppId))
                    {
                        SaveClickedAdId();
                        networkManager.DisplayMarketplace(currentAdInfo.MarketplaceAppId);
                    }
                    else if (!string.IsNullOrEmpty(currentAdInfo.Url))
                    {
                        // Web-page ads pass their id and type to the NetworkManager instead of the
                        // URL, and no click id is saved for them. Exceptions from every branch are
                        // swallowed.
                        networkManager.DisplayWebPage(currentAdInfo.TextAdId, currentAdInfo.AdType);
                    }
                }
                catch
                {
                    // Ignore
                }
            }
        }

        /// <summary>
        /// Handles ad target element's MouseLeftButtonDown event.
        /// </summary>
        private void OnClickTargetMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks a press. Only a release that follows it without a leave counts as a tap.
            tapped = true;
        }

        /// <summary>
        /// Handles ad target element's MouseLeftButtonUp event.
        /// </summary>
        private void OnClickTargetMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing the flag before acting ensures that one press produces at most one click.
            if (tapped)
            {
                tapped = false;
                HandleAdClick();
            }
        }

        /// <summary>
        /// Handles ad target element's MouseLeave event.
        /// </summary>
        private void OnClickTargetMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the element cancels the pending tap, so dragging off the ad does not click
            // it.
            tapped = false;
        }

        /// <summary>
        /// Handles ad target element's logo MouseLeftButtonDown event.
        /// </summary>
        private void OnLogoMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                WebBrowserTask webTask = new WebBrowserTask();
                webTask.Uri = new Uri("http://adexchange.example");
                webTask.Show();

                // Marking the press handled stops it from bubbling further to ancestor elements.
                e.Handled = true;
            }
            catch
            {
                // Ignore
            }
        }

        /// <summary>
        /// Saves clicked ad id in local settings storage.
        /// </summary>
        private void SaveClickedAdId()
        {
            // Both id and type are stored because LogPreviousClick needs both when OnLoaded
            // replays the click.
            settings.ClickedAdId = currentAdInfo.TextAdId;
            settings.ClickedAdType = currentAdInfo.AdType;

            try
            {
                SettingsManager.SaveSettings(settings);
            }
            catch
            {
                // Ignore
            }
        }

        /// <summary>
        /// Handles network manager's AdLoaded event.
        /// Displays newly loaded ad.
        /// </summary>
        private void OnNetworkManagerAdLoaded(object sender, AdLoadedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (e.NewAd == null)
            {
                return;
            }

            // The snapshot is taken before currentAdInfo and the display change, so the mirror
            // holds the outgoing ad for the transition.
            this.CreateMirror();

            currentAdInfo = e.NewAd;

            // Text ads are displayed right away. Image ads wait for OnNetworkManagerImageLoaded,
            // and for any other type the ad info is replaced without a change on screen.
            if (currentAdInfo.AdType == "Text")
            {
                OnAdLoaded(currentAdInfo);
                DisplayTextAd();

                this.SwitchLogo();

                LogAdImpression();

                this.RunTransitionAnimation();

                // The text frame is looked up again by template name, and its border is set to 1
                // after each text ad.
                Border TextFrame = (Border)GetTemplateChild("TextAd");
                TextFrame.BorderThickness = new Thickness(1);
            }
            else if (currentAdInfo.AdType == "Image")
            {
                // The image is requested separately, and display, events and impression logging
                // for this ad happen in the image-loaded handler.
                this.networkManager.LoadAdImage(currentAdInfo);
            }
        }

        private void CreateMirror()
        {
            try
            {

                // The dynamic grid is rendered into a 480×80 bitmap that matches the control size.
                // Any failure leaves the brush null, and RunTransitionAnimation then skips the
                // transition.
                WriteableBitmap img = new WriteableBitmap(480, 80);
                if (this.dynamicGrid != null)
                {
                    img.Render(dynamicGrid, null);
                    img.Invalidate();

                    if (img != null)
                    {
                        mirrorImageBrush = new ImageBrush
                                        {
                                            ImageSource = img
                                        };
                    }
                    else
                    {
                        mirrorImageBrush = null;
                    }
                }
                else
                {
                    mirrorImageBrush = null;
                }
            }
            catch
            {
                this.mirrorImageBrush = null;
            }
        }

        private void RunTransitionAnimation()
        {
            if (this.mirrorImageBrush != null)
            {
                try
                {
                    // The mirror rectangle is filled with the old ad's snapshot, and both template
                    // storyboards start together over the newly displayed ad.
                    this.mirrorAd.Fill = this.mirrorImageBrush;
                    this.showStoryboard.Begin();
                    this.hideStoryboard.Begin();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Stopping the finished storyboard returns its animated properties to their base values,
        /// ready for the next transition, and the text frame border is set back to 1.
        /// </summary>
        private void OnTransitionStoryboardCompleted(object sender, EventArgs e)
        {
            (sender as Storyboard).Stop();

            if (this.textAdFrame != null)
            {
                this.textAdFrame.BorderThickness = new Thickness(1);
            }
        }

        private void OnNetworkManagerImageLoaded(object sender, ImageLoadedEventArgs e)
        {
            // Empty image data is ignored without any event, so nothing changes on screen for that
            // ad.
            if (e.ImageData.Length > 0)
            {
                try
                {
                    BitmapImage img = new BitmapImage();
                    // The bytes are decoded into a bitmap. A decode failure or a later step that
                    // throws is reported through AdLoadingError.
                    img.SetSource(new MemoryStream(e.ImageData));

                    this.DisplayImageAd(img);

                    // Raise ad loaded event
                    this.OnAdLoaded(this.currentAdInfo);

                    this.SwitchLogo();

                    // Log impression
                    this.LogAdImpression();

                    // Run transition
                    this.RunTransitionAnimation();
                }
                catch (Exception excp)
                {
                    this.OnAdLoadingError(excp);
                }
            }
        }

        private void DisplayImageAd(BitmapImage img)
        {
            // Shows the image and collapses the text frame, which is the reverse of DisplayTextAd.
            this.imageAd.Source = img;
            this.imageAd.Visibility = System.Windows.Visibility.Visible;
            this.textAdFrame.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Handles network manager's AdLoadingError event.
        /// Passes the error on through the AdLoadingError event.
        /// </summary>
        private void OnNetworkManagerAdLoadingError(object sender, AdLoadingErrorEventArgs e)
        {
            OnAdLoadingError(e.Error);
        }

        private void OnClickLogCompleted(object sender, EventArgs e)
        {
            // Clearing the id stops OnLoaded from reporting this click again. A failed save leaves
            // it set, so the click is reported once more on a later load.
            settings.ClickedAdId = null;

            try
            {
                SettingsManager.SaveSettings(settings);
            }
            catch
            {
                // Ignore
            }
        }

        private void OnInstallationLogCompleted(object sender, EventArgs e)
        {
            // Recording the report time stops OnLoaded from reporting the installation again, as
            // long as the save succeeds.
            settings.InstallationReportedOn = DateTime.UtcNow;

            try
            {
                SettingsManager.SaveSettings(settings);
            }
            catch
            {
                // Ignore
            }
        }

        #endregion

        /// <summary>
        /// Auxiliary visibility property.
        /// </summary>
        public Visibility VisibilityHelper
        {
            // Read-only mirror of Visibility, filled by the binding set in OnLoaded. Its change
            // callback drives the refresh timer.
            get { return (Visibility)GetValue(VisibilityHelperProperty); }
        }

        /// <summary>
        /// Auxiliary visibility property.
        /// </summary>
        public static readonly DependencyProperty VisibilityHelperProperty =
            DependencyProperty.Register("VisibilityHelper", typeof(Visibility), typeof(AdControl), new PropertyMetadata(OnVisibilityHelperPropertyChanged));

        /// <summary>
        /// Handles VisiblityProperty changed event.
        /// Starts and stops ad refreshing depending on control visibility.
        /// </summary>
        private static void OnVisibilityHelperPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AdControl control = d as AdControl;

            if (control.timer != null)
            {
                // When visible again, the timer is stopped and started so a full interval is
                // counted from now, and a new ad is requested immediately.
                if ((Visibility)e.NewValue == Visibility.Visible)
                {
                    if (control.timer.IsEnabled)
                    {
                        control.timer.Stop();
                    }

                    // While the control is not visible, the timer stays stopped and no ads are
                    // requested.
                    control.timer.Start();
                    control.LoadNewAd();
                }
                else
                {
                    if (control.timer.IsEnabled)
                    {
                        control.timer.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets ad opacity for testing purposes. TEST ONLY.
        /// </summary>
        public double BackgroundOpacity
        {
            get { return (double)GetValue(BackgroundOpacityProperty); }
            set { SetValue(BackgroundOpacityProperty, value); }
        }

        /// <summary>
        /// BackgroundOpacity DependencyProperty
        /// </summary>
        public static readonly DependencyProperty BackgroundOpacityProperty =
            DependencyProperty.Register("BackgroundOpacity", typeof(double), typeof(AdControl), new PropertyMetadata(1.0, OnBackgroundOpacityPropertyChanged));

        /// <summary>
        /// Handles BackgroundOpacity DependencyProperty changed event.
        /// </summary>
        private static void OnBackgroundOpacityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Values are clamped to the range 0.5 to 1.0. For example, setting 0.2 stores 0.5
            // through a nested callback, and both passes then apply the stored value to the
            // background brush.
            AdControl control = d as AdControl;

            // TEST ONLY
            if ((double)e.NewValue > 1.0)
            {
                control.SetValue(BackgroundOpacityProperty, 1.0);
            }
            else if ((double)e.NewValue < 0.5)
            {
                control.SetValue(BackgroundOpacityProperty, 0.5);
            }
            // END

            control.SetBackgroundOpacity();
        }

        private void SwitchLogo()
        {
            if (this.telvoVanLogo != null)
            {
                // Each ad decides whether the logo is shown, and the result is applied after the
                // ad has been displayed.
                if (this.currentAdInfo.ShowLogo)
                {
                    this.telvoVanLogo.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.telvoVanLogo.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

    }
}
