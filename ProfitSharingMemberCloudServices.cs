using Microsoft.WindowsAzure.MobileServices;
using Microsoft.Phone.Info;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using WP8_Battery.Resources;
using WP8_Battery.Model;

namespace WP8_Battery
{
    /// <summary>
    /// Static wrapper over the mobile service table of profit sharing members; each query method
    /// overwrites the shared ProfitSharingMembers collection, so after any call it holds the rows
    /// of the latest query.
    /// </summary>
    class ProfitSharingMemberCloudServices
    {
        /// <summary>
        /// Holds the result of the most recent query; InsertItem appends to it so an inserted row
        /// shows up without querying again.
        /// </summary>
        static MobileServiceCollection<ProfitSharingMember, ProfitSharingMember> ProfitSharingMembers;
        private static IMobileServiceTable<ProfitSharingMember> ProfitSharingMemberTable = App.MobileService.GetTable<ProfitSharingMember>();
        /// <summary>
        /// Inserts remotely first, then adds locally; if InsertAsync throws, the local collection
        /// is left unchanged and the exception goes to the caller.
        /// </summary>
        static async System.Threading.Tasks.Task InsertItem(ProfitSharingMember Item)
        {
            await ProfitSharingMemberTable.InsertAsync(Item);
            ProfitSharingMembers.Add(Item);
        }

        public static async System.Threading.Tasks.Task<ProfitSharingMember> LoadProfitSharingMembersFromCloud()
        {
            byte[] deviceIDAsByteArray = (byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId");
            // The device id bytes are Base64-encoded so they can be compared with the string UDID
            // column.
            string DeviceIDAsString = Convert.ToBase64String(deviceIDAsByteArray);
            // Any failure of the query, such as no connection, yields null, the same value as "no
            // member found", so callers cannot tell the two apart.
            try
            {
                ProfitSharingMembers = await ProfitSharingMemberTable
                    .Where(todoItem => todoItem.UDID == DeviceIDAsString)
                    .ToCollectionAsync();

            }
            catch
            {
                //check your internet connection
                return null;
            }

            // When several rows match, only the first one returned is used.
            if (ProfitSharingMembers.Count > 0)
            {
                return ProfitSharingMembers[0];
            }
            return null;
        }
        /// <summary>
        /// Same lookup as the parameterless overload, but the caller supplies the device id string,
        /// and a row must match both it and the profit sharing code.
        /// </summary>
        public static async System.Threading.Tasks.Task<ProfitSharingMember> LoadProfitSharingMembersFromCloud(string mDeviceUniqueId, string mProfitSharingCode)
        {
            try
            {
                ProfitSharingMembers = await ProfitSharingMemberTable
                    .Where(todoItem => todoItem.UDID == mDeviceUniqueId
                        && todoItem.ProfitSharingCode == mProfitSharingCode)
                    .ToCollectionAsync();

            }
            catch
            {
                //check your internet connection
                return null;
            }

            if (ProfitSharingMembers.Count > 0)
            {
                return ProfitSharingMembers[0];
            }
            return null;
        }

        /// <summary>
        /// Inserts the member when no row exists for this device, otherwise updates it; returns
        /// false on any failed query, insert or update.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> UpdateProfitSharingMember(ProfitSharingMember mMember)
        {
            //check profit sharing member counter exist
            byte[] deviceIDAsByteArray = (byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId");
            string DeviceIDAsString = Convert.ToBase64String(deviceIDAsByteArray);
            try
            {
                ProfitSharingMembers = await ProfitSharingMemberTable
                    .Where(todoItem => todoItem.UDID == DeviceIDAsString)
                    .ToCollectionAsync();

            }
            catch (Exception exc)
            {
                //check your internet connection
                return false;
            }
            // An empty result means this device has no row yet, so mMember is inserted instead of
            // updated.
            if (ProfitSharingMembers.Count == 0)
            {
                //create default object
                try
                {
                    await InsertItem(mMember);
                }
                catch
                {
                    return false;
                }
                return true;
            }
            try
            {

                // The update depends on mMember carrying the identity of the stored row; the rows
                // found by the device query are not passed here.
                await ProfitSharingMemberTable.UpdateAsync(mMember);

            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike UpdateProfitSharingMember, a missing row for this Id is reported as failure and
        /// never leads to an insert.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> UpdateProfitSharingMemberByID(ProfitSharingMember mMember)
        {
            //check profit sharing member counter exist
            try
            {
                ProfitSharingMembers = await ProfitSharingMemberTable
                    .Where(todoItem => todoItem.Id == mMember.Id)
                    .ToCollectionAsync();

            }
            catch (Exception exc)
            {
                //check your internet connection
                return false;
            }
            if (ProfitSharingMembers.Count == 0)
            {
                //update fail
                return false;
            }
            try
            {

                await ProfitSharingMemberTable.UpdateAsync(mMember);

            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only when at least one member already has this code; returns false when
        /// none has it and when the query fails, the latter after showing a network error message
        /// box.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> CheckProfitSharingCodeIsAvailable(string ProfitSharingCode)
        {
            try
            {
                ProfitSharingMembers = await ProfitSharingMemberTable
                    .Where(todoItem => todoItem.ProfitSharingCode == ProfitSharingCode)
                    .ToCollectionAsync();

            }
            catch (Exception exc)
            {
                //check your internet connection
                MessageBox.Show(AppResources.ProfitSharingRegistrationFailedNetworkMessage, AppResources.ProfitSharingRegistrationFailedNetworkTitle, MessageBoxButton.OK);
                return false;
            }
            // For example, when no stored member has the given code, the result is false.
            if (ProfitSharingMembers.Count == 0)
            {
                return false;
            }
            return true;
        }
    }
}
