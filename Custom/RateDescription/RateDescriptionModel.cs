/*
 * Plain data holder for one rate description: a title, its content and a culture tag, all empty by
 * default.
 */
namespace Custom.RateDescription
{
    public class RateDescriptionModel
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public string UICultureType { get; set; }
        public RateDescriptionModel()
        {
            Title = "";
            Content = "";
            UICultureType = "";
        }
    }
}
