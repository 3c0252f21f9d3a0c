/*
 * Decides whether a server version string is newer than the local one, and fires the static
 * HasNewUpdate event if it is.
 */
using System;

namespace BatteryUtility
{
	public class UpdateConfirm
	{
		public static event EventHandler HasNewUpdate;
		private static void OnHasNewUpdate()
		{
			if (HasNewUpdate != null)
			{
					HasNewUpdate(null, EventArgs.Empty);
			}
		}
		
		public static void CheckUpdateFormServer (string mNewVersionNumber)
		{
			try {
				// Dots are removed before parsing, so "1.2" becomes 12; input that fails to parse
				// is swallowed and no event fires.
				int mTempServer = int.Parse (mNewVersionNumber.Replace (".", ""));
				int mTempMe = int.Parse (BatteryConfig.DefaultSettings.CurrentVersionNumber.Replace (".", ""));
				if (mTempServer > mTempMe) {
					OnHasNewUpdate ();
				}
				
			} catch (System.Exception) {
			}  
		}
	}
}
