// Stand-in for the phone platform: the map control (Microsoft.Phone.Controls.Maps). It shows no tiles, but it
// computes its view for real: the bounding rectangle from centre, zoom level and the control's size (Web
// Mercator, 256-pixel tiles), SetView by centre and zoom or by rectangle, and the view events on a change.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Device.Location;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Microsoft.Phone.Controls.Maps
{
    /// <summary>
    /// The map keeps a current view (center, zoomLevel) and a target view. SetView sets the target
    /// at once and moves the current view to it on the UI queue, between the start and end events.
    /// BoundingRectangle projects centre and zoom with Web Mercator onto ActualWidth and
    /// ActualHeight, clamped to the map edges. SetView by rectangle inverts that with a base-2
    /// logarithm. MapLayer positions live in one static dictionary shared by all layers.
    /// </summary>
    public enum AnimationLevel { None, UserInput, Full }

    public class LocationRect
    {
        public LocationRect() { }

        public LocationRect(double north, double west, double south, double east)
        {
            North = north;
            West = west;
            South = south;
            East = east;
        }

        public LocationRect(GeoCoordinate center, double width, double height)
            : this(center.Latitude + height / 2, center.Longitude - width / 2, center.Latitude - height / 2, center.Longitude + width / 2)
        {
        }

        public double North { get; set; }
        public double South { get; set; }
        public double East { get; set; }
        public double West { get; set; }

        public double Width { get { return East - West; } }
        public double Height { get { return North - South; } }
        public GeoCoordinate Center { get { return new GeoCoordinate((North + South) / 2, (East + West) / 2); } }
        public GeoCoordinate Northwest { get { return new GeoCoordinate(North, West); } }
        public GeoCoordinate Northeast { get { return new GeoCoordinate(North, East); } }
        public GeoCoordinate Southwest { get { return new GeoCoordinate(South, West); } }
        public GeoCoordinate Southeast { get { return new GeoCoordinate(South, East); } }

        public bool Intersects(LocationRect rect)
        {
            return rect.West <= East && rect.East >= West && rect.South <= North && rect.North >= South;
        }

        /// <summary>The overlap of the two rectangles; an empty rectangle when they do not overlap.</summary>
        public LocationRect Intersection(LocationRect rect)
        {
            if (!Intersects(rect))
                return new LocationRect();
            return new LocationRect(Math.Min(North, rect.North), Math.Max(West, rect.West), Math.Max(South, rect.South), Math.Min(East, rect.East));
        }

        public static LocationRect CreateLocationRect(params GeoCoordinate[] locations)
        {
            return CreateLocationRect((IEnumerable<GeoCoordinate>)locations);
        }

        public static LocationRect CreateLocationRect(IEnumerable<GeoCoordinate> locations)
        {
            LocationRect rect = null;
            foreach (GeoCoordinate l in locations)
            {
                if (rect == null)
                    rect = new LocationRect(l.Latitude, l.Longitude, l.Latitude, l.Longitude);
                rect.North = Math.Max(rect.North, l.Latitude);
                rect.South = Math.Min(rect.South, l.Latitude);
                rect.East = Math.Max(rect.East, l.Longitude);
                rect.West = Math.Min(rect.West, l.Longitude);
            }
            return rect;
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.#####} {1:0.#####} {2:0.#####} {3:0.#####}", North, West, South, East);
        }
    }

    public class LocationCollection : ObservableCollection<GeoCoordinate> { }


    public struct PositionOrigin
    {
        public static readonly PositionOrigin BottomLeft = new PositionOrigin(0, 1);
        public static readonly PositionOrigin BottomCenter = new PositionOrigin(0.5, 1);

        public PositionOrigin(double x, double y) : this() { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public abstract class CredentialsProvider { }

    public class ApplicationIdCredentialsProvider : CredentialsProvider
    {
        public ApplicationIdCredentialsProvider() { }
        public ApplicationIdCredentialsProvider(string applicationId) { ApplicationId = applicationId; }
        public string ApplicationId { get; set; }
    }

    [DataContract(Name = "Credentials", Namespace = "http://dev.virtualearth.net/webservices/v1/common")]
    public class Credentials
    {
        [DataMember]
        public string ApplicationId { get; set; }

        [DataMember]
        public string Token { get; set; }
    }

    public class MapEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class MapDragEventArgs : MapEventArgs { }

    public class MapZoomEventArgs : MapEventArgs
    {
        public MapZoomEventArgs(double zoomDelta) { ZoomDelta = zoomDelta; }
        public double ZoomDelta { get; private set; }
    }

    /// <summary>A layer of elements, each placed at a coordinate.</summary>
    public class MapLayer : Panel
    {
        private static readonly Dictionary<UIElement, GeoCoordinate> positions = new Dictionary<UIElement, GeoCoordinate>();

        public void AddChild(UIElement element, GeoCoordinate location, PositionOrigin origin)
        {
            // The origin argument is not stored in this stub, unlike the map control, which sets
            // it as the element's position origin.
            SetPosition(element, location);
            Children.Add(element);
        }

        public static void SetPosition(DependencyObject element, GeoCoordinate location) { positions[(UIElement)element] = location; }

        public static GeoCoordinate GetPosition(DependencyObject element)
        {
            GeoCoordinate location;
            return positions.TryGetValue((UIElement)element, out location) ? location : null;
        }

        /// <summary>
        /// Empty in this stub: the origin is not kept, so nothing can read it back, while the map
        /// control stores it for the element.
        /// </summary>
        public static void SetPositionOrigin(DependencyObject element, PositionOrigin origin) { }
    }

    public class MapTileLayer : Panel { }

    public class MapItemsControl : ItemsControl { }

    public class Pushpin : ContentControl
    {
        public GeoCoordinate Location { get; set; }
        public PositionOrigin PositionOrigin { get; set; }
    }

    public class MapBase : Control
    {
        private const double TileSize = 256;
        private GeoCoordinate center = new GeoCoordinate(0, 0);
        private double zoomLevel = 1;

        public MapBase()
        {
            Children = new List<UIElement>();
            TargetCenter = center;
            TargetZoomLevel = zoomLevel;
            AnimationLevel = AnimationLevel.Full;
        }

        public List<UIElement> Children { get; private set; }
        public CredentialsProvider CredentialsProvider { get; set; }
        public AnimationLevel AnimationLevel { get; set; }
        public Visibility CopyrightVisibility { get; set; }
        public Visibility LogoVisibility { get; set; }
        public Visibility ScaleVisibility { get; set; }
        public GeoCoordinate TargetCenter { get; private set; }
        public double TargetZoomLevel { get; private set; }

        public GeoCoordinate Center
        {
            get { return center; }
            set { SetView(value, TargetZoomLevel); }
        }

        public double ZoomLevel
        {
            get { return zoomLevel; }
            set { SetView(TargetCenter, value); }
        }

        public LocationRect BoundingRectangle { get { return Bounds(center, zoomLevel); } }
        public LocationRect TargetBoundingRectangle { get { return Bounds(TargetCenter, TargetZoomLevel); } }

        public event EventHandler<MapEventArgs> ViewChangeStart;
        public event EventHandler<MapEventArgs> ViewChangeOnFrame;
        public event EventHandler<MapEventArgs> ViewChangeEnd;
        public event EventHandler<MapZoomEventArgs> MapZoom;
        public event EventHandler<MapDragEventArgs> MapPan;

        internal override void AddChild(object child) { Children.Add((UIElement)child); }
        public override IEnumerable<object> LogicalChildren { get { return Children; } }

        /// <summary>Moves the view; the view events follow on the UI queue, and Center / ZoomLevel reach the target at the end.</summary>
        public void SetView(GeoCoordinate center, double zoomLevel)
        {
            // AnimationLevel is not consulted here: ViewChangeOnFrame fires once and the view
            // jumps straight to the target, while the map control animates the change frame by
            // frame when animation is on.
            TargetCenter = new GeoCoordinate(center.Latitude, center.Longitude);
            TargetZoomLevel = Math.Max(1, Math.Min(21, zoomLevel));
            Dispatcher.Current.BeginInvoke(() =>
            {
                Raise(ViewChangeStart, new MapEventArgs());
                Raise(ViewChangeOnFrame, new MapEventArgs());
                this.center = TargetCenter;
                this.zoomLevel = TargetZoomLevel;
                Raise(ViewChangeEnd, new MapEventArgs());
            });
        }

        /// <summary>Shows the whole rectangle around its centre: the largest zoom at which it fits the control.</summary>
        public void SetView(LocationRect boundingRectangle)
        {
            double width = Math.Max(boundingRectangle.Width / 360, 1e-9);
            double height = Math.Max(Math.Abs(MercatorY(boundingRectangle.North) - MercatorY(boundingRectangle.South)), 1e-9);
            double zoom = Math.Min(Math.Log(ActualWidth / (TileSize * width), 2), Math.Log(ActualHeight / (TileSize * height), 2));
            SetView(boundingRectangle.Center, zoom);
        }

        /// <summary>The user pinches the map to a zoom level: MapZoom first, which may cancel it (Handled).</summary>
        public void GestureZoom(double zoomLevel)
        {
            MapZoomEventArgs args = new MapZoomEventArgs(zoomLevel - this.zoomLevel);
            Raise(MapZoom, args);
            if (!args.Handled)
                SetView(TargetCenter, zoomLevel);
        }

        /// <summary>The user drags the map to a new centre: MapPan first, which may cancel it (Handled).</summary>
        public void GesturePan(GeoCoordinate center)
        {
            MapDragEventArgs args = new MapDragEventArgs();
            Raise(MapPan, args);
            if (!args.Handled)
                SetView(center, TargetZoomLevel);
        }

        private void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null)
                handler(this, args);
        }

        private static double MercatorY(double latitude)
        {
            double sin = Math.Sin(Math.Max(-85.05112878, Math.Min(85.05112878, latitude)) * Math.PI / 180);
            return 0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI);
        }

        private static double Latitude(double mercatorY)
        {
            return 90 - 360 * Math.Atan(Math.Exp((mercatorY - 0.5) * 2 * Math.PI)) / Math.PI;
        }

        private LocationRect Bounds(GeoCoordinate center, double zoom)
        {
            double size = TileSize * Math.Pow(2, zoom);
            double y = MercatorY(center.Latitude);
            double halfWidth = ActualWidth / 2 / size, halfHeight = ActualHeight / 2 / size;
            return new LocationRect(
                Latitude(Math.Max(0, y - halfHeight)),
                Math.Max(-180, center.Longitude - halfWidth * 360),
                Latitude(Math.Min(1, y + halfHeight)),
                Math.Min(180, center.Longitude + halfWidth * 360));
        }
    }

    public class Map : MapBase { }
}

namespace Microsoft.Phone.Controls.Maps.Platform
{
    [DataContract(Name = "Location", Namespace = "http://dev.virtualearth.net/webservices/v1/common")]
    public class Location
    {
        [DataMember]
        public double Latitude { get; set; }

        [DataMember]
        public double Longitude { get; set; }

        [DataMember]
        public double Altitude { get; set; }
    }

    [DataContract(Name = "Rectangle", Namespace = "http://dev.virtualearth.net/webservices/v1/common")]
    public class Rectangle
    {
        [DataMember]
        public Location Northeast { get; set; }

        [DataMember]
        public Location Southwest { get; set; }

        public static explicit operator LocationRect(Rectangle r)
        {
            return new LocationRect(r.Northeast.Latitude, r.Southwest.Longitude, r.Southwest.Latitude, r.Northeast.Longitude);
        }
    }
}
