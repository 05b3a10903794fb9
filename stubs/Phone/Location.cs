// Stand-in for the phone platform: location (System.Device.Location). GeoCoordinate computes for real (range
// checks, value equality, great-circle distance); the GPS (GeoCoordinateWatcher) reports the position that the
// host gives it, or no data when it gives none.
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Device.Location
{
    /// <summary>
    /// GeoCoordinate uses NaN for the unknown value and checks coordinate ranges. All watchers
    /// share one static device position and a static list of started watchers. Start adds a watcher
    /// only once, moves it to Initializing and queues a report of the current device position.
    /// SetDevicePosition queues one report for each started watcher. Report skips stopped watchers
    /// and turns an Unknown fix into NoData. Otherwise it sets Ready and replaces Position when
    /// there was none or the device moved at least MovementThreshold metres.
    /// </summary>
    public enum GeoPositionAccuracy { Default, High }
    public enum GeoPositionStatus { Ready, Initializing, NoData, Disabled }
    public enum GeoPositionPermission { Unknown, Granted, Denied }

    public class GeoCoordinate : IEquatable<GeoCoordinate>
    {
        public static readonly GeoCoordinate Unknown = new GeoCoordinate();

        private double latitude = double.NaN;
        private double longitude = double.NaN;

        public GeoCoordinate()
        {
            HorizontalAccuracy = double.NaN;
            Speed = double.NaN;
            Course = double.NaN;
        }

        public GeoCoordinate(double latitude, double longitude) : this()
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude
        {
            get { return latitude; }
            set
            {
                if (value > 90.0 || value < -90.0)
                    throw new ArgumentOutOfRangeException("Latitude", "Argument must be in range of -90 to 90");
                latitude = value;
            }
        }

        public double Longitude
        {
            get { return longitude; }
            set
            {
                if (value > 180.0 || value < -180.0)
                    throw new ArgumentOutOfRangeException("Longitude", "Argument must be in range of -180 to 180");
                longitude = value;
            }
        }

        public double HorizontalAccuracy { get; set; }
        public double Speed { get; set; }
        public double Course { get; set; }
        public bool IsUnknown { get { return Equals(Unknown); } }

        /// <summary>Great-circle distance in metres (haversine on a sphere of 6376.5 km).</summary>
        public double GetDistanceTo(GeoCoordinate other)
        {
            if (double.IsNaN(Latitude) || double.IsNaN(Longitude) || double.IsNaN(other.Latitude) || double.IsNaN(other.Longitude))
                throw new ArgumentException("The coordinate's latitude or longitude is not a number");
            double dLat = (other.Latitude - Latitude) * Math.PI / 180;
            double dLon = (other.Longitude - Longitude) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(Latitude * Math.PI / 180) * Math.Cos(other.Latitude * Math.PI / 180) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 6376500.0 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        public bool Equals(GeoCoordinate other)
        {
            if (ReferenceEquals(other, null))
                return false;
            return Latitude.Equals(other.Latitude) && Longitude.Equals(other.Longitude);
        }

        public override bool Equals(object obj) { return Equals(obj as GeoCoordinate); }
        public override int GetHashCode() { return Latitude.GetHashCode() ^ Longitude.GetHashCode(); }

        public static bool operator ==(GeoCoordinate left, GeoCoordinate right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(GeoCoordinate left, GeoCoordinate right) { return !(left == right); }

        public override string ToString()
        {
            return IsUnknown ? "Unknown" : Latitude.ToString(Globalization.CultureInfo.InvariantCulture) + ", " + Longitude.ToString(Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class GeoPosition<T>
    {
        public GeoPosition() { }
        public GeoPosition(DateTimeOffset timestamp, T position) { Timestamp = timestamp; Location = position; }
        public T Location { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position) { Position = position; }
        public GeoPosition<T> Position { get; private set; }
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status) { Status = status; }
        public GeoPositionStatus Status { get; private set; }
    }

    /// <summary>
    /// The GPS. The device's position is set by the host (SetDevicePosition); a started watcher reports it
    /// on the UI queue: status Ready and PositionChanged, or NoData while the device has none.
    /// </summary>
    public class GeoCoordinateWatcher : IDisposable
    {
        private static readonly List<GeoCoordinateWatcher> started = new List<GeoCoordinateWatcher>();
        private static GeoPosition<GeoCoordinate> device = new GeoPosition<GeoCoordinate>(DateTimeOffset.MinValue, GeoCoordinate.Unknown);

        public GeoCoordinateWatcher() : this(GeoPositionAccuracy.Default) { }

        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy)
        {
            DesiredAccuracy = desiredAccuracy;
            Status = GeoPositionStatus.Disabled;
            Position = new GeoPosition<GeoCoordinate>(DateTimeOffset.MinValue, GeoCoordinate.Unknown);
        }

        public GeoPositionAccuracy DesiredAccuracy { get; private set; }
        public double MovementThreshold { get; set; }
        /// <summary>
        /// Permission is fixed at Granted in this stub, whereas the phone reports whether the user
        /// allowed location access.
        /// </summary>
        public GeoPositionPermission Permission { get { return GeoPositionPermission.Granted; } }
        public GeoPositionStatus Status { get; private set; }
        public GeoPosition<GeoCoordinate> Position { get; private set; }

        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;
        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;

        public void Start()
        {
            lock (started)
            {
                if (started.Contains(this))
                    return;
                started.Add(this);
            }
            SetStatus(GeoPositionStatus.Initializing);
            Dispatcher.Current.BeginInvoke(() => Report(device));
        }

        public void Stop()
        {
            lock (started)
                started.Remove(this);
            SetStatus(GeoPositionStatus.Disabled);
        }

        public void Dispose() { Stop(); }

        /// <summary>The host moves the device (Unknown: no fix). Every started watcher reports it.</summary>
        public static void SetDevicePosition(GeoCoordinate location)
        {
            GeoPosition<GeoCoordinate> position = new GeoPosition<GeoCoordinate>(DateTimeOffset.Now, location);
            device = position;
            List<GeoCoordinateWatcher> watchers;
            lock (started)
                watchers = new List<GeoCoordinateWatcher>(started);
            foreach (GeoCoordinateWatcher w in watchers)
                Dispatcher.Current.BeginInvoke(() => w.Report(position));
        }

        private void Report(GeoPosition<GeoCoordinate> position)
        {
            lock (started)
                if (!started.Contains(this))
                    return;
            if (position.Location.IsUnknown)
            {
                SetStatus(GeoPositionStatus.NoData);
                return;
            }
            SetStatus(GeoPositionStatus.Ready);
            if (Position.Location.IsUnknown || Position.Location.GetDistanceTo(position.Location) >= MovementThreshold)
            {
                Position = position;
                if (PositionChanged != null)
                    PositionChanged(this, new GeoPositionChangedEventArgs<GeoCoordinate>(position));
            }
        }

        private void SetStatus(GeoPositionStatus status)
        {
            if (Status == status)
                return;
            Status = status;
            if (StatusChanged != null)
                StatusChanged(this, new GeoPositionStatusChangedEventArgs(status));
        }
    }
}
