/*
 * Application object of the battery app: it keeps the state that pages share in static fields,
 * loads it from isolated storage settings and saves it back at lifecycle events. Launching loads
 * the state, counts the start and saves, then starts fetching update, ad, free app and rate
 * description data from the server, begins an analytics session and runs a delayed report send on
 * its own thread. Activated repeats the load and the fetches only when the instance was not
 * preserved. Deactivated and Closing save, then pause or end the session. The constructor creates
 * the frame, but the frame is shown only after its first navigation.
 */
using System;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Windows;
using System.Windows.Navigation;
using Analytics;
using BatteryConfig;
using BatteryUtility;
using Custom.AD;
using Custom.FreeApps;
using Custom.RateDescription;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Shell;
using Microsoft.WindowsAzure.MobileServices;
using Windows.ApplicationModel.Store;

namespace WP8_Battery
{
    public partial class App : Application
    {
        public static BatterySetting.Setting BatterySettings = new BatterySetting.Setting();
        public static BatteryInfo.Stats BatteryStats = new BatteryInfo.Stats();
        /// <summary>
        /// Not stored: LoadStorageSettings recomputes it from the store licenses on every load, so
        /// a license change shows up at the next load.
        /// </summary>
        public static bool IsPatron;
        /// <summary>
        /// Stored; incremented once per launch and never on activation, so it counts cold starts.
        /// </summary>
        public static int NumberOfStarts;
        /// <summary>
        /// Set true on every launch and never stored.
        /// </summary>
        public static bool IsFirstStart;
        public static bool IsRate;
        public static bool IsJoinToSocialNetWork;
        public static bool IsOpenProfitSharing;
        /// <summary>
        /// Starts as the running version; LoadStorageSettings replaces it with the stored value,
        /// and the update reader replaces it with the value it fetches.
        /// </summary>
        public static string NewVersionNumber = DefaultSettings.CurrentVersionNumber;
        /// <summary>
        /// Null when nothing was stored under PSM.
        /// </summary>
        public static Model.ProfitSharingMember PSM;
        public static MobileServiceClient MobileService = new MobileServiceClient("https://batteryplus.azure-mobile.example/", "YOUR_MOBILE_SERVICE_APPLICATION_KEY");

        public ADViewModel ADList { get; set; }
        /// <summary>
        /// Raised with this App as sender once the ad reader's result has replaced ADList.
        /// </summary>
        public event EventHandler ADsReadCompleted;
        public FreeAppViewModel FreeAppList { get; set; }
        public event EventHandler FreeAppReadCompleted;
        public RateDescriptionViewModel RateDescriptionList { get; set; }
        /// <summary>
        /// Follows DeviceNetworkInformation: set when the settings fetch starts and again on each
        /// availability change.
        /// </summary>
        public bool IsNetworkAvailableWorker { get; set; }

        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        public static PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            UnhandledException += Application_UnhandledException;

            InitializeComponent();

            InitializePhoneApplication();
        }

