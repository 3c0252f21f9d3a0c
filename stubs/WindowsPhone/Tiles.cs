// Stand-in of the phone's tiles and toasts (Microsoft.Phone.Shell): ShellTile.ActiveTiles starts with the
// app's own tile; Create, Update and Delete change that list, which is kept in the phone's storage (the
// user's isolated storage), as tiles stay on Start; the host reports each change and toast.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Newtonsoft.Json;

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
            return "\"" + Title + "\" back \"" + BackTitle + "\" \"" + BackContent + "\"" + (Count != null ? " count " + Count : "") +
                (BackgroundImage != null ? " image " + BackgroundImage.OriginalString : "");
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
        private const string FileName = "__ShellTiles";
        private static readonly JsonSerializerSettings typed = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
        private static readonly List<ShellTile> tiles = Load();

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

        /// <summary>The tiles on Start as the phone's storage keeps them (the app's own first).</summary>
        private static List<ShellTile> Load()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName)) return new List<ShellTile> { new ShellTile { NavigationUri = new Uri("/", UriKind.Relative) } };
                using (var reader = new StreamReader(store.OpenFile(FileName, FileMode.Open, FileAccess.Read)))
                    return JsonConvert.DeserializeObject<List<KeyValuePair<string, ShellTileData>>>(reader.ReadToEnd(), typed)
                        .Select(t => new ShellTile { NavigationUri = new Uri(t.Key, UriKind.RelativeOrAbsolute), Data = t.Value }).ToList();
            }
        }

        private static void Save()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(store.OpenFile(FileName, FileMode.Create, FileAccess.Write)))
                writer.Write(JsonConvert.SerializeObject(tiles.Select(t => new KeyValuePair<string, ShellTileData>(t.NavigationUri.OriginalString, t.Data)).ToList(), typed));
        }

        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            Create(navigationUri, initialData, false);
        }

        public static void Create(Uri navigationUri, ShellTileData initialData, bool supportsWideTile)
        {
            if (tiles.Any(t => t.NavigationUri.OriginalString == navigationUri.OriginalString))
                throw new InvalidOperationException("Tiles can only be created when the application is in the foreground and no tile has the same URI.");
            // Pinning here only adds the tile, saves and reports it; on the phone, Create also
            // takes the user to Start, so the app is deactivated right after the call.
            tiles.Add(new ShellTile { NavigationUri = navigationUri, Data = initialData });
            Save();
            PhoneHost.Phone.Report("tile", "pinned " + navigationUri.OriginalString + " " + initialData.Describe());
        }

        public void Update(ShellTileData data)
        {
            // The whole look is replaced here; on the phone, Update changes only the properties
            // set in data and keeps the ones left null as they were.
            Data = data;
            Save();
            PhoneHost.Phone.Report("tile", "updated " + NavigationUri.OriginalString + " " + data.Describe());
        }

        public void Delete()
        {
            if (tiles.IndexOf(this) == 0) throw new InvalidOperationException("The app's own tile cannot be deleted.");
            tiles.Remove(this);
            Save();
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
            // Every toast is reported here; on the phone a toast from ShellToast is not shown
            // while the app itself is in the foreground.
            PhoneHost.Phone.Report("toast", Title + ": " + Content);
        }
    }
}
