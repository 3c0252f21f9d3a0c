using System;

namespace TelvoVan
{
	public class AdClickEventArgs : EventArgs
	{
		/// <summary>
		/// The clicked ad.
		/// </summary>
		public Models.TextAdInfo Ad { get; private set; }

		/// <summary>
		/// Stored exactly as passed, with no null check, so Ad may be null.
		/// </summary>
		public AdClickEventArgs(Models.TextAdInfo ad)
		{
			Ad = ad;
		}
	}
}
