/*
 * Sells three durable in-app upgrades through the Windows Phone Store and links to the store
 * review page. On construction the page disables the three buy buttons, loads the store listing
 * asynchronously, and sets each button's content to its product's formatted price before enabling
 * them. A buy click passes its product enum to BuyInAppProduct, which requests the purchase and
 * then checks the license. An active license leads to SetPatron, which sets the app-wide patron
 * flag and shows a success message after a one-second delay.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Navigation;
using HelperLibrary;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Windows.Phone.System.Analytics;
using Microsoft.Phone.Shell;
using System.Windows.Threading;
using Windows.Phone.System.Power;
using System.Windows.Media.Animation;
using Windows.ApplicationModel.Store;
using WP8_Battery.Resources;

namespace WP8_Battery
{
    /// <summary>
    /// Each enum name is also used as a store product ID through ToString, so a name must match its
    /// listing ID exactly or the price and license lookups fail.
    /// </summary>
    public enum InAppProductType
    {
        Platinum_Durable,
        Gold_Durable,
        Diamond_Durable,
        PromoCode_Durable_New,
        TestBuy_Consumable
    }

    public partial class Upgrade : PhoneApplicationPage
    {
        
        public Upgrade()
        {
            InitializeComponent();
            // LoadInAppProduct is async void and returns at its first await, so the click handlers
            // below are attached while prices are still loading; the buttons stay disabled until
            // loading ends.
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
        private void Button_Rate_Click(object sender, RoutedEventArgs e)
        {
            // Opens the store's review page for this app.
            Microsoft.Phone.Tasks.MarketplaceReviewTask review = new Microsoft.Phone.Tasks.MarketplaceReviewTask();
            review.Show();
        }

        private async void LoadInAppProduct()
        {
            // The buttons start disabled so no purchase can begin before a price has been shown.
            Button_BuyDiamond.IsEnabled = false;
            Button_BuyPlatinum.IsEnabled = false;
            Button_BuyGold.IsEnabled = false;

            try
            {
                ListingInformation listingInformation = await CurrentApp.LoadListingInformationAsync();
                // The ProductListings indexer throws when a product ID is absent, so one missing
                // product jumps to the catch block and leaves all three buttons disabled,
                // including any whose price was already set.
                Button_BuyDiamond.Content = listingInformation.ProductListings[InAppProductType.Diamond_Durable.ToString()].FormattedPrice;
                Button_BuyPlatinum.Content = listingInformation.ProductListings[InAppProductType.Platinum_Durable.ToString()].FormattedPrice;
                Button_BuyGold.Content = listingInformation.ProductListings[InAppProductType.Gold_Durable.ToString()].FormattedPrice;
                Button_BuyDiamond.IsEnabled = true;
                Button_BuyPlatinum.IsEnabled = true;
                Button_BuyGold.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Button_BuyDiamond.IsEnabled = false;
                Button_BuyPlatinum.IsEnabled = false;
                Button_BuyGold.IsEnabled = false;
            }
        }

        private async void BuyInAppProduct(InAppProductType mInAppProductKey)
        {            
            try
            {
                // Requests the listing for only this one product ID; TryGetValue below covers the
                // case where the store returns no entry for it.
                ListingInformation listingInformation = await CurrentApp.LoadListingInformationByProductIdsAsync(new List<string>() { mInAppProductKey.ToString() });
                ProductListing mProductListing = null;
                if (!listingInformation.ProductListings.TryGetValue(mInAppProductKey.ToString(), out mProductListing))
                {
                    MessageBox.Show(AppResources.IAPErrorMessage, AppResources.IAPErrorTitle, MessageBoxButton.OK);
                    return;
                }
                else
                {
                    // The false argument requests no receipt, so success is judged from the
                    // product license checked below rather than from this call's result.
                    await CurrentApp.RequestProductPurchaseAsync(mProductListing.ProductId, false);

                    // Simplified Chinese users are switched to the purchase tips panel in place of
                    // the page content.
                    if (UICultureHelper.GetUICulture() == UICultureType.SimplifiedChinese)
                    {
                        this.Grid_PurchaseTips.Visibility = Visibility.Visible;
                        this.Grid_Content.Visibility = Visibility.Collapsed;
                    }

                    ProductLicense mProductLicense = null;
                    // A missing or inactive license falls through, and the method ends with no
                    // message.
                    if (CurrentApp.LicenseInformation.ProductLicenses.TryGetValue(mInAppProductKey.ToString(), out mProductLicense))
                    {
                        if (mProductLicense.IsActive)
                        {
                            SetPatron();
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the listing lookup or the purchase is reported with the
                // network error message.
                MessageBox.Show(AppResources.IAPErrorNetworkMessage, AppResources.IAPErrorNetworkTitle, MessageBoxButton.OK);
            }
        }

        private void SetPatron()
        {
            // Sets the app-wide patron flag and turns off the free-apps promo setting.
            App.IsPatron = true;
            App.BatterySettings.IsFreeAppsPromoOpened = false;

            SalesMember.CreateNewProfitSharingMember();

            Storyboard mSb;
            mSb = new Storyboard();
            // The storyboard has no animations; its one-second duration only delays the Completed
            // handler.
            mSb.Duration = new Duration(TimeSpan.FromSeconds(1.0f));
            mSb.Completed +=delegate(object s,EventArgs e){
                            MessageBoxResult m = MessageBox.Show(AppResources.IAPSuccessMessage, AppResources.IAPSuccessTitle, MessageBoxButton.OK);
            // Only an OK result goes further, and Simplified Chinese users stay on this page,
            // where the purchase tips panel is shown.
            if (m == MessageBoxResult.OK)
            {
                if (UICultureHelper.GetUICulture() != UICultureType.SimplifiedChinese)
                {
                    NavigationService.GoBack();//非简体中文用户返回主界面
                }
            }
                          };    
            mSb.Begin();
        }

        void SetLocalization()
        {
        }
    }
}
