/*
 * Event data holding one Exception, set only by its constructor, null included.
 */
using System;

namespace TelvoVan
{
	public class AdLoadingErrorEventArgs : EventArgs
	{
		public Exception Error { get; private set; }

		public AdLoadingErrorEventArgs(Exception error)
		{
			Error = error;
		}
	}
}
