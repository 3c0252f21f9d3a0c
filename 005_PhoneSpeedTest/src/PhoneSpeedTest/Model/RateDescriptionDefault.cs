using System;
namespace Custom.RateDescription
{
    public class RateDescriptionDefault
    {
        public static Uri DefaultFreeAppURI;
        static RateDescriptionDefault()
        {
            DefaultFreeAppURI = new Uri("http://ratedata.example/MoblieServices/MobileRateDescriptionData/BatteryPlusNext/RateDescriptionData.xml", UriKind.Absolute);
        }
    }
}
