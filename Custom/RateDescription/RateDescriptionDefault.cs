/*
 * Holds the absolute address from which the rate-description XML is downloaded, set once by the
 * static constructor.
 */
using System;
namespace Custom.RateDescription
{
    public class RateDescriptionDefault
    {
        public static Uri DefaultRateDescriptionURI;
        static RateDescriptionDefault()
        {
            DefaultRateDescriptionURI = new Uri("http://ratedata.example/MoblieServices/MobileRateDescriptionData/BatteryPlusNext/RateDescriptionData.xml", UriKind.Absolute);
        }
    }
}
