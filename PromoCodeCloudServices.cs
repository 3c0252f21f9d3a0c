/*
 * Checks promo codes against a cloud table and marks them as redeemed. Each public method queries
 * the rows whose code text matches, stores the results in one shared static collection, and then
 * reads that collection. Availability needs any match. The used check also requires IsUsed. The
 * update stamps the first match with time, device and culture, then sends it back to the server.
 * Mobile service query errors come back as false, not as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.Phone.Info;
using System.Threading.Tasks;
using System.Windows;
using WP8_Battery.Model;
using HelperLibrary;

namespace WP8_Battery
{
    class PromoCodeCloudServices
    {

        /// <summary>
        /// The table handle comes from App.MobileService and is created once, when the class is
        /// first used.
        /// </summary>
        private static IMobileServiceTable<PromoCodeModel> PromoCodeTable = App.MobileService.GetTable<PromoCodeModel>();
        /// <summary>
        /// Holds the result of the most recent query. Each public method replaces it, and
        /// InsertItem and DelItem change whichever result set is stored here.
        /// </summary>
        private static MobileServiceCollection<PromoCodeModel, PromoCodeModel> PromoCodeCollection;


        /// <summary>
        /// The item is added to the local collection only after the server insert has finished.
        /// </summary>
        private static async void InsertItem(PromoCodeModel Item)
        {
            await PromoCodeTable.InsertAsync(Item);

            PromoCodeCollection.Add(Item);
        }

        private static async void DelItem(PromoCodeModel Item)
        {
            await PromoCodeTable.DeleteAsync(Item);
            PromoCodeCollection.Remove(Item); 
        }



        public static async Task<bool> UpdatePromoCodeIsUsed(string mPromoCode)
        {
            try
            {
                // Matches on the exact code text. An empty result means the code is unknown.
                PromoCodeCollection =
                await PromoCodeTable
                    .Where(Item => Item.PromoCode == mPromoCode)
                    .ToCollectionAsync();
            }
            catch (MobileServiceInvalidOperationException e)
            {

                // A service error gives the same false as an unknown code, so callers cannot tell
                // the two apart.
                return false;
            }
            

            if (PromoCodeCollection.Count == 0)
            {

                return false;
            }
            else
            {
                try
                {
                    // Only the first match is stamped; any duplicate rows with the same code stay
                    // unchanged.
                    PromoCodeCollection[0].UsedTime = DateTime.UtcNow;
                    // The device id bytes are Base64-encoded so they can be stored as text.
                    PromoCodeCollection[0].UDID = Convert.ToBase64String((byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId"));
                    PromoCodeCollection[0].IsUsed = true;
                    PromoCodeCollection[0].CurrentCulture = System.Threading.Thread.CurrentThread.CurrentCulture.EnglishName;
                    await PromoCodeTable.UpdateAsync(PromoCodeCollection[0]);

                    return true;
                }
                catch
                {
                    // A failure reading the device id or updating the server returns false. Fields
                    // set before the failure stay changed locally.
                    return false;
                }
                
            }
        }

        public static async Task<bool> CheckPromoCodeIsAvailable(string mPromoCode)
        {
            try
            {
                PromoCodeCollection =
                await PromoCodeTable
                    .Where(Item => Item.PromoCode == mPromoCode)
                    .ToCollectionAsync();
            }
            catch (MobileServiceInvalidOperationException e)
            {

                return false;
            }
            

            if (PromoCodeCollection.Count == 0)
            {

                return false;
            }
            else
            {
                return true;
            }
        }

        public static async Task<bool> CheckPromoCodeIsUsed(string mPromoCode)
        {
            try
            {
                // Filtering on IsUsed happens in the server query, so true means at least one
                // matching row is already marked used.
                PromoCodeCollection =
                await PromoCodeTable
                    .Where(Item => Item.PromoCode == mPromoCode && Item.IsUsed == true)
                    .ToCollectionAsync();
            }
            catch (MobileServiceInvalidOperationException e)
            {

                return false;
            }


            if (PromoCodeCollection.Count == 0)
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
