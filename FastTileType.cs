/*
 * Enumerates six quick-toggle tile kinds, from airplane mode to location.
 */
namespace WP8_Battery
{
    public enum FastTileType
    {
        AirPlane,
        Wifi,
        BlueTooth,
        StopMusic,
        Cellular,
        Location
    }
}
