/*
 * Rotates banner ads from several ad SDKs through one panel, walking the entries of the app's
 * ADList in order and falling back to the next entry whenever a provider cannot be created or
 * reports a failure. StartAD picks the entry at index `order`, builds that provider's control,
 * hooks its loaded and failed events and puts it into ContentPanel. Failure handlers unhook their
 * events, null `_currentAdControl` and call LoadNewADs, which advances `order` and calls StartAD
 * again. Once every entry has been tried, or a timer-driven provider is showing, a 60-second timer
 * disposes the current ad and restarts the walk from the first entry. Dispose removes whichever
 * provider's handlers match the current control and empties the panel.
 */
using Custom.AD;
using HelperLibrary;
using Torranor.Ad;
using InMobi.WP.AdSDK;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Phone.Tasks;
using MobFox.Ads;
using SOMAWP8;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AdControl = Microsoft.Advertising.Mobile.UI.AdControl;

namespace WP8_Battery
{
    public partial class ADController : UserControl     
    {
        /// <summary>
        /// Index into ADList.AD of the entry StartAD is working on; reset to 0 at each new cycle
        /// and raised by one on every fallback.
        /// </summary>
        private int order;
        private Dictionary<TorranorAd.IaOptionalParams, string> optionalParams;
        private DispatcherTimer dispatcherTimer;

        /// <summary>
        /// Size in pixels handed to the PubCenter and Smaato controls; the other providers size
        /// themselves.
        /// </summary>
        private int AdHeight = 100;
        private int AdWidth = 480;
        /// <summary>
        /// Passed unchanged to TorranorAd.DisplayAd as its reload argument.
        /// </summary>
        private int TorranorReloadTime = 120;

        /// <summary>
        /// Target of a tap on the house ad, set when the house image is built; an empty value makes
        /// a tap do nothing.
        /// </summary>
        private string HouseADClickUrl = "";
        /// <summary>
        /// Kept as a field so the previous house image's handlers can be detached when a new one is
        /// built and when Dispose runs.
        /// </summary>
        private BitmapImage bi;
        /// <summary>
        /// Sixty seconds between the timer being started and the rotation restarting from the first
        /// entry.
        /// </summary>
        private TimeSpan ADTimeInterval = new TimeSpan(0, 0, 60);

        /// <summary>
        /// The provider control now in ContentPanel, or null when none is shown; its runtime type
        /// decides which handlers Dispose removes and lets StartAD skip rebuilding a provider
        /// already on screen. Torranor never sets it because that SDK fills the panel itself.
        /// </summary>
        private FrameworkElement _currentAdControl;
        
        /// <summary>
        /// Shared list of ad entries owned by App; replaced whenever App raises ADsReadCompleted.
        /// </summary>
        private ADViewModel ADList;
   

      

        /// <summary>
        /// Only Simplified Chinese gets a replacement tip text; every other culture keeps the text
        /// set in the markup.
        /// </summary>
        private void SetLocalization()
        {
            if (UICultureHelper.GetUICulture() == UICultureType.SimplifiedChinese)
            {
                TextBlock_Tips.Text = "想实时显示电池信息? 电池+支持三种类型动态砖，将它钉上首页吧!";
            }
        }
        /// <summary>
        /// The timer is configured here but not started; only StartAD starts it, so nothing rotates
        /// until the control is loaded.
        /// </summary>
        public ADController()
        {
            InitializeComponent();
            SetLocalization();
            order = 0;
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = ADTimeInterval;          
            Loaded += new RoutedEventHandler(ADController_Loaded);
            Unloaded += new RoutedEventHandler(ADController_Unloaded);
        }

