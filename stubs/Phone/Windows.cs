// Stand-in for the phone platform: the core Silverlight types of System.Windows that the app uses.
// It keeps values and raises the events that the app listens to; it draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Size
    {
        /// <summary>
        /// Negative sizes are kept as given; Silverlight's Size throws ArgumentException for a
        /// negative width or height.
        /// </summary>
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Rect
    {
        /// <summary>
        /// As with Size, a negative width or height is accepted here, where Silverlight's Rect
        /// throws.
        /// </summary>
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public class DependencyProperty
    {
        public string Name { get; private set; }
        public object DefaultValue { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, object defaultValue)
        {
            // propertyType and ownerType are ignored, and the fourth argument is the default value
            // itself; Silverlight's Register takes PropertyMetadata, whose change callback this
            // stub has no way to run.
            return new DependencyProperty { Name = name, DefaultValue = defaultValue };
        }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        public DependencyPropertyChangedEventArgs() { }
        public DependencyPropertyChangedEventArgs(object oldValue, object newValue) { OldValue = oldValue; NewValue = newValue; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher { get { return Dispatcher.Current; } }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            // Any value is stored, with no type check and no change notification; Silverlight
            // rejects a value of the wrong type.
            values[dp] = value;
        }

        /// <summary>The loader adds a child element written inside this one in XAML.</summary>
        internal virtual void AddChild(object child)
        {
            throw new InvalidOperationException(GetType().Name + " takes no content");
        }
    }

    public class PropertyPath
    {
        public PropertyPath(object parameter) { Path = parameter; }
        public object Path { get; private set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; set; }
    }

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        public SizeChangedEventArgs(Size newSize) { NewSize = newSize; }
        public Size NewSize { get; private set; }
    }

    public class UIElement : DependencyObject
    {
        public UIElement() { Visibility = Visibility.Visible; Opacity = 1; }
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; }
        public Geometry Clip { get; set; }
        public Projection Projection { get; set; }
        public Transform RenderTransform { get; set; }
        public Point RenderTransformOrigin { get; set; }
        public Size RenderSize { get { FrameworkElement e = this as FrameworkElement; return e == null ? new Size() : new Size(e.ActualWidth, e.ActualHeight); } }
        public Brush OpacityMask { get; set; }
        /// <summary>
        /// Both do nothing, and no layout pass ever runs, unlike Silverlight.
        /// </summary>
        public void InvalidateArrange() { }
        public void UpdateLayout() { }

        public event EventHandler<System.Windows.Input.GestureEventArgs> Tap;
        public event EventHandler<System.Windows.Input.GestureEventArgs> DoubleTap;
        public event System.Windows.Input.MouseButtonEventHandler MouseLeftButtonDown;
        public event System.Windows.Input.MouseButtonEventHandler MouseLeftButtonUp;
        public event System.Windows.Input.MouseEventHandler MouseMove;
        public event System.Windows.Input.KeyEventHandler KeyDown;

        /// <summary>A touch on the element: press, release and tap, as the phone raises them.</summary>
        public void RaiseTap()
        {
            if (MouseLeftButtonDown != null) MouseLeftButtonDown(this, new System.Windows.Input.MouseButtonEventArgs());
            if (MouseLeftButtonUp != null) MouseLeftButtonUp(this, new System.Windows.Input.MouseButtonEventArgs());
            if (Tap != null) Tap(this, new System.Windows.Input.GestureEventArgs());
            OnTapped();
        }

        public void RaiseDoubleTap()
        {
            if (DoubleTap != null) DoubleTap(this, new System.Windows.Input.GestureEventArgs());
        }

        public void RaiseKeyDown(System.Windows.Input.Key key)
        {
            if (KeyDown != null) KeyDown(this, new System.Windows.Input.KeyEventArgs(key));
        }

        protected virtual void OnTapped() { }
    }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> names;
        internal bool loaded;

        public FrameworkElement()
        {
            Width = double.NaN;
            Height = double.NaN;
            Resources = new ResourceDictionary();
        }

        public string Name { get; set; }
        public object Tag { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public ResourceDictionary Resources { get; set; }
        public object DataContext { get; set; }
        public FrameworkElement Parent { get; internal set; }

        /// <summary>The phone lays nothing out here: an element is as big as it is set, else as the screen.</summary>
        public double ActualWidth { get { return double.IsNaN(Width) ? 480 : Width; } }
        public double ActualHeight { get { return double.IsNaN(Height) ? 800 : Height; } }

        public event RoutedEventHandler Loaded;
        public event SizeChangedEventHandler SizeChanged;

        public object FindName(string name)
        {
            for (FrameworkElement e = this; e != null; e = e.Parent)
            {
                object found;
                if (e.names != null)
                    return e.names.TryGetValue(name, out found) ? found : null;
            }
            return null;
        }

        /// <summary>Raises Loaded (and SizeChanged) once on this element and every element below it.</summary>
        public void RaiseLoaded()
        {
            foreach (FrameworkElement e in XamlLoader.Descendants(this))
            {
                if (e.loaded)
                    continue;
                e.loaded = true;
                if (e.SizeChanged != null) e.SizeChanged(e, new SizeChangedEventArgs(new Size(e.ActualWidth, e.ActualHeight)));
                if (e.Loaded != null) e.Loaded(e, new RoutedEventArgs { OriginalSource = e });
            }
        }

        internal void RaiseUnloaded()
        {
            // Only the flag is cleared: this FrameworkElement has no Unloaded event, which
            // Silverlight's raises.
            foreach (FrameworkElement e in XamlLoader.Descendants(this))
            {
                if (!e.loaded)
                    continue;
                e.loaded = false;
            }
        }

        /// <summary>The elements inside this one (content, children, realised items).</summary>
        public virtual IEnumerable<object> LogicalChildren { get { yield break; } }
    }

    public class DataTemplate : DependencyObject
    {
        internal System.Xml.Linq.XElement Content;
        internal object Component;

        /// <summary>Builds the template's element tree for one item, with its bindings read from the item.</summary>
        public DependencyObject LoadContent(object item)
        {
            // Silverlight's LoadContent takes no argument; here the item is passed in.
            return (DependencyObject)XamlLoader.Build(Content, Component, item, null);
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { object value; return TryGetValue(key, out value) ? value : null; }
            set { base[key] = value; }
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        /// <summary>
        /// Only these three theme keys exist. Any other theme resource the phone supplies, such as
        /// its brushes, reads as null through Resources here.
        /// </summary>
        private static readonly Dictionary<string, object> themeResources = new Dictionary<string, object>
        {
            { "PhoneBackgroundColor", Color.FromArgb(255, 0, 0, 0) },
            { "PhoneForegroundColor", Color.FromArgb(255, 255, 255, 255) },
            { "PhoneAccentColor", Color.FromArgb(255, 27, 161, 226) },
        };

        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
            foreach (KeyValuePair<string, object> r in themeResources)
                Resources[r.Key] = r.Value;
            ApplicationLifetimeObjects = new List<object>();
            Host = new SilverlightHost();
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; set; }
        public IList ApplicationLifetimeObjects { get; private set; }
        public SilverlightHost Host { get; private set; }
        public UIElement RootVisual { get; set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Hands an exception that escaped the app's code to its UnhandledException handler; true when handled.</summary>
        public bool RaiseUnhandledException(Exception ex)
        {
            if (UnhandledException == null)
                return false;
            ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(ex, false);
            UnhandledException(this, args);
            return args.Handled;
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        /// <summary>Reads a file that ships with the app (as an embedded resource named by its path).</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            Stream stream = XamlLoader.AppAssembly.GetManifestResourceStream(XamlLoader.ResourcePath(uriResource));
            return stream == null ? null : new StreamResourceInfo(stream, null);
        }
    }

    public static class MessageBox
    {
        /// <summary>What the host does with a message box: prints it, and says which button the user pressed.</summary>
        public static Func<string, string, MessageBoxButton, MessageBoxResult> Handler = (text, caption, button) =>
        {
            // The default answers OK at once for either button set, so Cancel never comes back
            // unless Handler is replaced; the phone shows a dialog and waits for the user.
            Console.WriteLine("[message] " + (string.IsNullOrEmpty(caption) ? "" : caption + ": ") + text);
            return MessageBoxResult.OK;
        };

        public static MessageBoxResult Show(string messageBoxText)
        {
            return Handler(messageBoxText, null, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return Handler(messageBoxText, caption, button);
        }
    }
}

namespace System.Windows.Interop
{
    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public class SilverlightHost
    {
        public SilverlightHost() { Settings = new Settings(); }
        public Settings Settings { get; private set; }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType) { Stream = stream; ContentType = contentType; }
        public Stream Stream { get; private set; }
        public string ContentType { get; private set; }
    }
}
