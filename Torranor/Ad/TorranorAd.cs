/*
 * Places an ad on a Windows Phone page in one of three ways: declared in XAML, where the Loaded
 * handler gathers the dependency properties; built in code through the public constructors; or
 * through the static DisplayAd, which keeps one shared instance and adds it to a caller's grid.
 * Each path validates the app id and ad type. It then either navigates to a full-screen page for
 * interstitials, or creates a Grid, hands it to a TorranorAdControl and shows it as this control's
 * content. The control's four notifications are re-raised through static events shared by every
 * instance, with the reporting TorranorAd as sender. Each initialized instance also hooks
 * application Closing to force a garbage collection.
 */
using System;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Collections.Generic;

namespace Torranor.Ad
{
    public class TorranorAd : UserControl
    {
        // instance created by the static DisplayAd
        private static TorranorAd iaAd = null;

        public string AppID
        {
            get { return GetValue(AppIDProperty) as string; }
            set { SetValue(AppIDProperty, value); }
        }
        
        /// <summary>
        /// Registered with null metadata, so an unset property reads as the default of its type:
        /// null for the string properties, and 0 for ReloadTime and AdType.
        /// </summary>
        public static readonly DependencyProperty AppIDProperty =
            DependencyProperty.Register("AppID", typeof(string), typeof(TorranorAd), null);

        //IaAdType  
        public enum IaAdType
        {
            /// <summary>
            /// Values run from 1 to 3 without gaps. ValidateParameters accepts exactly this range,
            /// so a type numbered outside 1..3 would be rejected there.
            /// </summary>
            IaAdType_Banner = 1,
            IaAdType_Text = 2,
            IaAdType_Interstitial = 3
        }; 
        
        public IaAdType AdType
        {
            // Unboxes the stored value. When AdType was never set the result is 0, which matches
            // no member and makes ValidateParameters reject the ad.
            get { return (IaAdType)GetValue(AdTypeProperty); }
            set { SetValue(AdTypeProperty, value); }
        }

        public static readonly DependencyProperty AdTypeProperty =
          DependencyProperty.Register("AdType", typeof(IaAdType), typeof(TorranorAd), null);

        public int ReloadTime
        {
            get { return (int)GetValue(ReloadTimeProperty); }
            set { SetValue(ReloadTimeProperty, value); }
        }

        public static readonly DependencyProperty ReloadTimeProperty =
            DependencyProperty.Register("ReloadTime", typeof(int), typeof(TorranorAd), null);

        public string Age
        {
            get { return GetValue(AgeProperty) as string; }
            set { SetValue(AgeProperty, value); }
        }

        public static readonly DependencyProperty AgeProperty =
            DependencyProperty.Register("Age", typeof(string), typeof(TorranorAd), null);

        // distribution id
        public string DistributionID
        {
            get { return GetValue(DistributionIDProperty) as string; }
            set { SetValue(DistributionIDProperty, value); }
        }

        public static readonly DependencyProperty DistributionIDProperty =
            DependencyProperty.Register("DistributionID", typeof(string), typeof(TorranorAd), null);

        public string Gender
        {
            get { return GetValue(GenderProperty) as string; }
            set { SetValue(GenderProperty, value); }
        }

        public static readonly DependencyProperty GenderProperty =
            DependencyProperty.Register("Gender", typeof(string), typeof(TorranorAd), null);

        public string GPS
        {
            get { return GetValue(GPSProperty) as string; }
            set { SetValue(GPSProperty, value); }
        }

        public static readonly DependencyProperty GPSProperty =
            DependencyProperty.Register("GPS", typeof(string), typeof(TorranorAd), null);

        public string Keywords
        {
            get { return GetValue(KeywordsProperty) as string; }
            set { SetValue(KeywordsProperty, value); }
        }

        public static readonly DependencyProperty KeywordsProperty =
            DependencyProperty.Register("Keywords", typeof(string), typeof(TorranorAd), null);

        public string Location
        {
            get { return GetValue(LocationProperty) as string; }
            set { SetValue(LocationProperty, value); }
        }

        public static readonly DependencyProperty LocationProperty =
            DependencyProperty.Register("Location", typeof(string), typeof(TorranorAd), null);

