// Stand-in of the phone's location service (Windows.Devices.Geolocation): a Geolocator reports the
// status of the phone's location setting (on: Ready, off: Disabled), which the host sets, as soon as
// someone listens to its StatusChanged event.
using System;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Devices.Geolocation
{
    public enum PositionStatus { Ready, Initializing, NoData, Disabled, NotInitialized, NotAvailable }

    public sealed class StatusChangedEventArgs
    {
        public PositionStatus Status { get; internal set; }
    }

    public sealed class Geolocator
    {
        internal static bool locationOn = true;
        private Windows.Foundation.TypedEventHandler<Geolocator, StatusChangedEventArgs> statusChanged;

        public double? DesiredAccuracyInMeters { get; set; }
        public double MovementThreshold { get; set; }

        public PositionStatus LocationStatus
        {
            get { return locationOn ? PositionStatus.Ready : PositionStatus.Disabled; }
        }

        /// <summary>As on the phone, the status is reported from another thread.</summary>
        public event Windows.Foundation.TypedEventHandler<Geolocator, StatusChangedEventArgs> StatusChanged
        {
            add
            {
                statusChanged += value;
                var args = new StatusChangedEventArgs { Status = LocationStatus };
                PhoneHost.Phone.Dispatcher.Run(() => value(this, args));
            }
            remove { statusChanged -= value; }
        }
    }
}
