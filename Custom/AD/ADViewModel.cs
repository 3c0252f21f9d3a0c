/*
 * Holds the ordered list of ad network entries, seeded with eight built-in entries that
 * ADSettingReader clears and refills from downloaded settings.
 */
using System.Collections.Generic;
using Custom.AD;

namespace Custom.AD
{
    public class ADViewModel
    {
        /// <summary>
        /// The setter allows a swap, but ADSettingReader changes the existing list in place.
        /// </summary>
        public List<ADModel> AD { get; set; }

        public ADViewModel()
        {
            AD = new List<ADModel>();
            // Insertion order is the list order: AdMob first, TorraNor last.
            AD.Add(new ADModel() { AdType = ADType.AdMob, AppID = "YOUR_ADMOB_AD_UNIT_ID", SecondaryID = "" });
            AD.Add(new ADModel() { AdType = ADType.Smaato, AppID = "YOUR_SMAATO_PUBLISHER_ID", SecondaryID = "YOUR_SMAATO_ADSPACE_ID" });
            AD.Add(new ADModel() { AdType = ADType.PubCenter, AppID = "YOUR_PUBCENTER_APP_ID", SecondaryID = "YOUR_PUBCENTER_AD_UNIT_ID" });
            AD.Add(new ADModel() { AdType = ADType.TelvoVan, AppID = "YOUR_TELVOVAN_APP_ID", SecondaryID = "" });
            AD.Add(new ADModel() { AdType = ADType.MobFox, AppID = "YOUR_MOBFOX_PUBLISHER_ID", SecondaryID = "" });
            AD.Add(new ADModel() { AdType = ADType.InMobi, AppID = "YOUR_INMOBI_APP_ID", SecondaryID = "" });
            // Here AppID holds a link address and SecondaryID a PNG image address instead of
            // network identifiers.
            AD.Add(new ADModel() { AdType = ADType.HouseAD, AppID = "http://ads.example/houseadlink", SecondaryID = "http://ads.example/MoblieServices/MobileADSetting/BatteryPlus/ADs20130508.png" });
            AD.Add(new ADModel() { AdType = ADType.TorraNor, AppID = "YOUR_TORRANOR_APP_ID", SecondaryID = "" });
        }
    }
}
