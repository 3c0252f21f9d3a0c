/*
 * Shows the app-wide list of free apps as a vertical stack of item controls and keeps it current.
 * The constructor takes the list from the App object and builds the items straight away. Once the
 * control is loaded, outside the designer, it also subscribes to the App's FreeAppReadCompleted
 * event, and each time that fires it fetches the list again and rebuilds the items. The page title
 * is replaced only when the UI culture is Simplified Chinese.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using System.Windows.Resources;
using HelperLibrary;

namespace WP8_Battery
{
    public partial class ControlFreeAppPage : UserControl
    {
        Custom.FreeApps.FreeAppViewModel FreeAppList;
        private void SetLocalization()
        {
            if (UICultureHelper.GetUICulture() == UICultureType.SimplifiedChinese)
            {
                this.PageTitle.Text = "更多免费软件";
            }
        }

        public ControlFreeAppPage()
        {
            InitializeComponent();

            this.Loaded += FreeAppPage_Loaded;

            if (FreeAppList == null)
                FreeAppList = (Application.Current as App).FreeAppList;
            LoadFreeApps();
            SetLocalization();
        }
        void LoadFreeApps()
        {
            // Clearing first makes each rebuild replace the items instead of adding a second copy
            // of them.
            this.StackPanel_FreeApps.Children.Clear();

            foreach (Custom.FreeApps.FreeAppModel FreeApp in FreeAppList.FreeApp)
            {
                ControlFreeAppItem FreeAppItem = new ControlFreeAppItem();
                FreeAppItem.TextBlock_Title.Text = FreeApp.AppName;
                FreeAppItem.TextBlock_Des.Text = FreeApp.AppDescription;
                // RelativeOrAbsolute accepts both packaged relative paths and full URIs for the
                // icon.
                FreeAppItem.Image_Icon.Source = new BitmapImage(new Uri(FreeApp.AppImageUri, UriKind.RelativeOrAbsolute));
                FreeAppItem.AppId = FreeApp.AppID;
                // Visibility is set in both branches, so the hot marker always reflects the
                // current model.
                if (FreeApp.IsHot)
                {
                    FreeAppItem.Grid_IsHot.Visibility = Visibility.Visible;
                }
                else
                {
                    FreeAppItem.Grid_IsHot.Visibility = Visibility.Collapsed;
                }
                this.StackPanel_FreeApps.Children.Add(FreeAppItem);
            }
        }
        private void FreeAppPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching before attaching keeps exactly one subscription if Loaded fires more than
            // once, for example when the control is re-added to the visual tree.
            if (!DesignerProperties.IsInDesignTool)
            {
                (Application.Current as App).FreeAppReadCompleted -= ControlFreeAppPage_FreeAppReadCompleted;
                (Application.Current as App).FreeAppReadCompleted += ControlFreeAppPage_FreeAppReadCompleted;
            }
        }
        private void ControlFreeAppPage_FreeAppReadCompleted(object sender, EventArgs e)
        {
            // The list is read from the App again because the App may now hold a different list
            // object than the one cached at construction.
            FreeAppList = (Application.Current as App).FreeAppList;
            LoadFreeApps();
        }
    }
}
