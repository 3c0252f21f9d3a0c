// Stand-in of the phone toolkit's controls (ColorPicker, ToggleSwitch) and of the Pivot: they keep their
// state and raise their events when the host touches them; nothing is drawn.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Phone.Controls
{
    public delegate void ColorChangedEventHandler(object sender, Color color);

    public class ColorPicker : Control
    {
        private Color color;

        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
                if (ColorChanged != null) ColorChanged(this, value);
            }
        }

        public event ColorChangedEventHandler ColorChanged;
    }

    /// <summary>As on the phone, a tap flips IsChecked, then raises Click.</summary>
    public class ToggleSwitch : System.Windows.Controls.Primitives.ToggleButton
    {
        public object Header { get; set; }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    /// <summary>Shows one of its items, SelectedIndex; IsLocked stops the user from swiping to another.</summary>
    public class Pivot : ItemsControl
    {
        public object Title { get; set; }
        public int SelectedIndex { get; set; }
        public bool IsLocked { get; set; }
    }
}
