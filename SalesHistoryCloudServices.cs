/*
 * Records and removes rows in an Azure Mobile Services sales-history table that pair a
 * salesperson's profit-sharing code with a customer's code. UpdateSalesHistory inserts a row only
 * when the customer code passes the member check and has no sales record yet. DelSalesHistory
 * deletes the first row matching both codes. Both query methods overwrite the shared static
 * SalesHistorys collection, which the insert and delete helpers then update to mirror the server.
 */
using Microsoft.WindowsAzure.MobileServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using WP8_Battery.Model;
using WP8_Battery.Resources;

namespace WP8_Battery
{
    class SalesHistoryCloudServices
    {
        // Define a member variable for storing the mobile service object. 
        static IMobileServiceTable<SalesHistory> SalesHistoryTable = App.MobileService.GetTable<SalesHistory>();

        /// <summary>
        /// Holds the result of the most recent query; InsertItem and DelItem expect a query to have
        /// filled it first.
        /// </summary>
        static MobileServiceCollection<SalesHistory, SalesHistory> SalesHistorys;

        private static async Task InsertItem(SalesHistory Item)
        {
            await SalesHistoryTable.InsertAsync(Item);
            // Reached only after the server insert succeeds, because an exception from InsertAsync
            // skips this line.
            SalesHistorys.Add(Item);
        }
        private static async Task DelItem(SalesHistory Item)
        {
            await SalesHistoryTable.DeleteAsync(Item);
            SalesHistorys.Remove(Item);
        }

        public static void LoadSalesHistorysFromCloud()
        {
        }

        public static async Task<Boolean> UpdateSalesHistory(String mSalesPersonProfitSharingCode, String mCustomerProfitSharingCode)
        {
            bool codeIsAvailable = await ProfitSharingMemberCloudServices.CheckProfitSharingCodeIsAvailable(mCustomerProfitSharingCode);
            // Both conditions must hold: for example, an available code that already has a sales
            // record fails here and shows the repeat message.
            if (
                    codeIsAvailable
                    &&
                    !await CheckCustomerProfitSharingCodeIsAvailable(mCustomerProfitSharingCode)
                )
            {
                var mSalesHistory = new SalesHistory { CustomerProfitSharingCode = mCustomerProfitSharingCode, SalesPersonProfitSharingCode = mSalesPersonProfitSharingCode, SaleTime = DateTime.UtcNow };
                try
                {
                    await InsertItem(mSalesHistory);
                }
                catch (Exception)
                {
                    MessageBox.Show(AppResources.ProfitSharingRegistrationFailedNetworkMessage, AppResources.ProfitSharingRegistrationFailedNetworkTitle, MessageBoxButton.OK);
                    return false;
                }
                return true;
            }

            else
            {
                // True here means a record already exists, or that the lookup failed; in that case
                // the network message has already been shown before this one.
                if (codeIsAvailable)
                    MessageBox.Show(AppResources.ProfitSharingRegistrationFailedRepeatMessage, AppResources.ProfitSharingRegistrationFailedRepeatTitle, MessageBoxButton.OK);
                else
                    MessageBox.Show(AppResources.ProfitSharingRegistrationFailedMessage, AppResources.ProfitSharingRegistrationFailedTitle, MessageBoxButton.OK);

                return false;
            }
        }

        public static async Task<Boolean> DelSalesHistory(String mSalesPersonProfitSharingCode, String mCustomerProfitSharingCode)
        {
            try
            {
                // Both codes must match, and only the first matching row is deleted below.
                SalesHistorys = await SalesHistoryTable.Where(todoItem => (todoItem.CustomerProfitSharingCode == mCustomerProfitSharingCode && todoItem.SalesPersonProfitSharingCode == mSalesPersonProfitSharingCode)).ToCollectionAsync();
            }
            catch (Exception)
            {
                return false;
            }
            if (SalesHistorys.Count != 0)
            {
                try
                {
                    await DelItem(SalesHistorys[0]);
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
            else
            {
                // No matching row gives the same false result as a network failure.
                return false;
            }
        }

        static private async Task<Boolean> CheckCustomerProfitSharingCodeIsAvailable(String CustomerProfitSharingCode)
        {
            try
            {
                SalesHistorys = await SalesHistoryTable.Where(todoItem => todoItem.CustomerProfitSharingCode == CustomerProfitSharingCode).ToCollectionAsync();
            }
            catch (Exception)
            {
                //check your internet connection: not knowing whether the code is registered, register nothing
                MessageBox.Show(AppResources.ProfitSharingRegistrationFailedNetworkMessage, AppResources.ProfitSharingRegistrationFailedNetworkTitle, MessageBoxButton.OK);
                // Returning true on failure makes UpdateSalesHistory treat the code as already
                // registered, so nothing is inserted.
                return true;
            }
            if (SalesHistorys.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
