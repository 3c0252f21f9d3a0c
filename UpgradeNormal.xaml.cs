/*
 * Store page where the user buys one of three durable in-app products or rates the app. On
 * construction the price of each product is fetched from the store listing and shown on its
 * button, and the buttons stay disabled until that succeeds. A purchase re-reads that product's
 * listing, requests the purchase, then checks the product license. An active license leads to
 * SetPatron, which marks the user as a patron, starts profit-sharing member creation and confirms
 * success after a one-second storyboard. Under Simplified Chinese a purchase-tips panel replaces
 * the content and the page stays open instead of going back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;
using Windows.ApplicationModel.Store;
using WP8_Battery.Model;
using WP8_Battery.Resources;

namespace WP8_Battery
{
    public partial class UpgradeNormal : PhoneApplicationPage
    {
        // 构造函数
        public UpgradeNormal()
        {
            InitializeComponent();

            // Called before the click handlers are wired; the async method runs synchronously up
            // to its first await, so the buttons are already disabled when the constructor
            // returns.
            LoadInAppProduct();

            Button_Rate.Click += new RoutedEventHandler(Button_Rate_Click);
            Button_BuyDiamond.Click += new RoutedEventHandler(Button_BuyDiamond_Click);
            Button_BuyGold.Click += new RoutedEventHandler(Button_BuyGold_Click);
            Button_BuyPlatinum.Click += new RoutedEventHandler(Button_BuyPlatinum_Click);
            Button_Back.Click += new RoutedEventHandler(Button_Back_Click);

        }

        private void Button_Back_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }

        private void Button_BuyPlatinum_Click(object sender, RoutedEventArgs e)
        {
            BuyInAppProduct(InAppProductType.Platinum_Durable);
        }

        private void Button_BuyGold_Click(object sender, RoutedEventArgs e)
        {
            BuyInAppProduct(InAppProductType.Gold_Durable);
        }

        private void Button_BuyDiamond_Click(object sender, RoutedEventArgs e)
        {
            BuyInAppProduct(InAppProductType.Diamond_Durable);
        }

        async void LoadInAppProduct()
        {
            try
            {

                Button_BuyDiamond.IsEnabled = false;
                Button_BuyPlatinum.IsEnabled = false;
                Button_BuyGold.IsEnabled = false;

                ListingInformation mListingInformation;

                mListingInformation = await CurrentApp.LoadListingInformationAsync();

                // Listings are keyed by the enum member's name, so each InAppProductType name must
                // match a product ID in the store; a missing key throws and falls into the catch,
                // which leaves all three buttons disabled.
                Button_BuyDiamond.Content = mListingInformation.ProductListings[InAppProductType.Diamond_Durable.ToString()].FormattedPrice;
                Button_BuyPlatinum.Content = mListingInformation.ProductListings[InAppProductType.Platinum_Durable.ToString()].FormattedPrice;
                Button_BuyGold.Content = mListingInformation.ProductListings[InAppProductType.Gold_Durable.ToString()].FormattedPrice;

                Button_BuyDiamond.IsEnabled = true;
                Button_BuyPlatinum.IsEnabled = true;
                Button_BuyGold.IsEnabled = true;

            }
            catch (Exception)
            {
                Button_BuyDiamond.IsEnabled = false;
                Button_BuyPlatinum.IsEnabled = false;
                Button_BuyGold.IsEnabled = false;
            }
        }

        async void BuyInAppProduct(InAppProductType mInAppProductKey)
        {
            try
            {
                ListingInformation mListingInformation;

                // Fetches only the requested product, again keyed by the enum name, for example
                // Gold_Durable.
                mListingInformation = await CurrentApp.LoadListingInformationByProductIdsAsync(new[] { mInAppProductKey.ToString() });

                ProductListing listingInformation = null;
                if (!mListingInformation.ProductListings.TryGetValue(mInAppProductKey.ToString(), out listingInformation))
                {
                    MessageBox.Show(AppResources.IAPErrorMessage, AppResources.IAPErrorTitle, MessageBoxButton.OK);
                    return;
                }

                // The second argument, false, requests no receipt string; success is judged
                // afterwards from the product license rather than from this call.
                await CurrentApp.RequestProductPurchaseAsync(listingInformation.ProductId, false);

                // Under Simplified Chinese the content is replaced by the purchase-tips panel once
                // the purchase request returns, before the license is checked.
                if (HelperLibrary.UICultureHelper.GetUICulture() == HelperLibrary.UICultureType.SimplifiedChinese)
                {
                    Grid_PurchaseTips.Visibility = Visibility.Visible;
                    Grid_Content.Visibility = Visibility.Collapsed;
                }

                ProductLicense mProductLicense = null;
                // Only a license that exists for this product and is active makes the user a
                // patron.
                if (CurrentApp.LicenseInformation.ProductLicenses.TryGetValue(mInAppProductKey.ToString(), out mProductLicense) && mProductLicense.IsActive)
                {
                    SetPatron();
                }

            }
            catch (Exception)
            {
                // Every exception from the listing or purchase calls leads to this same message.
                MessageBox.Show(AppResources.IAPErrorNetworkMessage, AppResources.IAPErrorNetworkTitle,
                                               MessageBoxButton.OK);
            }
        }

        void Button_Rate_Click(object sender, RoutedEventArgs e)
        {
            // Opens the store's review page for this app.
            Microsoft.Phone.Tasks.MarketplaceReviewTask mRating = new Microsoft.Phone.Tasks.MarketplaceReviewTask();
            mRating.Show();
        }

        private void SetPatron()
        {
            App.IsPatron = true;
            App.BatterySettings.IsFreeAppsPromoOpened = false;
            // Not awaited; the member is created in the background and its result arrives through
            // the Events notifications.
            SalesMember.CreateNewProfitSharingMember();
                      
            // An empty storyboard with a one-second duration serves as a timer, so the success
            // message appears one second after the purchase is confirmed.
            Storyboard mCreateSuccess = new Storyboard();
            mCreateSuccess.Duration = new Duration(TimeSpan.FromSeconds(1));

            mCreateSuccess.Completed += (s, e) =>
            {       
                MessageBoxResult mResult = MessageBox.Show(AppResources.IAPSuccessMessage, AppResources.IAPSuccessTitle, MessageBoxButton.OK);

                // Going back happens only for cultures other than Simplified Chinese; under
                // Simplified Chinese the page stays on the purchase-tips panel shown in
                // BuyInAppProduct.
                if (mResult == MessageBoxResult.OK && HelperLibrary.UICultureHelper.GetUICulture()!=HelperLibrary.UICultureType.SimplifiedChinese)
                {
                    NavigationService.GoBack();
                }

            };

            mCreateSuccess.Begin();
        }

        private void SetLocalization()
        {
        }
    }

}
