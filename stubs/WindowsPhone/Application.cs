// Stand-in of System.Windows.Application: the running app object and its resources.
namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; private set; }

        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
        }
    }

    public class ResourceDictionary : Collections.Generic.Dictionary<object, object>
    {
    }
}
