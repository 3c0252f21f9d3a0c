/*
 * Tells whether Bluetooth is on by searching for paired peers through PeerFinder. A search that
 * finishes means on, the device-not-available HRESULT means off, and any other exception is
 * rethrown to the caller.
 */
using System;
using System.Threading.Tasks;
using Windows.Networking.Proximity;

namespace Battery.Utility
{
    public class BlueTooth
    {
        /// <summary>
        /// Looking for paired devices fails with ERROR_DEVICE_NOT_AVAILABLE when Bluetooth is off.
        /// </summary>
        public static async Task<bool> IsBtPoweredOnAsync()
        {
            // Setting this identity limits the search to devices that are already paired.
            PeerFinder.AlternateIdentities["Bluetooth:Paired"] = "";
            try
            {
                await PeerFinder.FindAllPeersAsync();
                return true;
            }
            catch (Exception exception)
            {
                if (exception.HResult == unchecked((int)0x8007048F))
                {
                    return false;
                }
                throw;
            }
        }
    }
}
