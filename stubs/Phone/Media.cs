// Stand-in for the phone platform: brushes, transforms, images and animations (System.Windows.Media.*).
// Images are not decoded; an animation sets its end value at once and raises Completed on the UI queue.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Threading;

namespace System.Windows.Media
{
    /// <summary>
    /// Brushes, transforms and bitmap types mostly just hold values. A storyboard applies each
    /// DoubleAnimation's To value through the target's dependency property. A WriteableBitmap reads
    /// back the layout that SaveJpeg writes: two Int32 sizes, then width times height ARGB ints.
    /// </summary>
    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public class Brush : DependencyObject { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }
    }

    public class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; private set; }
    }

    public class ImageSource : DependencyObject { }

    public class Geometry : DependencyObject { }

    public class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }
    }

    public class Transform : DependencyObject { }

    public class TranslateTransform : Transform { }

    public class CompositeTransform : Transform
    {
        public double Rotation { get; set; }
        public double TranslateX { get; set; }
        public double TranslateY { get; set; }
    }

    public class Projection : DependencyObject { }

    public class PlaneProjection : Projection
    {
        public static readonly DependencyProperty GlobalOffsetYProperty = DependencyProperty.Register("GlobalOffsetY", typeof(double), typeof(PlaneProjection), 0.0);

        public double GlobalOffsetY
        {
            get { return (double)GetValue(GlobalOffsetYProperty); }
            set { SetValue(GlobalOffsetYProperty, value); }
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        /// <summary>Not decoded: the stand-in keeps the bytes it was given.</summary>
        public virtual void SetSource(Stream streamSource)
        {
            MemoryStream copy = new MemoryStream();
            streamSource.CopyTo(copy);
            Data = copy.ToArray();
        }

        public byte[] Data { get; private set; }
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
    }

    /// <summary>A bitmap of Pixels (ARGB ints). A snapshot of an element is as big as the element and blank.</summary>
    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        /// <summary>
        /// The transform argument is ignored in this stub and nothing is rendered, unlike the
        /// platform, which draws the element through the transform.
        /// </summary>
        public WriteableBitmap(UIElement element, Transform transform)
            : this((int)element.RenderSize.Width, (int)element.RenderSize.Height)
        {
        }

        public int[] Pixels { get; private set; }

        /// <summary>Reads back what SaveJpeg wrote; anything else leaves the pixels as they are.</summary>
        public override void SetSource(Stream streamSource)
        {
            if (streamSource.CanSeek)
                streamSource.Position = 0;
            base.SetSource(streamSource);
            if (Data.Length < 8)
                return;
            int width = BitConverter.ToInt32(Data, 0), height = BitConverter.ToInt32(Data, 4);
            if (width < 0 || height < 0 || Data.Length != 8 + 4L * width * height)
                return;
            PixelWidth = width;
            PixelHeight = height;
            Pixels = new int[width * height];
            Buffer.BlockCopy(Data, 8, Pixels, 0, Pixels.Length * 4);
        }
    }

    public static class Extensions
    {
        public static void LoadJpeg(this WriteableBitmap bitmap, Stream sourceStream)
        {
            bitmap.SetSource(sourceStream);
        }

        /// <summary>No JPEG encoder here: writes the size and the pixels, which LoadJpeg/SetSource read back.</summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            // Orientation and quality are ignored in this stub, and pixels outside the source
            // bitmap are written as 0, whereas the platform encodes a real JPEG scaled to the
            // target size.
            BinaryWriter writer = new BinaryWriter(targetStream);
            writer.Write(targetWidth);
            writer.Write(targetHeight);
            for (int y = 0; y < targetHeight; y++)
                for (int x = 0; x < targetWidth; x++)
                    writer.Write(x < bitmap.PixelWidth && y < bitmap.PixelHeight ? bitmap.Pixels[y * bitmap.PixelWidth + x] : 0);
            writer.Flush();
        }
    }
}

namespace System.Windows.Media.Animation
{
    public struct Duration
    {
        public Duration(TimeSpan timeSpan) { TimeSpan = timeSpan; }
        public TimeSpan TimeSpan { get; private set; }
        public static implicit operator Duration(TimeSpan timeSpan) { return new Duration(timeSpan); }
    }

    public class Timeline : DependencyObject
    {
        internal DependencyObject target;
        internal PropertyPath targetProperty;

        public Duration Duration { get; set; }
        public event EventHandler Completed;

        internal virtual void Apply() { }

        internal void RaiseCompleted()
        {
            if (Completed != null)
                Completed(this, EventArgs.Empty);
        }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }

        internal override void Apply()
        {
            // From and Duration are ignored in this stub: only To is set, and at once, unlike the
            // platform's animation over time.
            DependencyProperty dp = targetProperty == null ? null : targetProperty.Path as DependencyProperty;
            if (target != null && dp != null && To.HasValue)
                target.SetValue(dp, To.Value);
        }
    }

    public class TimelineCollection : List<Timeline> { }

    public class Storyboard : Timeline
    {
        public Storyboard() { Children = new TimelineCollection(); }
        public TimelineCollection Children { get; private set; }

        public static void SetTarget(Timeline timeline, DependencyObject target) { timeline.target = target; }
        public static void SetTargetProperty(Timeline element, PropertyPath path) { element.targetProperty = path; }

        /// <summary>Sets each animation's end value, then raises Completed (children first) on the UI queue.</summary>
        public void Begin()
        {
            foreach (Timeline child in Children)
                child.Apply();
            Dispatcher.Current.BeginInvoke(() =>
            {
                foreach (Timeline child in Children)
                    child.RaiseCompleted();
                RaiseCompleted();
            });
        }
    }
}
