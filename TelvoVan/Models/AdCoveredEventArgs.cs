/*
 * Event data carrying one FrameworkElement, which the constructor stores as given, with no null
 * check.
 */
using System;
using System.Windows;

namespace TelvoVan.Models
{
	public class AdCoveredEventArgs : EventArgs
	{
		public FrameworkElement CulpritElement { get; private set; }

		public AdCoveredEventArgs(FrameworkElement culpritElement)
		{
			CulpritElement = culpritElement;
		}
	}
}
