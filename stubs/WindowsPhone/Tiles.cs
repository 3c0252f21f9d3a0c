// Stand-in of the phone's tiles and toasts (Microsoft.Phone.Shell): ShellTile.ActiveTiles starts with the
// app's own tile; Create, Update and Delete change that list; the host reports each change and toast.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Phone.Shell
{
    public abstract class ShellTileData
    {
        public string Title { get; set; }

        internal abstract string Describe();
    }

    public class StandardTileData : ShellTileData
    {
        public Uri BackgroundImage { get; set; }
        public string BackTitle { get; set; }
        public string BackContent { get; set; }
        public int? Count { get; set; }

        internal override string Describe()
        {
            return "\"" + Title + "\" back \"" + BackTitle + "\" \"" + BackContent + "\"";
        }
    }

    public class FlipTileData : StandardTileData
    {
        public Uri SmallBackgroundImage { get; set; }
        public Uri WideBackgroundImage { get; set; }
        public Uri BackBackgroundImage { get; set; }
        public Uri WideBackBackgroundImage { get; set; }
        public string WideBackContent { get; set; }

        internal override string Describe()
        {
            return base.Describe() + (SmallBackgroundImage != null ? " small " + SmallBackgroundImage.OriginalString : "") +
                (WideBackContent != null ? " wide \"" + WideBackContent + "\"" : "");
        }
    }

    public sealed class ShellTile
    {
        private static readonly List<ShellTile> tiles = new List<ShellTile> { new ShellTile { NavigationUri = new Uri("/", UriKind.Relative) } };

        public Uri NavigationUri { get; private set; }

        /// <summary>What the tile shows now (null: the app's default look).</summary>
        public ShellTileData Data { get; private set; }

        /// <summary>The app's own tile first, then its pinned tiles.</summary>
        public static IEnumerable<ShellTile> ActiveTiles
        {
            get { return tiles.ToList(); }
        }

        internal static void Reset()
        {
            tiles.RemoveRange(1, tiles.Count - 1);
            tiles[0].Data = null;
        }

        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            Create(navigationUri, initialData, false);
        }

        public static void Create(Uri navigationUri, ShellTileData initialData, bool supportsWideTile)
        {
            if (tiles.Any(t => t.NavigationUri.OriginalString == navigationUri.OriginalString))
                throw new InvalidOperationException("Tiles can only be created when the application is in the foreground and no tile has the same URI.");
            tiles.Add(new ShellTile { NavigationUri = navigationUri, Data = initialData });
            PhoneHost.Phone.Report("tile", "pinned " + navigationUri.OriginalString + " " + initialData.Describe());
        }

        public void Update(ShellTileData data)
        {
            Data = data;
            PhoneHost.Phone.Report("tile", "updated " + NavigationUri.OriginalString + " " + data.Describe());
        }

        public void Delete()
        {
            if (tiles.IndexOf(this) == 0) throw new InvalidOperationException("The app's own tile cannot be deleted.");
            tiles.Remove(this);
            PhoneHost.Phone.Report("tile", "removed " + NavigationUri.OriginalString);
        }
    }

    public class ShellToast
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public Uri NavigationUri { get; set; }

        public void Show()
        {
            PhoneHost.Phone.Report("toast", Title + ": " + Content);
        }
    }
}
