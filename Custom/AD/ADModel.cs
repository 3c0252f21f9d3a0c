/*
 * One ad network entry: its type and two identifiers, defaulting to TorraNor with empty
 * identifiers.
 */
namespace Custom.AD
{
    public class ADModel
    {
        public ADType AdType { get; set; }
        public string AppID { get; set; }
        public string SecondaryID { get; set; }

        public ADModel()
        {
            AdType = ADType.TorraNor;
            AppID = "";
            SecondaryID = "";
        }
    }
}
