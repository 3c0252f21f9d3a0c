/*
 * Data record for one listed app: its name, image address and bytes, identifier, description and a
 * hot flag.
 */
namespace Custom.FreeApps
{
    public class FreeAppModel
    {
        public string AppName {get; set;}
        public string AppImageUri { get; set; }
        public byte[] AppImage { get; set; }
        public string AppID { get; set; }
        public string AppDescription { get; set; }
        public bool IsHot { get; set; }

        /// <summary>
        /// Strings start empty and IsHot false, while AppImage stays null.
        /// </summary>
        public FreeAppModel()
        {
            AppName = "";
            AppImageUri = "";
            AppID = "";
            AppDescription = "";
            IsHot = false;
        }
    }
}
