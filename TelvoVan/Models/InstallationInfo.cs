/*
 * Internal mutable holder grouping host app, installation, device, OS, culture, network and
 * display details; it has no logic, so each value is whatever a caller assigns.
 */
using System;

namespace TelvoVan.Models {
	internal class InstallationInfo {
		public string HostAppId { get; set; }
		/// <summary>
		/// Held as a string here, unlike the Guid in ControlSettings.
		/// </summary>
		public string InstallationId { get; set; }

		public string ControlVersion { get; set; }
		/// <summary>
		/// Nullable, so an unset value stays distinct from false.
		/// </summary>
		public Boolean? IsTest { get; set; }
		public string DeviceManufacturer { get; set; }
		public string DeviceName { get; set; }

		public string DeviceFirmwareVersion { get; set; }
		public string DeviceHardwareVersion { get; set; }
		public string OSPlatform { get; set; }
		public string OSVersion { get; set; }
		public string DevPlatform { get; set; }

		public string DeviceId { get; set; }
		public string UserId { get; set; }
		public string Culture { get; set; }
		public string UICulture { get; set; }
		public string MobileOperator { get; set; }
		public string ConnectionType { get; set; }
		
		// DisplayInformation
		public int ScaleFactor { get; set; }
		/// <summary>
		/// These display values are nullable and stay null when unset, while ScaleFactor above
		/// defaults to 0.
		/// </summary>
		public int? ScreenWidth { get; set; }
		public int? ScreenHeight { get; set; }
		public double? DPI { get; set; }
		public double? ScreenDiagonal { get; set; }
	}
}
