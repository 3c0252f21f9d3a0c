/*
 * Keeps one ControlSettings object as XML in the application's isolated storage and gathers device
 * and environment data into an InstallationInfo. GetSettings reads the stored file. When that file
 * is missing or cannot be deserialized, CreateSettings builds new settings with a random
 * InstallationId and tries to store them through SaveSettings. GetInstallationInfo fills its
 * result step by step and swallows any exception, so a caller may get a partly filled object.
 * SetNetworkInterfaceType adds the connection type as a separate call.
 */
using Microsoft.Phone.Info;
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;

namespace TelvoVan.Models
{
    internal static class SettingsManager
    {
        public static ControlSettings GetSettings()
        {
            var storage = IsolatedStorageFile.GetUserStoreForApplication();
            ControlSettings toReturn;
            // With no file yet, the first call creates and stores a new installation id.
            if (!storage.FileExists("_TelvoVan\\settings.xml"))
            {
                toReturn = CreateSettings();
            }
            else
            {
                // A file that fails to deserialize is treated like a missing one: new settings
                // with a new id are created and written over it.
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ControlSettings));
                    using (IsolatedStorageFileStream iSOstream = new IsolatedStorageFileStream("_TelvoVan\\settings.xml", FileMode.Open, storage))
                    {
                        toReturn = (ControlSettings)serializer.Deserialize(iSOstream);
                        iSOstream.Close();
                    }
                }
                catch { toReturn = CreateSettings(); }

            }
            return toReturn;
        }

        private static ControlSettings CreateSettings()
        {
            ControlSettings settings = new ControlSettings();

            settings.InstallationId = Guid.NewGuid();

            // A failed save is swallowed, so the caller still gets usable settings, but with no
            // file written a later GetSettings call generates a different id.
            try
            {
                SaveSettings(settings);
            }
            catch
            {
            }
            return settings;
        }

        public static void SaveSettings(ControlSettings settings)
        {
            var storage = IsolatedStorageFile.GetUserStoreForApplication();
            // The directory has to exist before a file stream can be opened inside it.
            if (!storage.DirectoryExists("_TelvoVan"))
            {
                storage.CreateDirectory("_TelvoVan");
            }
            XmlSerializer serializer = new XmlSerializer(typeof(ControlSettings));
            // FileMode.Create replaces any existing file, so the stored XML reflects only the
            // latest save.
            using (IsolatedStorageFileStream iSOstream = new IsolatedStorageFileStream("_TelvoVan\\settings.xml", FileMode.Create, storage))
            {
                serializer.Serialize(iSOstream, settings);
                iSOstream.Close();
            }
        }

        public static InstallationInfo GetInstallationInfo(string appId, string installationId, string devPlatform, string controlVersion)
        {
            var ii = new InstallationInfo();

            try
            {


                ii.HostAppId = appId;
                ii.InstallationId = installationId;
                ii.ControlVersion = controlVersion;

                ii.DeviceManufacturer = DeviceStatus.DeviceManufacturer;
                ii.DeviceName = DeviceStatus.DeviceName;
                ii.DeviceFirmwareVersion = DeviceStatus.DeviceFirmwareVersion;
                ii.DeviceHardwareVersion = DeviceStatus.DeviceHardwareVersion;
                ii.OSPlatform = Environment.OSVersion.Platform.ToString();
                ii.OSVersion = Environment.OSVersion.Version.ToString();

                ii.DevPlatform = devPlatform;
                ii.Culture = System.Globalization.CultureInfo.CurrentCulture.Name;
                ii.UICulture = System.Globalization.CultureInfo.CurrentUICulture.Name;
                ii.MobileOperator = Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.CellularMobileOperator;

                ii.ScaleFactor = System.Windows.Application.Current.Host.Content.ScaleFactor;

                object physicalScreenResolution;
                if (Microsoft.Phone.Info.DeviceExtendedProperties.TryGetValue("PhysicalScreenResolution", out physicalScreenResolution))
                {
                    // The boxed value is unboxed as a Size, and its fractional parts are truncated
                    // to ints.
                    var size = (System.Windows.Size)physicalScreenResolution;
                    ii.ScreenWidth = (int)size.Width;
                    ii.ScreenHeight = (int)size.Height;
                }

                object dpiObj;
                if (Microsoft.Phone.Info.DeviceExtendedProperties.TryGetValue("RawDpiX", out dpiObj))
                {
                    ii.DPI = (double)dpiObj;
                    // A non-positive reading is stored as -1, which the diagonal condition below
                    // excludes.
                    ii.DPI = (ii.DPI > 0) ? ii.DPI : -1;
                }

                if (ii.ScreenHeight.HasValue && ii.ScreenWidth.HasValue && ii.DPI.HasValue && ii.DPI > 0)
                {
                    // Pixels divided by dots per inch give inches, so this is the physical
                    // diagonal; for example, 768 x 1280 at 320 DPI gives 2.4 and 4, and sqrt(5.76
                    // + 16) ≈ 4.66.
                    ii.ScreenDiagonal = Math.Sqrt(Math.Pow(ii.ScreenWidth.Value / ii.DPI.Value, 2) + Math.Pow(ii.ScreenHeight.Value / ii.DPI.Value, 2));
                }
            }
            catch
            {
                //never break anything
            }
            return ii;
        }


        public static void SetNetworkInterfaceType(InstallationInfo installationInfo)
        {
            installationInfo.ConnectionType = Microsoft.Phone.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType.ToString();
        }
    }
}
