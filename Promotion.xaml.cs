/*
 * Shows a promotion page for one app picked at random from the app-wide free-app list, and lets
 * the user open that app, go back, or quit the application. The constructor first sets the
 * culture-specific text. It then wires the buttons and a touch on the icon, and calls LoadApp,
 * which stores the picked entry's AppID in a field. Both the Go button and touching the icon call
 * GotoApp, which reads that field to choose between the web browser and the store detail page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace WP8_Battery
{
    public partial class Promotion : PhoneApplicationPage
    {
        /// <summary>
        /// Identifier of the promoted app, set by LoadApp; GotoApp treats it either as a web
        /// address or as a store content identifier.
        /// </summary>
        string AppID;

        // 构造函数
        public Promotion()
        {
            InitializeComponent();
            SetLocalization();

            Button_Cancel.Click += new RoutedEventHandler(Button_Cancel_Click);
            Button_Exit.Click += new RoutedEventHandler(Button_Exit_Click);
            Button_GotoApp.Click += new RoutedEventHandler(Button_GotoApp_Click);
            // Touching the icon starts the same navigation as the Go button, reacting as soon as a
            // manipulation begins rather than when a tap completes.
            Image_PromAppIcon.ManipulationStarted += new EventHandler<ManipulationStartedEventArgs>(Image_PromAppIcon_ManipulationStarted);

            LoadApp();
        }

        private void Image_PromAppIcon_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            GotoApp();
        }

        private void LoadApp()
        {
            Custom.FreeApps.FreeAppViewModel listFreeApp = (Application.Current as App).FreeAppList;

            // Random.Next's upper bound is exclusive, so with five entries the index runs from 0
            // to 4; the list needs at least one entry for the lookup below to succeed.
            int mLuckApp = RandomHelper._rnd.Next(0, listFreeApp.FreeApp.Count);

            Custom.FreeApps.FreeAppModel mFreeApp = listFreeApp.FreeApp[mLuckApp];

            AppID = mFreeApp.AppID;

            // Image bytes already held in the model are used first; otherwise the image is loaded
            // from AppImageUri, which may be relative or absolute.
            if (mFreeApp.AppImage != null)
            {
                Image_PromAppIcon.Source = HelperLibrary.BitmapImageSerialization.ByteArraytoBitmap(mFreeApp.AppImage);
            }
            else
            {
                Image_PromAppIcon.Source = new BitmapImage(new Uri(mFreeApp.AppImageUri, UriKind.RelativeOrAbsolute));
            }
        }

        private void Button_GotoApp_Click(object sender, RoutedEventArgs e)
        {
            GotoApp();
        }

        private void GotoApp()
        {
            if (AppID != "")
            {
                // Matches http, HTTP or Http anywhere in AppID, so an https address also matches;
                // such an ID opens in the web browser, and anything else is passed to the store as
                // an app identifier.
                string pattern = @"http|HTTP|Http";
                System.Text.RegularExpressions.Regex r = new
                    System.Text.RegularExpressions.Regex(pattern);
                System.Text.RegularExpressions.Match m = r.Match(AppID);
                if (m.Success)
                {
                    WebBrowserTask TaskOpenUri = new WebBrowserTask() { Uri = new System.Uri(AppID) };
                    TaskOpenUri.Show();
                }
                else
                {
                    MarketplaceDetailTask mMarketplaceDetailTask =
                        new MarketplaceDetailTask()
                        {
                            ContentType = MarketplaceContentType.Applications,
                            ContentIdentifier = AppID

                        };

                    mMarketplaceDetailTask.Show();
                }

            }
        }

        private void Button_Exit_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current as App).SaveStorageSeetings();
            // Settings are saved first because the application ends with this call.
            Application.Current.Terminate();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }

        private void SetLocalization()
        {
            // Only Simplified Chinese swaps the text blocks; for every other culture the
            // visibility defined in the page markup is kept.
            if (HelperLibrary.UICultureHelper.GetUICulture() == HelperLibrary.UICultureType.SimplifiedChinese)
            {
                TextBlock_Msg_zhcn.Visibility = Visibility.Visible;
                TextBlock_Quit_zhcn.Visibility = Visibility.Visible;

                TextBlock_Msg_enus.Visibility = Visibility.Collapsed;
                TextBlock_Quit_enus.Visibility = Visibility.Collapsed;
            }
        }
    }
}
