/*
 * Holds one bindable color that starts as the phone's accent color and notifies listeners whenever
 * a different color is assigned.
 */
using HelperLibrary;
using System.Windows;
using System.Windows.Media;

namespace WP8_Battery
{
    public class ColorBrushViewModel : Notifiable
    {

        private Color _mainBrush;

        public Color MainBrush
        {
            get { return _mainBrush; }
            set
            {
                // Assigning an equal color raises no change notification.
                if (_mainBrush != value)
                {
                    _mainBrush = value;
                    DoPropertyChanged("MainBrush");
                }
            }
        }

        public ColorBrushViewModel()
        {
            MainBrush = (Color)Application.Current.Resources["PhoneAccentColor"];
        }
    }
}