        /// <summary>
        /// Loading must come first so the count goes up from the stored value (4 stored becomes 5),
        /// and saving at once keeps that count even if the app never reaches Closing. DelayedSend
        /// runs on a new thread, so this handler returns without waiting for it.
        /// </summary>
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            LoadStorageSettings();
            NumberOfStarts++;
            IsFirstStart = true;
            SaveStorageSeetings();
            StartReadSettings();
            AppSettings.ApiKey = "YOUR_ANALYTICS_API_KEY";
            SessionManager.Instance.BeginSession();
            new Thread(UsageReporter.Instance.DelayedSend).Start();
        }

        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // A preserved instance still has its static fields in memory, so only an instance that
            // was not preserved reloads them and starts the fetches again.
            if (!e.IsApplicationInstancePreserved)
            {
                LoadStorageSettings();
                StartReadSettings();
            }
            AppSettings.ApiKey = "YOUR_ANALYTICS_API_KEY";
            SessionManager.Instance.BeginSession();
            new Thread(UsageReporter.Instance.DelayedSend).Start();
        }

        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // Saved here as well as on Closing because a deactivated app can be ended without
            // receiving another event.
            SaveStorageSeetings();
            SessionManager.Instance.PauseSession();
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            SaveStorageSeetings();
            SessionManager.Instance.EndSession();
        }

        #region Storage settings
        /// <summary>
        /// Each missing key falls back to a default: new settings and stats objects, zero starts,
        /// false flags, the running version number, a new rate description list and a null PSM. A
        /// stored value of another type makes its cast throw.
        /// </summary>
        private void LoadStorageSettings()
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            // The static objects are not reassigned; each is handed the stored or new copy through
            // Startup.
            BatterySettings.Startup(settings.Contains("BatterySettings") ? (BatterySetting.Setting)settings["BatterySettings"] : new BatterySetting.Setting());
            BatteryStats.Startup(settings.Contains("BatteryStats") ? (BatteryInfo.Stats)settings["BatteryStats"] : new BatteryInfo.Stats());
            NumberOfStarts = settings.Contains("NumberOfStarts") ? (int)settings["NumberOfStarts"] : 0;
            // Because of &&, a missing key gives false without the value being read.
            IsRate = settings.Contains("IsRate") && (bool)settings["IsRate"];
            IsJoinToSocialNetWork = settings.Contains("IsJoinToSocialNetWork") && (bool)settings["IsJoinToSocialNetWork"];
            IsOpenProfitSharing = settings.Contains("IsOpenProfitSharing") && (bool)settings["IsOpenProfitSharing"];
            NewVersionNumber = settings.Contains("NewVersionNumber") ? (string)settings["NewVersionNumber"] : DefaultSettings.CurrentVersionNumber;
            RateDescriptionList = settings.Contains("RateDescriptionList") ? (RateDescriptionViewModel)settings["RateDescriptionList"] : new RateDescriptionViewModel();
            PSM = settings.Contains("PSM") ? (Model.ProfitSharingMember)settings["PSM"] : null;

            IsPatron = IsPatronLicenseActive();
        }

        /// <summary>
        /// Writes every stored value under the same keys that LoadStorageSettings reads, then Save
        /// writes them to isolated storage. IsPatron and IsFirstStart are left out, and so are the
        /// ad and free app lists, which StartReadSettings fetches again.
        /// </summary>
        public void SaveStorageSeetings()
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            settings["BatterySettings"] = BatterySettings;
            settings["BatteryStats"] = BatteryStats;
            settings["NumberOfStarts"] = NumberOfStarts;
            settings["IsRate"] = IsRate;
            settings["IsJoinToSocialNetWork"] = IsJoinToSocialNetWork;
            settings["IsOpenProfitSharing"] = IsOpenProfitSharing;
            settings["NewVersionNumber"] = NewVersionNumber;
            settings["RateDescriptionList"] = RateDescriptionList;
            settings["PSM"] = PSM;
            settings.Save();
        }

        /// <summary>
        /// A patron owns the Gold, Platinum or Diamond product.
        /// </summary>
        private static bool IsPatronLicenseActive()
        {
            foreach (string product in new[] { "Gold_Durable", "Platinum_Durable", "Diamond_Durable" })
            {
                ProductLicense license;
                // TryGetValue skips a product that is missing from ProductLicenses; the first
                // active product ends the search with true.
                if (CurrentApp.LicenseInformation.ProductLicenses.TryGetValue(product, out license) && license.IsActive)
                    return true;
            }
            return false;
        }
        #endregion

        #region Settings from the server
        private void StartReadSettings()
        {
            // Empty lists are set first, so pages have something to show until the readers replace
            // them.
            ADList = new ADViewModel();
            FreeAppList = new FreeAppViewModel();

            IsNetworkAvailableWorker = DeviceNetworkInformation.IsNetworkAvailable;
            DeviceNetworkInformation.NetworkAvailabilityChanged += (s, e) => IsNetworkAvailableWorker = DeviceNetworkInformation.IsNetworkAvailable;

            UpdateSettingReader updateSettingReader = new UpdateSettingReader();
            // Each handler is attached before its Read call, so a reader that completes at once is
            // not missed. The result arrives as the sender and is cast to the expected type.
            updateSettingReader.ReadCompleted += (s, e) =>
            {
                NewVersionNumber = (string)s;
                Events.OnUpdateSettingsReadCompleted();
            };
            updateSettingReader.Read();

            ADSettingReader adSettingReader = new ADSettingReader();
            adSettingReader.ReadCompleted += (s, e) =>
            {
                ADList = (ADViewModel)s;
                // Checked for null because raising an event that has no subscribers would throw.
                if (ADsReadCompleted != null)
                    ADsReadCompleted(this, EventArgs.Empty);
            };
            adSettingReader.Read();

            FreeAppSettingReader freeAppSettingReader = new FreeAppSettingReader();
            freeAppSettingReader.ReadCompleted += (s, e) =>
            {
                FreeAppList = (FreeAppViewModel)s;
                if (FreeAppReadCompleted != null)
                    FreeAppReadCompleted(this, EventArgs.Empty);
            };
            freeAppSettingReader.Read();

            RateDescriptionSettingReader rateDescriptionSettingReader = new RateDescriptionSettingReader();
            // This result replaces the list without raising any event.
            rateDescriptionSettingReader.ReadCompleted += (s, e) => RateDescriptionList = (RateDescriptionViewModel)s;
            rateDescriptionSettingReader.Read();
        }
        #endregion

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Breaks only under a debugger; otherwise the failure is ignored here.
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Nothing else is done here: e.Handled is not set.
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
