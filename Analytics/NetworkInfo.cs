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
		public static ResultCode GetNetworkStatus()
		{
			Logger.Log(StringLookup.GetString(2574));

			switch (NetworkInterface.NetworkInterfaceType)
			{
				case NetworkInterfaceType.None:
					return ResultCode.Zero;

				case NetworkInterfaceType.Unknown:
					return ResultCode.NegativeOne;

				case NetworkInterfaceType.MobileBroadbandCdma:
				case NetworkInterfaceType.MobileBroadbandGsm:
					return ResultCode.Three;

				case NetworkInterfaceType.Wireless80211:
					return ResultCode.Two;

				default:

					// for other network types, report whether any network is available at all.
					if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
						return ResultCode.One;

					break;
			}

			return ResultCode.Zero;
		}
	}
}
