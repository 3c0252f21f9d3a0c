/*
 * Holds process-wide static state that InitializeGlobals fills once. It must run before DataAccess
 * sends requests, because it builds userAgent from the device manufacturer and name. It also
 * creates the shared Settings instance and makes sure the SOMA folder exists in isolated storage.
 * Dispose relies on mySettings having been set here.
 */
using System;
using System.IO.IsolatedStorage;
using System.Reflection;
using Microsoft.Phone.Info;

namespace SOMAWP8
{
    public class Globals
    {
		public static string HttpUrl = "http://adserver.example/oapi/reqAd.jsp";
		public static string MyFullName;
 		public static string appPath = "SOMA";
		internal static Settings mySettings;

		public static int adImageCount = 0;
		public static int htmlFileCount = 0;

		public static string DeviceManufacturer;
		public static string DeviceName;
		public static string DeviceFirmwareVersion;
		public static string DeviceHardwareVersion;
		public static string AnonymousUserId;

		public static string userAgent;
		public static string client;

		public static string version;
	
		public static void InitializeGlobals(SomaAd somaAd)
		{
			Globals.mySettings = new Settings(somaAd);

			// Setup our Program information
			MyFullName = Assembly.GetExecutingAssembly().FullName;
			int versionX = MyFullName.IndexOf("Version");
			version = MyFullName.Substring(versionX + 8, 14);
			version = MyFullName.Substring(versionX + 8, 1);
			version = version + MyFullName.Substring(versionX + 10, 1) + "0";

			IsolatedStorageFile fileStorage = IsolatedStorageFile.GetUserStoreForApplication();
			// The directory is created only when it is missing, so repeated initialization leaves
			// existing contents untouched.
			if (fileStorage.DirectoryExists(appPath) == false)
			{
				fileStorage.CreateDirectory(appPath);
			}

			DeviceManufacturer = Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("DeviceManufacturer").ToString();
			DeviceName = Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("DeviceName").ToString();
			DeviceFirmwareVersion = Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("DeviceFirmwareVersion").ToString();
			DeviceHardwareVersion = Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("DeviceHardwareVersion").ToString();

			OperatingSystem osInfo = Environment.OSVersion;

			Version osVersion = osInfo.Version;
			osVersion.ToString();

			int osBuild = osVersion.Build;
			osBuild.ToString();

			int osMajor = osVersion.Major;
			osMajor.ToString();

			int osMinor = osVersion.Minor;
			osMinor.ToString();

			int osRevision = osVersion.Revision;
			osRevision.ToString();

			userAgent = "Mozilla/5.0 (compatible; MSIE 10.0; Windows Phone OS 8.0; Trident/6.0; IEMobile/10.0; ARM; Touch; " + DeviceManufacturer + "; " + DeviceName + ")";
			client = "sdkwp8-" + version;

			ErrorLog.Initialize();
		}

		public static void Dispose()
		{
			Globals.mySettings.Close();
		}


	}
}
