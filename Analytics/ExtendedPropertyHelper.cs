/*
 * Reads a named device or user extended property from the phone platform and wraps it as a
 * name/text PropertyEntry, with ToSetting turning the value into a string.
 */
using System;

namespace Analytics
{
    class ExtendedPropertyHelper
    {
        public static bool TryGetDeviceProperty(string name, out PropertyEntry entry)
        {
            object value = null;
            if (Microsoft.Phone.Info.DeviceExtendedProperties.TryGetValue(name, out value))
            {
                entry = ToSetting(name, value);
                return true;
            }
            // On a miss the out entry is null, so callers must check the returned flag before
            // using it.
            entry = null;
            return false;
        }

        public static bool TryGetUserProperty(string name, out PropertyEntry entry)
        {
            object value = null;
            if (Microsoft.Phone.Info.UserExtendedProperties.TryGetValue(name, out value))
            {
                entry = ToSetting(name, value);
                return true;
            }
            entry = null;
            return false;
        }

        public static PropertyEntry ToSetting(string name, object value)
        {
            // Null becomes an empty string, byte arrays become Base64 (bytes 1, 2, 3 give "AQID"),
            // and anything else goes through Convert.ToString.
            string text = value == null ? string.Empty : value.GetType() == typeof (Byte[]) ? Convert.ToBase64String((byte[]) value) : Convert.ToString(value);
            return new PropertyEntry
            {
                Name = name,
                Value = text
            };
        }

    }
}
