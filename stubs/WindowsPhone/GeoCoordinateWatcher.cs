// Stand-in of the phone's location watcher (System.Device.Location): the host gives no position, so a
// started watcher reports that no location data is available.
using System;

namespace System.Device.Location
{
    public enum GeoPositionAccuracy { Default, High }

    public enum GeoPositionStatus { Ready, Initializing, NoData, Disabled }

    public enum GeoPositionPermission { Unknown, Granted, Denied }

    public class GeoCoordinate
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class GeoPosition<T>
    {
        public T Location { get; set; }
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatus Status { get; private set; }

        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status)
        {
            Status = status;
        }
    }

    public class GeoCoordinateWatcher
    {
        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy)
        {
            Position = new GeoPosition<GeoCoordinate> { Location = new GeoCoordinate() };
        }

        public double MovementThreshold { get; set; }
        /// <summary>
        /// Always Granted here, whereas the phone reports whether the user allowed location.
        /// </summary>
        public GeoPositionPermission Permission { get { return GeoPositionPermission.Granted; } }
        public GeoPosition<GeoCoordinate> Position { get; private set; }

        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;

        public void Start()
        {
            if (StatusChanged != null) StatusChanged(this, new GeoPositionStatusChangedEventArgs(GeoPositionStatus.NoData));
        }

        public void Stop()
        {
        }
    }
}
