/*
 * Holds the absolute address that ADSettingReader downloads the ad settings XML from.
 */
using System;

namespace Custom.AD
{
    public class ADDefault
    {
        public static Uri DefaultHouseAdURI = new Uri("http://ads.example/MoblieServices/MobileADSetting/BatteryPlus/WPAdSettings.xml", UriKind.Absolute);
    }
}