        void ADController_Loaded(object sender, RoutedEventArgs e)
        {
            if (!DesignerProperties.IsInDesignTool)
            {
                ((App)Application.Current).ADsReadCompleted += new EventHandler(ADController_ADsReadCompleted);
            }        
            // TorranorAd's events are subscribed through the type name, so they stay wired across
            // instances; Unloaded removes them so this control stops receiving them after it
            // leaves the tree.
            TorranorAd.AdReceived += new TorranorAd.IaAdReceived(TorranorAd_AdReceived);
            TorranorAd.DefaultAdReceived += new TorranorAd.IaDefaultAdReceived(TorranorAd_DefaultAdReceived);
            TorranorAd.AdFailed += new TorranorAd.IaAdFailed(TorranorAd_AdFailed);

            // Only filled on the first load; later updates arrive through
            // ADController_ADsReadCompleted.
            if (ADList == null)
            {
                ADList = ((App)App.Current).ADList;
            }

            // Without a network no ad is requested and the close tap is never hooked, leaving only
            // the default content visible.
            if (((App)App.Current).IsNetworkAvailableWorker)
            {
                // A non-null control means an ad is still placed from an earlier load, so
                // reloading keeps it instead of restarting the walk.
                if (_currentAdControl == null)
                {
                    order = 0;
                    StartAD();
                }
                Path_Close.Tap += new EventHandler<System.Windows.Input.GestureEventArgs>(Path_Close_Tap);
            }
            // The close button starts hidden on every load; the loaded-ad handlers of the SDKs
            // show it once content arrives.
            Path_Close.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Hides the whole control after raising the close event; it stays hidden until something
        /// sets Visibility again.
        /// </summary>
        void Path_Close_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Events.OnADsCloseed();
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Undoes everything Loaded wired: the timer is stopped so it cannot restart a rotation on
        /// a detached control, and Dispose last clears the panel.
        /// </summary>
        void ADController_Unloaded(object sender, RoutedEventArgs e)
        {
            dispatcherTimer.Stop();
            Path_Close.Tap -= new EventHandler<System.Windows.Input.GestureEventArgs>(Path_Close_Tap);
            TorranorAd.AdReceived -= new TorranorAd.IaAdReceived(TorranorAd_AdReceived);
            TorranorAd.DefaultAdReceived -= new TorranorAd.IaDefaultAdReceived(TorranorAd_DefaultAdReceived);
            TorranorAd.AdFailed -= new TorranorAd.IaAdFailed(TorranorAd_AdFailed);          
            ((App)App.Current).ADsReadCompleted -= new EventHandler(ADController_ADsReadCompleted);           
            Dispose();
        }

        /// <summary>
        /// A fresh ad list restarts the walk from its first entry, tearing down whatever is shown
        /// from the old list.
        /// </summary>
        void ADController_ADsReadCompleted(object sender, EventArgs e)
        {
            ADList = ((App)App.Current).ADList;
            Grid_DefaultAd.Visibility = Visibility.Visible;
            Dispose();
            order = 0;
            StartAD();
        }

        /// <summary>
        /// Stopping first keeps the timer from firing again during the rebuild; StartAD restarts it
        /// if the new cycle needs it.
        /// </summary>
        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            dispatcherTimer.Stop();
            Grid_DefaultAd.Visibility = Visibility.Visible;
            Dispose();
            order = 0;
            StartAD();
        }

