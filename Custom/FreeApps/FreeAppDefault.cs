/*
 * Holds the absolute address from which the free-app settings XML is downloaded.
 */
namespace Custom.FreeApps
{
   public class FreeAppDefault
    {
       public static System.Uri DefaultFreeAppURI = new System.Uri(@"http://freeapps.example/MoblieServices/MobileFreeAppSetting/BatteryPlus/WPFreeAppSettings.xml", System.UriKind.Absolute);
    }
}