        public enum IaOptionalParams
        {
            /// <summary>
            /// Keys for the optional targeting values. The whole dictionary goes to
            /// TorranorAdControl, and Key_Distribution_Id is also read by GetDistIdStr.
            /// </summary>
            Key_Age = 1,
            Key_Distribution_Id = 2,
            Key_Gender = 3,
            Key_Gps_Coordinates = 4,
            Key_Keywords = 5,
            Key_Location = 6
        };
        
        // grid
        Grid iaGrid;
        
        // Delegate

        //Handler
        public delegate void IaAdReceived(object sender);
        public delegate void IaDefaultAdReceived(object sender);
        public delegate void IaAdFailed(object sender);
        public delegate void IaAdClicked(object sender);

        /// <summary>
        /// These events are static, so one subscriber hears every TorranorAd; the sender argument
        /// tells which control raised the event.
        /// </summary>
        public static event IaAdReceived AdReceived;
        public static event IaDefaultAdReceived DefaultAdReceived;
        public static event IaAdFailed AdFailed;
        public static event IaAdClicked AdClicked;

        /// <summary>
        /// Used only by DisplayAd. Unlike the parameterless constructor it does not hook Loaded,
        /// and its argument is not read, so DisplayAd does all setup itself.
        /// </summary>
        private TorranorAd(bool internalConstructor)
        {
        }

        #region Constructors
        /// <summary>
        /// XAML path. Properties are assigned after construction, so initialization waits for
        /// Loaded, when AppID, AdType and the rest hold their final values.
        /// </summary>
        public TorranorAd()
        {
            Loaded += TorranorAd_Loaded;
        }

        public TorranorAd(string appId, IaAdType adType, int reloadTime)
            : this(appId, adType, reloadTime, null)
        {
        }

        /// <summary>
        /// Code path. It initializes at once from the arguments and never hooks Loaded, so the
        /// dependency properties play no part in setup.
        /// </summary>
        public TorranorAd(string appId, IaAdType adType, int reloadTime, Dictionary<IaOptionalParams, string> optionalParams)
        {
            // code to be executed is in a function, since this function is also being called
            // from the Loaded handler
            InitAd(appId, adType, reloadTime, optionalParams);
        }
        #endregion

        public static bool DisplayAd(string appId, IaAdType adType, Grid rootGrid, int reloadTime)
        {
            return DisplayAd(appId, adType, rootGrid, reloadTime, null);
        }

        /// <summary>
        /// Returns false with no side effects when validation fails or a non-interstitial ad has no
        /// root grid. The shared instance is replaced only after these checks pass.
        /// </summary>
        public static bool DisplayAd(string appId, IaAdType adType, Grid rootGrid, int reloadTime, Dictionary<IaOptionalParams, string> optionalParams)
        {
            if (!ValidateParameters(appId, adType))
            {
                return false;
            }

            if (adType != IaAdType.IaAdType_Interstitial && rootGrid == null)
            {
                return false;
            }

            // Detaches the Closing handler of the instance about to be replaced, so the shared
            // path keeps a single subscription across repeated DisplayAd calls.
            if (iaAd != null)
            {
                PhoneApplicationService.Current.Closing -= new EventHandler<ClosingEventArgs>(iaAd.Current_Closing);
            }
            iaAd = new TorranorAd(true);

            if (iaAd == null)
            {
                return false;
            }

            // delegate for cleaning up objects used when finish using static DisplayAd
            PhoneApplicationService.Current.Closing += new EventHandler<ClosingEventArgs>(iaAd.Current_Closing);

            // Interstitials are never added to rootGrid, which may therefore be null here. The
            // method navigates away and reports success.
            if (adType == IaAdType.IaAdType_Interstitial)
            {
                iaAd.InitInterstitial(appId, optionalParams);
                return true;
            }

            iaAd.iaGrid = new Grid();

            // The control draws into iaGrid, which becomes the content of the shared instance
            // before that instance is added to rootGrid.
            TorranorAdControl staticAdControl = new TorranorAdControl(appId, adType, iaAd.iaGrid, reloadTime, GetDistIdStr(adType, optionalParams), optionalParams);

            staticAdControl.AdReceived += new TorranorAdControl.IaAdReceived(staticAdControl_AdReceived);
            staticAdControl.DefaultAdReceived += new TorranorAdControl.IaDefaultAdReceived(staticAdControl_DefaultAdReceived);
            staticAdControl.AdFailed += new TorranorAdControl.IaAdFailed(staticAdControl_AdFailed);
            staticAdControl.AdClicked += new TorranorAdControl.IaAdClicked(staticAdControl_AdClicked);

            iaAd.Content = iaAd.iaGrid;
            rootGrid.Children.Add(iaAd);

            return true;
        }


