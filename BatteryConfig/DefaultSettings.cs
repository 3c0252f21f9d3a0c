using System;

namespace BatteryConfig
{
    public class DefaultSettings
    {
        /// <summary>
        /// Being const, this value is compiled into each assembly that references it.
        /// </summary>
        public const string CurrentVersionNumber = "01.16.01.00";
    }
    public class UpdateDefault
    {
        public static Uri DefaultUpdateSettingsURI;
        /// <summary>
        /// Runs once, before the field is first read, so readers get the absolute Uri unless the
        /// field is reassigned.
        /// </summary>
        static UpdateDefault()
        {
            DefaultUpdateSettingsURI = new Uri("http://updates.example/MoblieServices/MobileUpdateSetting/BatteryPlus/WPUpdateSettings.xml", UriKind.Absolute);
        }

    }
}
