// Stand-in of Windows.Networking.Proximity.PeerFinder: looking for paired Bluetooth devices finds none,
// and fails with ERROR_DEVICE_NOT_AVAILABLE (0x8007048F) while the phone's Bluetooth is off, as on the phone.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Windows.Networking.Proximity
{
    public sealed class PeerInformation
    {
        public string DisplayName { get; internal set; }
    }

    public static class PeerFinder
    {
        internal static bool bluetoothOn;

        public static IDictionary<string, string> AlternateIdentities { get; private set; }

        static PeerFinder()
        {
            AlternateIdentities = new Dictionary<string, string>();
        }

        public static Task<IReadOnlyList<PeerInformation>> FindAllPeersAsync()
        {
            return PhoneHost.Phone.Dispatcher.Run<IReadOnlyList<PeerInformation>>(() =>
            {
                if (!bluetoothOn) throw new global::System.Runtime.InteropServices.COMException("Bluetooth is off", unchecked((int)0x8007048F));
                return new List<PeerInformation>();
            });
        }
    }
}