        /// <summary>
        /// Forwarders for the shared path pass iaAd as sender, read when the event fires rather
        /// than when the control was created.
        /// </summary>
        static void staticAdControl_AdReceived()
        {
            if (AdReceived != null)
            {
                AdReceived(iaAd);
            }
        }

        static void staticAdControl_DefaultAdReceived()
        {
            if (DefaultAdReceived != null)
            {
                DefaultAdReceived(iaAd);
            }
        }

        static void staticAdControl_AdFailed()
        {
            if (AdFailed != null)
            {
                AdFailed(iaAd);
            }
        }

        static void staticAdControl_AdClicked()
        {
            if (AdClicked != null)
            {
                AdClicked(iaAd);
            }
        }

        /// <summary>
        /// Builds the optional parameters from the dependency properties, adding only those that
        /// are not null; an empty string is still passed on. For example, setting Age to "25" and
        /// Gender while leaving the rest unset gives a two-entry dictionary.
        /// </summary>
        void TorranorAd_Loaded(object sender, RoutedEventArgs e)
        {
            // opt params
            Dictionary<IaOptionalParams, string> optParms = new Dictionary<IaOptionalParams, string>();

            if (Age != null)
            {
                optParms.Add(IaOptionalParams.Key_Age, Age);
            }
            if (DistributionID != null)
            {
                optParms.Add(IaOptionalParams.Key_Distribution_Id, DistributionID);
            }
            if (Gender != null)
            {
                optParms.Add(IaOptionalParams.Key_Gender, Gender);
            }
            if (GPS != null)
            {
                optParms.Add(IaOptionalParams.Key_Gps_Coordinates, GPS);
            }
            if (Keywords != null)
            {
                optParms.Add(IaOptionalParams.Key_Keywords, Keywords);
            }
            if (Location != null)
            {
                optParms.Add(IaOptionalParams.Key_Location, Location);
            }
            
            // Runs on each Loaded event, and every run builds a new grid and control.
            InitAd(AppID, AdType, ReloadTime, optParms);
        }

        /// <summary>
        /// Shared setup for the code and XAML paths. It does nothing when validation fails, leaving
        /// Content unchanged.
        /// </summary>
        private void InitAd(string appId, IaAdType adType, int reloadTime, Dictionary<IaOptionalParams, string> optionalParams)
        {
            if (!ValidateParameters(appId, adType))
            {
                return;
            }

            // delegate for cleaning up objects used when finish using a xaml control
            PhoneApplicationService.Current.Closing -= new EventHandler<ClosingEventArgs>(Current_Closing);
            // Added only after the matching removal just above, so repeated InitAd calls on one
            // instance leave a single Closing subscription.
            PhoneApplicationService.Current.Closing += new EventHandler<ClosingEventArgs>(Current_Closing);

            if (adType == IaAdType.IaAdType_Interstitial)
            {
                InitInterstitial(appId, optionalParams);
                return;
            }

            iaGrid = new Grid();

            TorranorAdControl adControl = new TorranorAdControl(appId, adType, iaGrid, reloadTime, GetDistIdStr(adType, optionalParams), optionalParams);

            adControl.AdReceived += new TorranorAdControl.IaAdReceived(adControl_AdReceived);
            adControl.DefaultAdReceived += new TorranorAdControl.IaDefaultAdReceived(adControl_DefaultAdReceived);
            adControl.AdFailed += new TorranorAdControl.IaAdFailed(adControl_AdFailed);
            adControl.AdClicked += new TorranorAdControl.IaAdClicked(adControl_AdClicked);

            // Content is set after the control is wired and replaces whatever an earlier InitAd
            // call displayed.
            this.Content = iaGrid;
        }

