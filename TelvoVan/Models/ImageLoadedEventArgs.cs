/*
 * Event data keeping the given byte array's reference, not a copy.
 */
using System;

namespace TelvoVan.Models
{
	public class ImageLoadedEventArgs : EventArgs
	{
		public Byte[] ImageData { get; private set; }

		public ImageLoadedEventArgs(Byte[] imageData)
		{
			ImageData = imageData;
		}
	}
}