        /// <summary>
        /// Shows the default content, then handles the entry at `order`; each provider case either
        /// places a control and waits for its events or moves on to the next entry.
        /// </summary>
        private void StartAD()
        {
            if (Grid_DefaultAd.Visibility != Visibility.Visible)
            {
                Grid_DefaultAd.Visibility = Visibility.Visible;
            }


            // Past the end of the list every entry has been tried: with three entries that all
            // fail, `order` goes 0, 1, 2, 3, and at 3 the else branch shows the default and starts
            // the timer for a retry from 0 after 60 seconds.
            if (ADList.AD.Count > order)
            {
                switch (ADList.AD[order].AdType)
                {
                    // An entry whose type has no case here changes nothing: the panel, `order` and
                    // the timer stay as they are.
                    default:                       
                        break;

                    case ADType.PubCenter:
                        // A control of this type already on screen is left in place; failed
                        // controls have been nulled by their handlers, so this only skips a live
                        // one.
                        if (_currentAdControl is AdControl)
                            break;

                        // A null result means construction threw; the else branch then tries the
                        // next entry right away, recursing at most once per remaining entry.
                        _currentAdControl = CreatePubCentertAdControl(ADList.AD[order].AppID, ADList.AD[order].SecondaryID);

                        if (_currentAdControl != null)
                        {
                            ((AdControl)_currentAdControl).AdRefreshed += new EventHandler(pubCenterAd_AdRefreshed);
                            ((AdControl)_currentAdControl).ErrorOccurred += new EventHandler<Microsoft.Advertising.AdErrorEventArgs>(pubCenterAd_ErrorOccurred);

                            ContentPanel.Children.Clear();
                            ContentPanel.Children.Add(_currentAdControl);
                        }
                        else
                        {
                            order += 1;
                            StartAD();
                        }
                        break;

                    case ADType.Smaato:
                        if (_currentAdControl is SomaAdViewer)
                            break;

                        // The arguments are swapped against the entry fields: SecondaryID becomes
                        // the ad space and AppID the publisher.
                        _currentAdControl = CreateSmaatoControll(ADList.AD[order].SecondaryID, ADList.AD[order].AppID);

                        if (_currentAdControl != null)
                        {
                            ((SomaAdViewer)_currentAdControl).AdError += new SomaAdViewer.OnAdError(somaAdViewer_AdError);
                            ((SomaAdViewer)_currentAdControl).NewAdAvailable += new SomaAdViewer.OnAdAvailable(somaAdViewer_NewAdAvailable);

                            ContentPanel.Children.Clear();
                            ContentPanel.Children.Add(_currentAdControl);
                        }
                        else
                        {
                            order += 1;
                            StartAD();
                        }
                        break;


                    // InMobi's events are hooked inside CreateInMobiControl, so this case only
                    // places the control.
                    case ADType.InMobi:
                        if (_currentAdControl is IMAdView)
                            break;

                        _currentAdControl = CreateInMobiControl(ADList.AD[order].AppID);
                        if (_currentAdControl != null)
                        {
                            ContentPanel.Children.Clear();
                            ContentPanel.Children.Add(_currentAdControl);
                        }
                        else
                        {
                            order += 1;
                            StartAD();
                        }
                        break;

                    // Unlike the other SDK cases, there is no null check here before the control
                    // is placed.
                    case ADType.MobFox:
                        if (_currentAdControl is MobFox.Ads.AdControl)
                            break;
                        _currentAdControl = CreateMobFoxControl(ADList.AD[order].AppID);
                        ContentPanel.Children.Clear();
                        ContentPanel.Children.Add(_currentAdControl);
                        break;

                    // TorranorAd.DisplayAd puts its ad into ContentPanel itself, so
                    // `_currentAdControl` is not touched and no type check guards this case.
                    case ADType.TorraNor:
                        if (!CreateTorranorControl(ContentPanel,ADList.AD[order].AppID))
                        {
                            LoadNewADs();
                        }
                        else
                        {
                            // After a successful start the timer brings the rotation back to the
                            // first entry after 60 seconds.
                            dispatcherTimer.Start();
                        }
                        break;

                    case ADType.HouseAD:
                        if (_currentAdControl is System.Windows.Controls.Image)
                            break;
                        // AppID is used as the click target and SecondaryID as the image address.
                        _currentAdControl = CreateHouseADControl(ADList.AD[order].AppID, ADList.AD[order].SecondaryID);
                        if (_currentAdControl != null)
                        {
                            ((Image)_currentAdControl).ManipulationStarted += new EventHandler<System.Windows.Input.ManipulationStartedEventArgs>(HouseAD_ManipulationStarted);
                            ContentPanel.Children.Clear();
                            ContentPanel.Children.Add(_currentAdControl);
                            // The house image replaces the default content at once, without
                            // waiting for ImageOpened, and the timer later rotates away from it.
                            Grid_DefaultAd.Visibility = Visibility.Collapsed;
                            dispatcherTimer.Start();
                        }
                        else
                        {
                            order += 1;
                            StartAD();
                        }
                        break;

                    case ADType.TelvoVan:
                        if (_currentAdControl is TelvoVan.AdControl)
                            break;

                        _currentAdControl = CreateTelvoVanControl(ADList.AD[order].AppID);

                        ((TelvoVan.AdControl)_currentAdControl).AdLoaded += new EventHandler<TelvoVan.AdLoadedEventArgs>(telvoVanAd_AdLoaded);
                        ((TelvoVan.AdControl)_currentAdControl).AdLoadingError += new EventHandler<TelvoVan.AdLoadingErrorEventArgs>(telvoVanAd_AdLoadingError);

                        ContentPanel.Children.Clear();
                        ContentPanel.Children.Add(_currentAdControl);

                        // TelvoVan's control is shown immediately and timed like the house ad; a
                        // loading error still falls back through telvoVanAd_AdLoadingError.
                        Grid_DefaultAd.Visibility = Visibility.Collapsed;
                        dispatcherTimer.Start();
                        break;

                    // PubCenter, Smaato, InMobi, MobFox and AdMob do not start the timer; they
                    // stay until their own failure event moves the walk forward.
                    case ADType.AdMob:
                        if (_currentAdControl is GoogleAds.AdView)
                            break;
                        _currentAdControl = CreateAdMobControl(ADList.AD[order].AppID);
                        ContentPanel.Children.Clear();
                        ContentPanel.Children.Add(_currentAdControl);
                        break;
                }
            }
            else
            {
                Grid_DefaultAd.Visibility = Visibility.Visible;
                dispatcherTimer.Start();
            }
        }
      

