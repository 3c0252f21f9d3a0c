/*
 * Base class for bindable objects: subclasses call DoPropertyChanged with a property name to raise
 * PropertyChanged.
 */
using System.ComponentModel;

namespace HelperLibrary
{
    public class Notifiable : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void DoPropertyChanged(string propertyName)
        {
            // Copied first, so a listener removed in the meantime cannot leave a null to be
            // called.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
