using System;
using System.Linq;
using Microsoft.Phone.Shell;
using WP8_Battery.Resources;

namespace Battery.Utility
{
    public class ShellTileManager
    {
        /// <summary>
        /// Pins the Bluetooth quick-action tile, unless it is pinned already.
        /// </summary>
        public static void CreateBlueToothTile()
        {
            // Any tile whose URI contains the action query counts as pinned, so repeated calls
            // never add a duplicate.
            if (ShellTile.ActiveTiles.Any(x => x.NavigationUri.ToString().Contains("Action=BlueTooth")))
                return;
            // false: the tile has no wide size.
            ShellTile.Create(new Uri("/FunctionPage.xaml?Action=BlueTooth", UriKind.Relative), new FlipTileData { Title = AppResources.BlueToothForTile }, false);
        }
    }
}
