// Stand-in of the phone's theme resources (the dark theme with a blue accent), the last place a
// {StaticResource} or a resource look-up searches.
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace System.Windows
{
    internal static class Theme
    {
        internal static readonly Dictionary<string, object> Resources = Build();

        private static Dictionary<string, object> Build()
        {
            Color accent = Color.FromArgb(255, 0x1B, 0xA1, 0xE2);
            // The theme is fixed here, whereas the phone takes the dark or light theme and the
            // accent from the user's settings, so the light-theme values never apply.
            var resources = new Dictionary<string, object>
            {
                { "PhoneAccentColor", accent },
                { "PhoneAccentBrush", new SolidColorBrush(accent) },
                { "PhoneForegroundColor", Colors.White },
                { "PhoneForegroundBrush", new SolidColorBrush(Colors.White) },
                { "PhoneBackgroundColor", Colors.Black },
                { "PhoneBackgroundBrush", new SolidColorBrush(Colors.Black) },
                { "PhoneSubtleBrush", new SolidColorBrush(Color.FromArgb(153, 255, 255, 255)) },
                { "PhoneChromeBrush", new SolidColorBrush(Color.FromArgb(255, 0x1F, 0x1F, 0x1F)) },
                { "PhoneDisabledBrush", new SolidColorBrush(Color.FromArgb(102, 255, 255, 255)) },
                { "PhoneFontFamilyNormal", new FontFamily("Segoe WP") },
                { "PhoneFontFamilyLight", new FontFamily("Segoe WP Light") },
                { "PhoneFontFamilySemiLight", new FontFamily("Segoe WP SemiLight") },
                { "PhoneFontFamilySemiBold", new FontFamily("Segoe WP Semibold") },
                { "PhoneFontSizeSmall", 18.667 },
                { "PhoneFontSizeNormal", 20.0 },
                { "PhoneFontSizeMedium", 22.667 },
                { "PhoneFontSizeMediumLarge", 25.333 },
                { "PhoneFontSizeLarge", 32.0 },
                { "PhoneFontSizeExtraLarge", 42.667 },
                { "PhoneFontSizeExtraExtraLarge", 72.0 },
                { "PhoneFontSizeHuge", 186.667 },
                { "PhoneDarkThemeVisibility", Visibility.Visible },
                { "PhoneLightThemeVisibility", Visibility.Collapsed },
                { "PhoneTouchTargetOverhang", new Thickness(12) },
            };
            resources["PhoneTextNormalStyle"] = TextStyle(20.0);
            resources["PhoneTextSubtleStyle"] = TextStyle(20.0);
            resources["PhoneTextTitle1Style"] = TextStyle(72.0);
            resources["PhoneTextTitle2Style"] = TextStyle(32.0);
            resources["PhoneTextTitle3Style"] = TextStyle(22.667);
            resources["PhoneTextLargeStyle"] = TextStyle(32.0);
            resources["PhoneTextExtraLargeStyle"] = TextStyle(42.667);
            resources["PhoneTextSmallStyle"] = TextStyle(18.667);
            return resources;
        }

        /// <summary>
        /// Each text style here sets only FontSize, unlike the phone's, which also set font family,
        /// foreground and margin; so PhoneTextSubtleStyle is the same as PhoneTextNormalStyle here,
        /// without the subtle colour.
        /// </summary>
        private static Style TextStyle(double fontSize)
        {
            var style = new Style(typeof(TextBlock));
            style.Setters.Add(new Setter { Property = "FontSize", Value = fontSize });
            return style;
        }
    }
}