        /// <summary>
        /// Instance forwarders pass this as sender, so subscribers see the XAML or code-created
        /// control that hosts the ad.
        /// </summary>
        void adControl_AdReceived()
        {
            if (AdReceived != null)
            {
                AdReceived(this);
            }
        }

        void adControl_DefaultAdReceived()
        {
            if (DefaultAdReceived != null)
            {
                DefaultAdReceived(this);
            }
        }

        void adControl_AdFailed()
        {
            if (AdFailed != null)
            {
                AdFailed(this);
            }
        }

        void adControl_AdClicked()
        {
            if (AdClicked != null)
            {
                AdClicked(this);
            }
        }

        /// <summary>
        /// Uses no instance state. It finds the page shown in the root frame and navigates it to
        /// the full-screen page, putting the app id, resolved distribution id and optional
        /// parameters in the query string. If the root visual is not a PhoneApplicationFrame the
        /// cast throws; if its content is not a PhoneApplicationPage, currentPage is null and the
        /// navigation call throws.
        /// </summary>
        private void InitInterstitial(string appId, Dictionary<IaOptionalParams, string> optionalParams)
        {
            PhoneApplicationPage currentPage = ((PhoneApplicationFrame)Application.Current.RootVisual).Content as PhoneApplicationPage;
            currentPage.NavigationService.Navigate(new Uri("/Torranor.Ad;component/TorranorFullScreenPage.xaml?aid=" + appId + "&distId="
                            + GetDistIdStr(IaAdType.IaAdType_Interstitial, optionalParams) + "&optParams=" + TorranorAdControl.GetOptionalParamsStr(optionalParams), UriKind.Relative));
        }

        //some input parameters check
        private static bool ValidateParameters(string appId, IaAdType adType)
        {
            if (!CheckForInternetConnection())
            {
                return false;
            }

            // Null or empty app ids fail. A string of spaces passes, since only the length is
            // checked.
            if (appId == null || appId.Length <= 0)
            {
                return false;
            }

            // Rejects anything outside 1..3, including the 0 that an unset AdType property yields.
            if (adType < IaAdType.IaAdType_Banner || adType > IaAdType.IaAdType_Interstitial)
            {
                return false;
            }

            return true;
        }

        // building distribution id string
        private static String GetDistIdStr(IaAdType adType, Dictionary<IaOptionalParams, string> optionalParams)
        {
            // Starts empty so that a missing dictionary or key falls through to the per-type
            // default below.
            string distIdStr = "";

            // Strips spaces, then swaps the two known ids to match the ad type; any other
            // non-empty id passes unchanged. For example, " 6 59" for a Text ad becomes "659" and
            // then "788", while "788" for a Banner becomes "659". A null value stored under the
            // key makes Replace throw.
            if (optionalParams != null && optionalParams.ContainsKey(IaOptionalParams.Key_Distribution_Id) &&
                optionalParams.TryGetValue(IaOptionalParams.Key_Distribution_Id, out distIdStr))
            {
                distIdStr = distIdStr.Replace(" ", "");

                if (distIdStr.Length > 0)
                {
                    if (distIdStr.Equals("659") && adType == IaAdType.IaAdType_Text)
                    {
                        distIdStr = "788"; // Text
                    }
                    else if (distIdStr.Equals("788") && adType != IaAdType.IaAdType_Text)
                    {
                        distIdStr = "659"; // Banner and Interstitial
                    }
                }
            }

            // Reached with an empty string when no id was given or it held only spaces. Text ads
            // then get "788", and Banner and Interstitial ads get "659".
            if (distIdStr.Length == 0)
            {
                if (adType == IaAdType.IaAdType_Text)
                {
                    distIdStr = "788"; // Text Templates
                }
                else // Banner or Interstitial
                {
                    distIdStr = "659"; // Banner and Interstitial
                }
            }

            return distIdStr;
        }

        /// <summary>
        /// Subscribed by both initialization paths; forces a full garbage collection when the
        /// application closes.
        /// </summary>
        void Current_Closing(object sender, ClosingEventArgs e)
        {
            // users did not use Ad implicit clean up methods, do it by themselves
            GC.Collect();
        }

        public static bool CheckForInternetConnection()
        {
            return true;
        }
    }
}
