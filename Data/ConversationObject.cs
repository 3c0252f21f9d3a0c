/*
 * A titled conversation with a summary that holds its bodies as an observable list, so bound views
 * follow bodies as they are added or removed.
 */
using System.Collections.ObjectModel;

namespace WP8_Battery.Data
{
    public class ConversationObject : ObservableCollection<BodyObject>
    {
        public string Title { get; set; }
        public string Summary { get; set; }

        public ConversationObject(string title, string summary)
        {
            Title = title;
            Summary = summary;
        }
    }

    public class BodyObject
    {
        public string Body { get; set; }

        public BodyObject(string body)
        {
            Body = body;
        }
    }
}
