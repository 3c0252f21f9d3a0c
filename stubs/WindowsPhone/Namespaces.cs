// Stand-ins of phone namespaces that the app imports and calls nothing from: each holds the phone's
// class of that namespace, empty; and XNA's FrameworkDispatcher.
namespace System.Windows.Ink { public class Stroke { } }
namespace System.Windows.Resources { public class StreamResourceInfo { } }
namespace System.Windows.Graphics { public class GraphicsDevice { } }
namespace Windows.Storage { public static class ApplicationData { } }
namespace Windows.ApplicationModel { public sealed class Package { } }
namespace Windows.ApplicationModel.Resources { public sealed class ResourceLoader { } }
namespace Windows.ApplicationModel.Resources.Core { public sealed class ResourceManager { } }
namespace Microsoft.Phone { public static class PictureDecoder { } }
namespace Microsoft.Phone.Marketplace { public class LicenseInformation { } }
namespace Microsoft.Phone.BackgroundAudio { public sealed class BackgroundAudioPlayer { } }
namespace Microsoft.Phone.Globalization { public static class CultureInformation { } }
namespace Microsoft.Devices { public sealed class VibrateController { } }
namespace Microsoft.Xna.Framework.Audio { public sealed class SoundEffect { } }

namespace Microsoft.Xna.Framework
{
    public static class FrameworkDispatcher
    {
        public static void Update() { }
    }
}
