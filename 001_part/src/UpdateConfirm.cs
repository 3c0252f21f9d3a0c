using System;
using System.Threading;

namespace BatteryUtility
{
	public class UpdateConfirm
	{
		private static EventHandler _hasNewUpdate;
		public static event EventHandler HasNewUpdate
	  {
	     add {
	    	 EventHandler handler = _hasNewUpdate;
	    	 EventHandler newHandler;
	         do {
	             newHandler = handler;
	             EventHandler updated = (EventHandler)Delegate.Combine(newHandler, value);
	             handler = Interlocked.CompareExchange(ref _hasNewUpdate, updated, newHandler);
	         } while (handler != newHandler);
	     }
	     remove {
	    	 EventHandler handler = _hasNewUpdate;
	    	 EventHandler newHandler;
	         do {
	             newHandler = handler;
	             EventHandler updated = (EventHandler)Delegate.Remove(newHandler, value);
	             handler = Interlocked.CompareExchange(ref _hasNewUpdate, updated, newHandler);
	         }
	         while (handler != newHandler);
	  	 }
	  }
		private static void OnHasNewUpdate()
		{
			if (_hasNewUpdate != null)
			{
					_hasNewUpdate(null, EventArgs.Empty);
			}
		}
		
		public static void CheckUpdateFormServer (string mNewVersionNumber)
		{
			try {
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