        #region Microsoft
        /// <summary>
        /// Any exception from the SDK constructor is turned into null so that StartAD falls back to
        /// the next entry.
        /// </summary>
        private FrameworkElement CreatePubCentertAdControl(string mAppID, string mSecondaryID)
        {
            try
            {
                return new AdControl(mAppID, mSecondaryID, true)
                {
                    Width = AdWidth,
                    Height = AdHeight
                };
            }
            catch (Exception)
            {
                return null;
            }
        }

        void pubCenterAd_ErrorOccurred(object sender, Microsoft.Advertising.AdErrorEventArgs e)
        {
            // If `_currentAdControl` is null or no longer a PubCenter control, the cast throws and
            // the empty catch skips the unhooking; the fallback below runs either way.
            try
            {
                ((AdControl)_currentAdControl).AdRefreshed -= new EventHandler(pubCenterAd_AdRefreshed);
                ((AdControl)_currentAdControl).ErrorOccurred -= new EventHandler<Microsoft.Advertising.AdErrorEventArgs>(pubCenterAd_ErrorOccurred);
            }
            catch
            {
            }
            _currentAdControl = null;
            LoadNewADs();
        }

        /// <summary>
        /// Each refreshed ad hides the default content; this handler leaves the close button as it
        /// is.
        /// </summary>
        void pubCenterAd_AdRefreshed(object sender, EventArgs e)
        {
            Grid_DefaultAd.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region Smaato
        /// <summary>
        /// Unlike the other builders, this one also starts the ad requests before returning the
        /// control.
        /// </summary>
        private FrameworkElement CreateSmaatoControll(string mSmaatoAppId, string mSmaatoPublisherId)
        {
            Random rand = new Random();
            try
            {
                SomaAdViewer somaAdViewer = new SomaAdViewer();
                // A publisher or ad space value that is not an integer makes int.Parse throw, so
                // the method returns null and StartAD moves on.
                somaAdViewer.Pub = int.Parse(mSmaatoPublisherId);
                somaAdViewer.Adspace = int.Parse(mSmaatoAppId);
                somaAdViewer.AdSpaceWidth = AdWidth;
                somaAdViewer.AdSpaceHeight = AdHeight;
                somaAdViewer.LocationUseOK = true;
                somaAdViewer.PopupAd = false;
                // Age is drawn from 15 to 64, since the upper bound of Random.Next is exclusive,
                // and gender is "m" or "f" with even odds, giving a new profile each time the
                // control is built.
                somaAdViewer.Age = rand.Next(15, 65);
                if (rand.Next(0, 2) == 1)
                {
                    somaAdViewer.Gender = "m";
                }
                else
                {
                    somaAdViewer.Gender = "f";
                }
                somaAdViewer.Kws = "Automotive, news, cars, movies, games, iphone, party, sex, sexy, book, note, lumia, nokia, htc";
                somaAdViewer.Qs = "Madonna, ringtone, fast, food, football, gaga, battery, phone";
                somaAdViewer.StartAds();
                return somaAdViewer;
            }
            catch (Exception)
            {
                return null;
            }
        }

        void somaAdViewer_NewAdAvailable(object sender, EventArgs e)
        {
            Path_Close.Visibility = Visibility.Visible;
            Grid_DefaultAd.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The close button is hidden after the fallback is queued; LoadNewADs runs later on the
        /// dispatcher, so this line still runs first.
        /// </summary>
        void somaAdViewer_AdError(object sender, string ErrorCode, string ErrorDescription)
        {
            try
            {
                ((SomaAdViewer)_currentAdControl).AdError -= new SomaAdViewer.OnAdError(somaAdViewer_AdError);
                ((SomaAdViewer)_currentAdControl).NewAdAvailable -= new SomaAdViewer.OnAdAvailable(somaAdViewer_NewAdAvailable);
            }
            catch
            {
            }
            _currentAdControl = null;
            LoadNewADs();
            Path_Close.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region Torranor
        /// <summary>
        /// Returns DisplayAd's result, or false if it throws; StartAD treats false as a failure and
        /// moves on.
        /// </summary>
        private bool CreateTorranorControl(Grid mContainer, string mTorranorAppId)
        {
            try
            {
                Dictionary<TorranorAd.IaOptionalParams, string> adParams = new Dictionary<TorranorAd.IaOptionalParams, string>();
                adParams.Add(TorranorAd.IaOptionalParams.Key_Age, "659");
                // The age value in adParams is passed to the SDK as a fixed string.
                return TorranorAd.DisplayAd(mTorranorAppId, TorranorAd.IaAdType.IaAdType_Banner, mContainer, TorranorReloadTime, adParams);                
            }
            catch (Exception)
            {
                return false;
            }
        }
        

        /// <summary>
        /// Both the normal and the default Torranor ad count as content, so both hide the local
        /// default.
        /// </summary>
        private void TorranorAd_AdReceived(object sender)
        {
            Grid_DefaultAd.Visibility = Visibility.Collapsed;
        }

        private void TorranorAd_DefaultAdReceived(object sender)
        {
            Grid_DefaultAd.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Same fallback as LoadNewADs, written out here, queued on the UI dispatcher before
        /// touching any elements.
        /// </summary>
        private void TorranorAd_AdFailed(object sender)
        {

            Deployment.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Grid_DefaultAd.Visibility = Visibility.Visible;
                order++;
                StartAD();
            }));
        }
        #endregion

        #region HouseAD
        /// <summary>
        /// Builds an Image whose source loads from ImgeUrl; loading is asynchronous, so a bad
        /// address surfaces later through bi_ImageFailed rather than as an exception here.
        /// </summary>
        private FrameworkElement CreateHouseADControl(string ClickUrl, string ImgeUrl)
        {
            try
            {
                Image img = new Image();
                // The previous BitmapImage's handlers are removed first so that a late event from
                // the old image cannot trigger a fallback for the new one.
                if (bi != null)
                {
                    bi.ImageFailed -= new EventHandler<ExceptionRoutedEventArgs>(bi_ImageFailed);
                    bi.ImageOpened -= new EventHandler<RoutedEventArgs>(bi_ImageOpened);
                    bi = null;
                }
                bi = new BitmapImage(new Uri(ImgeUrl, UriKind.Absolute));
                bi.ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(bi_ImageFailed);
                bi.ImageOpened += new EventHandler<RoutedEventArgs>(bi_ImageOpened);

                img.Stretch = System.Windows.Media.Stretch.Fill;
                img.Source = bi;
                HouseADClickUrl = ClickUrl;
                return img;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// After a successful load neither image handler is needed again, so both are detached from
        /// the image that raised the event.
        /// </summary>
        void bi_ImageOpened(object sender, RoutedEventArgs e)
        {
            ((BitmapImage)sender).ImageFailed -= new EventHandler<ExceptionRoutedEventArgs>(bi_ImageFailed);
            ((BitmapImage)sender).ImageOpened -= new EventHandler<RoutedEventArgs>(bi_ImageOpened);           
        }

        /// <summary>
        /// A failed image drops the house ad and moves to the next entry, just like an SDK failure.
        /// </summary>
        void bi_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            ((BitmapImage)sender).ImageFailed -= new EventHandler<ExceptionRoutedEventArgs>(bi_ImageFailed);
            ((BitmapImage)sender).ImageOpened -= new EventHandler<RoutedEventArgs>(bi_ImageOpened);
            ((Image)_currentAdControl).ManipulationStarted -= new EventHandler<System.Windows.Input.ManipulationStartedEventArgs>(HouseAD_ManipulationStarted);
            _currentAdControl = null;
            LoadNewADs();
        }

        /// <summary>
        /// Opening starts on the first touch of the image rather than on a completed tap.
        /// </summary>
        void HouseAD_ManipulationStarted(object sender, System.Windows.Input.ManipulationStartedEventArgs e)
        {
           if (HouseADClickUrl != "")
            {
                string pattern = "http|HTTP|Http";
                Regex reg = new Regex(pattern);
                if (reg.IsMatch(HouseADClickUrl))
                {
                    WebBrowserTask webBrowserTask = new WebBrowserTask
                    {
                        Uri = new Uri(HouseADClickUrl, UriKind.Absolute)
                    };
                    webBrowserTask.Show();
                }
                else
                {
                    MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask
                    {
                         ContentIdentifier = HouseADClickUrl,
                         ContentType = MarketplaceContentType.Applications                      
                    };
                    marketplaceDetailTask.Show();
                }
            }
        }
        #endregion

        #region TelvoVan
        /// <summary>
        /// The object initializer sets only the app id; no size is applied, unlike PubCenter and
        /// Smaato.
        /// </summary>
        private FrameworkElement CreateTelvoVanControl(string mAppId)
        {
            try
            {
                return new TelvoVan.AdControl
                {
                   AppId = mAppId,                 
                };
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Unhooks through `sender` instead of `_currentAdControl`, then falls back to the next
        /// entry.
        /// </summary>
        private void telvoVanAd_AdLoadingError(object sender, TelvoVan.AdLoadingErrorEventArgs e)
        {
            ((TelvoVan.AdControl)sender).AdLoaded -= new EventHandler<TelvoVan.AdLoadedEventArgs>(telvoVanAd_AdLoaded);
            ((TelvoVan.AdControl)sender).AdLoadingError -= new EventHandler<TelvoVan.AdLoadingErrorEventArgs>(telvoVanAd_AdLoadingError);
            _currentAdControl = null;
            LoadNewADs();
        }
        /// <summary>
        /// A loaded ad reveals the close button along with hiding the default content.
        /// </summary>
        private void telvoVanAd_AdLoaded(object sender, TelvoVan.AdLoadedEventArgs e)
        {
            Grid_DefaultAd.Visibility = Visibility.Collapsed;
            Path_Close.Visibility = Visibility.Visible;
        }
        #endregion

        #region InMobi
        /// <summary>
        /// Hooks both events and sends the first request before returning, so the failed handler
        /// can fire from here on.
        /// </summary>
        private FrameworkElement CreateInMobiControl(string mAppId)
        {
            try
            {
                SDKUtility.LogLevel = LogLevels.Off;
                IMAdView AdView = new IMAdView();
                AdView.AdSize = 11;
                AdView.OnAdRequestFailed += new AdRequestErrorHandler(AdView_AdRequestFailed);
                AdView.OnAdRequestLoaded += new EventHandler(AdView_AdRequestLoaded);
                AdView.AppId = mAppId;
                AdView.RefreshInterval = 20;
                AdView.AnimationType = IMAdAnimationType.ROLL_HORIZONTAL;
                IMAdRequest adRequest = new IMAdRequest();
                // LoadNewAd is called before the view is added to the panel by StartAD.
                AdView.LoadNewAd(adRequest);
                return AdView;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The unhooking sits in try/catch because `_currentAdControl` may already be null or of
        /// another type when this handler runs.
        /// </summary>
        private void AdView_AdRequestFailed(object sender, IMAdViewErrorEventArgs e)
        {
            try
            {
                ((IMAdView)_currentAdControl).OnAdRequestFailed -= new AdRequestErrorHandler(AdView_AdRequestFailed);
                ((IMAdView)_currentAdControl).OnAdRequestLoaded -= new EventHandler(AdView_AdRequestLoaded);            
            }
            catch
            {            
            }
            _currentAdControl = null;
            LoadNewADs();
        }

        private void AdView_AdRequestLoaded(object sender, EventArgs e)
        {
            Grid_DefaultAd.Visibility = Visibility.Collapsed;
            Path_Close.Visibility = Visibility.Visible;
        }
        #endregion

        #region MobFox
        /// <summary>
        /// Only wires events; requesting ads is left to the MobFox control once it is placed.
        /// </summary>
        private FrameworkElement CreateMobFoxControl(string mAppId)
        {
            try
            {
                MobFox.Ads.AdControl AdView = new MobFox.Ads.AdControl
                {
                    TestMode = false,
                    PublisherID = mAppId
                };

                AdView.NewAd += new NewAdEventHandler(ad_NewAd);
                AdView.NoAd += new NoAdEventHandler(ad_NoAd);
                return AdView;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A "no ad" report is treated as a failure: unhook, clear the current control and try the
        /// next entry.
        /// </summary>
        private void ad_NoAd(object sender, NoAdEventArgs args)
        {
            try
            {
                ((MobFox.Ads.AdControl)_currentAdControl).NewAd -= new NewAdEventHandler(ad_NewAd);
                ((MobFox.Ads.AdControl)_currentAdControl).NoAd -= new NoAdEventHandler(ad_NoAd);               
            }
            catch
            {
            }
            _currentAdControl = null;
            LoadNewADs();
        }

        /// <summary>
        /// A MobFox ad hides the default content and also hides the close button, whereas the other
        /// SDKs' load handlers show it.
        /// </summary>
        void ad_NewAd(object sender, NewAdEventArgs args)
        {
            Grid_DefaultAd.Visibility = Visibility.Collapsed;
            Path_Close.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region AdMob
        /// <summary>
        /// The ad unit id comes from the entry's AppID; no request is made here.
        /// </summary>
        private FrameworkElement CreateAdMobControl(string mAppId)
        {
            try
            {
                GoogleAds.AdView AdView = new GoogleAds.AdView();            
                AdView.ReceivedAd += new EventHandler<GoogleAds.AdEventArgs>(AdView_ReceivedAd);
                AdView.Format = GoogleAds.AdFormats.Banner;
                AdView.FailedToReceiveAd += new EventHandler<GoogleAds.AdErrorEventArgs>(AdView_FailedToReceiveAd);
                AdView.AdUnitID = mAppId;
                return AdView;
            }
            catch
            {
                return null;
            }
        }

        private void AdView_ReceivedAd(object sender, GoogleAds.AdEventArgs e)
        {
            Grid_DefaultAd.Visibility = Visibility.Collapsed;
            Path_Close.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same failure path as the other SDKs, guarded by the empty catch against a null or
        /// different current control.
        /// </summary>
        private void AdView_FailedToReceiveAd(object sender, GoogleAds.AdErrorEventArgs e)
        {
            try
            {
                ((GoogleAds.AdView)_currentAdControl).ReceivedAd -= new EventHandler<GoogleAds.AdEventArgs>(AdView_ReceivedAd);
                ((GoogleAds.AdView)_currentAdControl).FailedToReceiveAd -= new EventHandler<GoogleAds.AdErrorEventArgs>(AdView_FailedToReceiveAd);
            }
            catch
            {
            }
            _currentAdControl = null;
            LoadNewADs();
        }
        #endregion

        /// <summary>
        /// BeginInvoke queues the step on the UI thread, so it runs after the calling event handler
        /// returns and may touch the UI even when the SDK raised its event elsewhere.
        /// </summary>
        private void LoadNewADs()
        {
            // The increment happens inside the queued action, so two failures queued together
            // advance `order` twice.
            Deployment.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Grid_DefaultAd.Visibility = Visibility.Visible;
                order++;
                StartAD();
            }));
        }

        #region Dispose
        /// <summary>
        /// Detaches only the handlers that match the runtime type of `_currentAdControl`; it does
        /// not stop the timer or reset `order`, which its callers do.
        /// </summary>
        public void Dispose()
        {
            // Each branch is guarded by a type test and its own empty catch, so a problem while
            // unhooking one provider never stops the panel from being cleared.
            if (_currentAdControl is AdControl)
            {
                try
                {
                    ((AdControl)_currentAdControl).AdRefreshed -= new EventHandler(pubCenterAd_AdRefreshed);
                    ((AdControl)_currentAdControl).ErrorOccurred -= new EventHandler<Microsoft.Advertising.AdErrorEventArgs>(pubCenterAd_ErrorOccurred);
                }
                catch (Exception)
                {
                }
            }
            if (_currentAdControl is SomaAdViewer)
            {
                try
                {

                    ((SomaAdViewer)_currentAdControl).AdError -= new SomaAdViewer.OnAdError(somaAdViewer_AdError);
                    ((SomaAdViewer)_currentAdControl).NewAdAvailable -= new SomaAdViewer.OnAdAvailable(somaAdViewer_NewAdAvailable);
                }
                catch (Exception)
                {
                }
            }
            if (_currentAdControl is TelvoVan.AdControl)
            {
                try
                {
                    ((TelvoVan.AdControl)_currentAdControl).AdLoaded -= new EventHandler<TelvoVan.AdLoadedEventArgs>(telvoVanAd_AdLoaded);
                    ((TelvoVan.AdControl)_currentAdControl).AdLoadingError -= new EventHandler<TelvoVan.AdLoadingErrorEventArgs>(telvoVanAd_AdLoadingError);
                }
                catch
                {
                }
            }
            if (_currentAdControl is IMAdView)
            {
                try
                {
                    ((IMAdView)_currentAdControl).OnAdRequestFailed -= new AdRequestErrorHandler(AdView_AdRequestFailed);
                    ((IMAdView)_currentAdControl).OnAdRequestLoaded -= new EventHandler(AdView_AdRequestLoaded);
                }
                catch
                {
                }
            }
            if (_currentAdControl is MobFox.Ads.AdControl)
            {
                try
                {
                    ((MobFox.Ads.AdControl)_currentAdControl).NewAd -= new NewAdEventHandler(ad_NewAd);
                    ((MobFox.Ads.AdControl)_currentAdControl).NoAd -= new NoAdEventHandler(ad_NoAd);
                }
                catch
                {
                }
            }
            if (_currentAdControl is GoogleAds.AdView)
            {
                try
                {
                    ((GoogleAds.AdView)_currentAdControl).ReceivedAd -= new EventHandler<GoogleAds.AdEventArgs>(AdView_ReceivedAd);
                    ((GoogleAds.AdView)_currentAdControl).FailedToReceiveAd -= new EventHandler<GoogleAds.AdErrorEventArgs>(AdView_FailedToReceiveAd);
                }
                catch
                {
                }
            }
            // For the house ad, the image source's handlers are removed too; `bi` itself is kept
            // and reused or replaced by CreateHouseADControl.
            if (_currentAdControl is Image)
            {
                try
                {
                    ((Image)_currentAdControl).ManipulationStarted -= new EventHandler<System.Windows.Input.ManipulationStartedEventArgs>(HouseAD_ManipulationStarted);
                    bi.ImageFailed -= new EventHandler<ExceptionRoutedEventArgs>(bi_ImageFailed);
                    bi.ImageOpened -= new EventHandler<RoutedEventArgs>(bi_ImageOpened);
                }
                catch
                {
                }
            }
            // Clearing the panel also removes content that TorranorAd placed directly, which
            // `_currentAdControl` never referenced.
            ContentPanel.Children.Clear();
            _currentAdControl = null;        
        }
        #endregion
    }
}
