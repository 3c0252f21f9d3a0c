/*
 * Exposes one shared AppResources instance through an instance property so XAML bindings can reach
 * the localized strings.
 */
using WP8_Battery.Resources;

namespace WP8_Battery
{
    /// <summary> 
    /// 提供程序中所有字符串的访问。
    /// </summary>
    public class LocalizedStrings
    {
        private static AppResources _localizedResources = new AppResources();

        public AppResources LocalizedResources { get { return _localizedResources; } }
    }
}
