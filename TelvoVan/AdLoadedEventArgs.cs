using System;

namespace TelvoVan
{
	public class AdLoadedEventArgs : EventArgs
	{
		/// <summary>
		/// The loaded ad for Text Ad types.
		/// </summary>
		public Models.TextAdInfo NewAd { get; private set; }

		/// <summary>
		/// NewAd is set only here; handlers can read it but not replace it.
		/// </summary>
		public AdLoadedEventArgs(Models.TextAdInfo newAd)
		{
			NewAd = newAd;
		}
	}
}
