// Stand-in of the phone's device state: battery (Windows.Phone.Devices.Power), power source and device
// information (Microsoft.Phone.Info), network state (Microsoft.Phone.Net.NetworkInformation). The values
// are what the host sets (Emulator "battery", "network", "--device-id"); changes raise the phone's events.
using System;
using System.Collections.Generic;
using System.Text;

namespace Windows.Phone.Devices.Power
{
    public sealed class Battery
    {
        private static readonly Battery battery = new Battery();

        internal int percent = 80;
        internal TimeSpan dischargeTime = TimeSpan.FromHours(10);

        public static Battery GetDefault()
        {
            return battery;
        }

        public int RemainingChargePercent
        {
            get { return percent; }
        }

        /// <summary>As on the phone, very long (TimeSpan.MaxValue) while the phone is charging.</summary>
        public TimeSpan RemainingDischargeTime
        {
            get { return Microsoft.Phone.Info.DeviceStatus.PowerSource == Microsoft.Phone.Info.PowerSource.External ? TimeSpan.MaxValue : dischargeTime; }
        }

        public event EventHandler<object> RemainingChargePercentChanged;

        internal void ClearHandlers()
        {
            RemainingChargePercentChanged = null;
        }

        internal void RaiseChanged()
        {
            if (RemainingChargePercentChanged != null) RemainingChargePercentChanged(this, null);
        }
    }
}

namespace Microsoft.Phone.Info
{
    public enum PowerSource { Battery, External }

    public static class DeviceStatus
    {
        internal static PowerSource powerSource = PowerSource.Battery;

        public static PowerSource PowerSource { get { return powerSource; } }
        public static string DeviceManufacturer { get; internal set; }
        public static string DeviceName { get; internal set; }
        /// <summary>
        /// A fixed value in this stub, whereas the phone reports its own firmware.
        /// </summary>
        public static string DeviceFirmwareVersion { get { return "3051.50009.1424.0005"; } }
        public static string DeviceHardwareVersion { get { return "1.0.0.0"; } }

        public static event EventHandler PowerSourceChanged;

        static DeviceStatus()
        {
            DeviceManufacturer = "NOKIA";
            DeviceName = "RM-821_eu_euro1_342";
        }

        internal static void ClearHandlers()
        {
            PowerSourceChanged = null;
        }

        internal static void RaisePowerSourceChanged()
        {
            if (PowerSourceChanged != null) PowerSourceChanged(null, EventArgs.Empty);
        }
    }

    public static class DeviceExtendedProperties
    {
        internal static string deviceId = "battery-plus-phone";

        /// <summary>DeviceUniqueId (the bytes of the host's device id) and the DeviceStatus values by their names.</summary>
        public static object GetValue(string propertyName)
        {
            object value;
            if (!TryGetValue(propertyName, out value)) throw new ArgumentOutOfRangeException(propertyName);
            return value;
        }

        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            System.Reflection.PropertyInfo status = typeof(DeviceStatus).GetProperty(propertyName);
            // The DeviceUniqueId here is the UTF-8 bytes of the host's id, so its length follows
            // the id's. The phone gives a fixed 20-byte value.
            propertyValue = propertyName == "DeviceUniqueId" ? Encoding.UTF8.GetBytes(deviceId) : status == null ? null : status.GetValue(null);
            return propertyValue != null;
        }
    }

    /// <summary>The user's extended properties (ANID): the stand-in phone has none.</summary>
    public static class UserExtendedProperties
    {
        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            propertyValue = null;
            return false;
        }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType { None, Unknown, Ethernet, Wireless80211, MobileBroadbandGsm, MobileBroadbandCdma }

    public class NetworkNotificationEventArgs : EventArgs { }

    public static class DeviceNetworkInformation
    {
        internal static string network = "wifi";

        public static bool IsNetworkAvailable { get { return network != "none"; } }
        public static bool IsWiFiEnabled { get { return network == "wifi"; } }
        public static bool IsCellularDataEnabled { get { return network == "cellular"; } }
        /// <summary>
        /// A fixed operator name here, while the phone reports the real mobile operator.
        /// </summary>
        public static string CellularMobileOperator { get { return network == "cellular" ? "Operator" : ""; } }

        public static event EventHandler<NetworkNotificationEventArgs> NetworkAvailabilityChanged;

        internal static void ClearHandlers()
        {
            NetworkAvailabilityChanged = null;
        }

        internal static void RaiseChanged()
        {
            if (NetworkAvailabilityChanged != null) NetworkAvailabilityChanged(null, new NetworkNotificationEventArgs());
        }
    }

    public static class NetworkInterface
    {
        public static NetworkInterfaceType NetworkInterfaceType
        {
            get
            {
                switch (DeviceNetworkInformation.network)
                {
                    case "wifi": return NetworkInterfaceType.Wireless80211;
                    // Cellular is always reported as GSM in this stub, never as CDMA.
                    case "cellular": return NetworkInterfaceType.MobileBroadbandGsm;
                    default: return NetworkInterfaceType.None;
                }
            }
        }

        public static bool GetIsNetworkAvailable()
        {
            return DeviceNetworkInformation.IsNetworkAvailable;
        }
    }
}

namespace Windows.Phone.System.Power
{
    /// <summary>The phone's power-saving state; the app calls none of its members.</summary>
    public static class PowerManager
    {
    }
}

namespace Windows.Phone.System.Analytics
{
    /// <summary>The phone's host information; the app calls none of its members.</summary>
    public static class HostInformation
    {
    }
}
