// Stand-in namespaces of the phone's device information (Microsoft.Phone.Info) and network state
// (Microsoft.Phone.Net.NetworkInformation), and of System.Windows.Controls: values the host sets.
namespace Microsoft.Phone.Info
{
    public static class DeviceStatus
    {
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public static class DeviceNetworkInformation
    {
    }
}

namespace System.Windows.Controls
{
    public class Control : DependencyObject
    {
    }
}
