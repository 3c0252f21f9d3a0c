/*
 * Holds nine ready-made HTML style blocks that each pin the ad content to one of nine positions:
 * top, center or bottom, crossed with left, center or right. Each block sizes body and #iaBody to
 * the full viewport as a CSS table and makes #iaAndroidContainer a table cell. That way
 * vertical-align moves the content up or down and text-align moves it sideways. The strings are
 * public static fields read from elsewhere, and nothing in this class picks among them.
 */
namespace Torranor.Ad
{
    /// <summary>
    /// Static holder with no methods. The fields are plain mutable strings, so any assignment
    /// changes the markup that every later reader gets.
    /// </summary>
    public static class CSS
    {
        /// <summary>
        /// Top-left sets text-align left with vertical-align top on both the table and the cell.
        /// vertical-align takes effect here only because the container is a table cell inside a
        /// full-height table; on an ordinary block it would be ignored.
        /// </summary>
        public static string topLeftCss = "<style>\n" +
                    "body,#iaBody {\n" +
                    "     height:100%;\n" +
                    "     width:100%;\n" +
                    "     text-align: left;\n"+
                    "     display:table;\n" +
                    "     vertical-align:top;\n" +
                    "}\n" +
                    "#iaAndroidContainer {\n" +
                    "     display:table-cell;\n" +
                    "     vertical-align:top;\n" +
                    "}\n" +
                    "</style>";

        /// <summary>
        /// Same layout as the top-left block but with text-align center, so content sits at the
        /// top, centered horizontally.
        /// </summary>
        public static string topCenterCss = "<style>\n" +
                    "body,#iaBody {\n" +
                    "   height:100%;\n" +
                    "   width:100%;\n" +
                    "   text-align: center;\n" +
                    "   display:table;\n" +
                    "   vertical-align:top;\n" +
                    "}\n" +
                    "#iaAndroidContainer {\n" +
                    "   display:table-cell;\n" +
                    "   vertical-align:top;\n" +
                    "}\n" +
                    "</style>";

        /// <summary>
        /// Top-right changes only text-align, to right.
        /// </summary>
        public static string topRightCss = "<style>\n" +
                    "body,#iaBody {\n" +
                    "    height:100%;\n" +
                    "    width:100%;\n" +
                    "    text-align: right;\n" +
                    "    display:table;\n" +
                    "    vertical-align:top;\n" +
                    "}\n" +
                    "#iaAndroidContainer {\n" +
                    "    display:table-cell;\n" +
                    "    vertical-align:top;\n" +
                    "}\n" +
                    "</style>";

        /// <summary>
        /// Bottom-left uses vertical-align bottom to push the cell content to the bottom of the
        /// 100% high table, kept to the left.
        /// </summary>
        public static string bottomLeftCss = "<style>\n" +
                    "body,#iaBody {\n" +
                    "      height:100%;\n" +
                    "      width:100%;\n" +
                    "      text-align: left;\n" +
                    "       display:table;\n" +
                    "      vertical-align:bottom;\n" +
                    "}\n" +
                    "#iaAndroidContainer {\n" +
                    "       display:table-cell;\n" +
                    "      vertical-align:bottom;\n" +
                    "}\n" +
                    "</style>";

        /// <summary>
        /// Bottom-center pairs bottom vertical alignment with centered text.
        /// </summary>
        public static string bottomCenterCss = "<style>\n" +
                    "body,#iaBody {\n" +
                    "    height:100%;\n" +
                    "    width:100%;\n" +
                    "    text-align: center;\n" +
                    "       display:table;\n" +
                    "    vertical-align:bottom;\n" +
                    "}\n" +
                    "#iaAndroidContainer {\n" +
                    "       display:table-cell;\n" +
                    "    vertical-align:bottom;\n" +
                    "}\n" +
                    "</style>";

        /// <summary>
        /// Bottom-right. The string opens with a closing div tag before the style element, so
        /// inserting it also ends one open div in the surrounding markup. The same holds for the
        /// three center variants below.
        /// </summary>
        public static string bottomRightCss = "</div>\n<style>\n" +
                    "body,#iaBody {\n" +
                    "     height:100%;\n" +
                    "     width:100%;\n" +
                    "     text-align: right;\n" +
                    "       display:table;\n" +
                    "     vertical-align:bottom;\n" +
                    "}\n" +
                    "#iaAndroidContainer {\n" +
                    "       display:table-cell;\n" +
                    "     vertical-align:bottom;\n" +
                    "}\n" +
                    "</style>";

        /// <summary>
        /// Center-left uses vertical-align middle to center the cell content vertically, with text
        /// kept to the left.
        /// </summary>
        public static string centerLeftCss = "</div>\n<style>\n" +
                    "body,#iaBody {\n" +
                    "      height:100%;\n" +
                    "      width:100%;\n" +
                    "      text-align: left;\n" +
                    "       display:table;\n" +
                    "      vertical-align:middle;\n" +
                    "}\n" +
                    "#iaAndroidContainer {\n" +
                    "       display:table-cell;\n" +
                    "      vertical-align:middle;\n" +
                    "}\n" +
                    "</style>";

        /// <summary>
        /// Full center combines middle vertical alignment and centered text to place the content in
        /// the middle of the viewport.
        /// </summary>
        public static string centerCss = "</div>\n<style>\n" +
                    "body,#iaBody {\n" +
                    "      height:100%;\n" +
                    "      width:100%;\n" +
                    "      text-align: center;\n" +
                    "      display:table;\n" +
                    "      vertical-align:middle;\n" +
                    "}\n" +
                    "#iaAndroidContainer {\n" +
                    "      display:table-cell;\n" +
                    "      vertical-align:middle;\n" +
                    "}\n" +
                    "</style>";

        /// <summary>
        /// Center-right pairs middle vertical alignment with right-aligned text.
        /// </summary>
        public static string centerRightCss = "</div>\n<style>\n" +
                    "body,#iaBody {\n" +
                    "     height:100%;\n" +
                    "     width:100%;\n" +
                    "     text-align: right;\n" +
                    "       display:table;\n" +
                    "     vertical-align:middle;\n" +
                    "}\n" +
                    "#iaAndroidContainer {\n" +
                    "       display:table-cell;\n" +
                    "     vertical-align:middle;\n" +
                    "}\n" +
                    "</style>";
    }
}
