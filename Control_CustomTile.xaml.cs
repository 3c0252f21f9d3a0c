/*
 * Code-behind of a user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace WP8_Battery
{
    public partial class Control_CustomTile : UserControl
    {
        public Control_CustomTile()
        {
            InitializeComponent();
        }
    }
}
