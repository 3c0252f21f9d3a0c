/*
 * Lists the ad networks an entry can target, matched by name from settings XML.
 */
namespace Custom.AD
{
    public enum ADType
    {
        TelvoVan,
        PubCenter,
        Smaato,
        TorraNor,
        HouseAD,
        InMobi,
        MobFox,
        AdMob,
    }
}
