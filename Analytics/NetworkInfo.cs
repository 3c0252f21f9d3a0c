using Microsoft.Phone.Net.NetworkInformation;

namespace Analytics
{
	internal class NetworkInfo
	{
		public NetworkInfo()
		{
		}

		/// <summary>
		/// Default implementation for determining the connectivity capabilities of the system.
		/// </summary>
		/// <returns></returns>
		public static ConnectionType GetNetworkStatus()
		{
			Logger.Log(StringLookup.GetString(2574));

			switch (NetworkInterface.NetworkInterfaceType)
			{
				case NetworkInterfaceType.None:
					return ConnectionType.Zero;

				case NetworkInterfaceType.Unknown:
					return ConnectionType.NegativeOne;

				case NetworkInterfaceType.MobileBroadbandCdma:
				case NetworkInterfaceType.MobileBroadbandGsm:
					return ConnectionType.Three;

				case NetworkInterfaceType.Wireless80211:
					return ConnectionType.Two;

				// Any other interface type counts as connected only if the general availability
				// check says so.
				default:

					// for other network types, report whether any network is available at all.
					if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
						return ConnectionType.One;

					break;
			}

			return ConnectionType.Zero;
		}
	}
}
