// Stand-in for the phone itself: starts the app (Launching, the manifest's start page), pumps its UI queue and
// does what a person does with a phone, one command at a time: look at the screen, touch an element, type, press
// the back key, move the device, switch the app away and back, start it from a pinned tile, close it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Controls.Primitives;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    public class Phone
    {
        private readonly TextWriter output;
        private Application app;
        private PhoneApplicationFrame frame;
        private PhoneApplicationService service;

        public Phone(TextWriter output)
        {
            this.output = output;
        }

        public bool Running { get; private set; }
        public PhoneApplicationFrame Frame { get { return frame; } }
        public PhoneApplicationPage Page { get { return frame == null ? null : frame.CurrentPage; } }

        /// <summary>Starts the app as the phone does from its icon (or from a tile's URL): Launching, then the start page.</summary>
        public void Start(string startUri = null)
        {
            Assembly assembly = Assembly.Load("traffic4all");
            app = (Application)Activator.CreateInstance(assembly.GetType("traffic4all.App", true));
            service = app.ApplicationLifetimeObjects.OfType<PhoneApplicationService>().First();
            frame = (PhoneApplicationFrame)app.GetType().GetProperty("RootFrame").GetValue(app);
            frame.Exited += (o, e) => Close();
            frame.Navigated += (o, e) => output.WriteLine("[navigated] " + e.Uri);
            service.RaiseLaunching();
            frame.Navigate(new Uri(startUri ?? "/" + StartPage(), UriKind.Relative));
            Running = true;
            Pump(TimeSpan.FromMilliseconds(200));
        }

        /// <summary>The start page that the app's manifest names.</summary>
        private static string StartPage()
        {
            XDocument manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "WMAppManifest.xml"));
            return manifest.Descendants().First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage").Value;
        }

        /// <summary>Runs the app's UI queue for a while.</summary>
        public void Pump(TimeSpan time)
        {
            DateTime until = DateTime.UtcNow + time;
            // The app's UI queue runs only inside these pumps, so timers and posted work wait
            // between commands, whereas on a phone the UI thread runs all the time.
            do
                Dispatcher.Current.Pump(until - DateTime.UtcNow > TimeSpan.Zero ? until - DateTime.UtcNow : TimeSpan.Zero);
            while (DateTime.UtcNow < until);
        }

        /// <summary>Pumps until the condition holds or the time is up; true when it holds.</summary>
        public bool PumpUntil(Func<bool> condition, TimeSpan timeout)
        {
            DateTime until = DateTime.UtcNow + timeout;
            while (!condition())
            {
                if (DateTime.UtcNow >= until)
                    return false;
                Dispatcher.Current.Pump(TimeSpan.FromMilliseconds(50));
            }
            return true;
        }

        public static void SetGps(string text)
        {
            if (text == "none")
            {
                GeoCoordinateWatcher.SetDevicePosition(GeoCoordinate.Unknown);
                return;
            }
            string[] parts = text.Split(',');
            GeoCoordinateWatcher.SetDevicePosition(new GeoCoordinate(
                double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture)));
        }

        /// <summary>Does one command line; false when the app has ended.</summary>
        public bool Command(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return Running;
            string rest = line.Trim().Substring(words[0].Length).Trim();
            switch (words[0])
            {
                case "screen":
                    output.Write(Screen());
                    break;
                case "tap":
                    Tap(rest);
                    break;
                case "type":
                    TextBox box = (TextBox)Find(words[1]);
                    box.Focus();
                    // The whole text is set at once after Focus, so a handler sees one text
                    // change. Typing on a phone's keyboard changes the text once per key.
                    box.Text = rest.Substring(words[1].Length).Trim();
                    break;
                case "enter":
                    ((UIElement)Find(words[1])).RaiseKeyDown(Key.Enter);
                    break;
                case "select":
                    object selector = Find(words[1]);
                    int index = int.Parse(words[2], CultureInfo.InvariantCulture);
                    if (selector is LoopingSelector)
                        for (int i = 0; i < Math.Abs(index); i++)
                            ((LoopingSelector)selector).Step(index > 0);
                    else
                        ((Selector)selector).SelectedIndex = index;
                    break;
                case "item":
                    ((ItemsControl)Find(words[1])).TapItem(int.Parse(words[2], CultureInfo.InvariantCulture));
                    break;
                case "map":
                    MapBase map = (MapBase)Find(words[1]);
                    if (words[2] == "zoom")
                        map.GestureZoom(double.Parse(words[3], CultureInfo.InvariantCulture));
                    else
                    {
                        string[] c = words[3].Split(',');
                        map.GesturePan(new GeoCoordinate(double.Parse(c[0], CultureInfo.InvariantCulture), double.Parse(c[1], CultureInfo.InvariantCulture)));
                    }
                    break;
                case "back":
                    frame.PressBackKey();
                    break;
                case "gps":
                    SetGps(rest);
                    break;
                case "wait":
                    Pump(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture)));
                    return Running;
                case "deactivate":
                    // The same app object, frame and pages stay in memory through Deactivated and
                    // Activated, as for a dormant app, while a real phone may also end the process
                    // and later start it again with pages rebuilt.
                    frame.LeaveForExternal();
                    service.RaiseDeactivated();
                    break;
                case "activate":
                    service.RaiseActivated();
                    frame.ReturnFromExternal();
                    break;
                case "quit":
                    // Closing is raised straight after leaving, whereas a real phone raises
                    // Closing only when the user presses back on the app's first page; leaving by
                    // the Start key gives Deactivated instead.
                    frame.LeaveForExternal();
                    Close();
                    break;
                case "tile":
                    // Starts the app from the Nth pinned tile (from 0): a running app is closed, then started fresh.
                    Uri tileUri = ShellTile.ActiveTiles.ElementAt(int.Parse(words[1], CultureInfo.InvariantCulture)).NavigationUri;
                    if (Running)
                    {
                        frame.LeaveForExternal();
                        Close();
                    }
                    IsolatedStorageSettings.Reset();
                    Start(tileUri.OriginalString);
                    break;
                default:
                    output.WriteLine("commands: screen, tap NAME|TEXT, type NAME TEXT, enter NAME, select NAME INDEX, item NAME INDEX, map NAME zoom Z, map NAME center LAT,LON, back, gps LAT,LON|none, wait SECONDS, deactivate, activate, tile N, quit");
                    break;
            }
            if (Running)
                Pump(TimeSpan.FromMilliseconds(300));
            return Running;
        }

        private void Close()
        {
            if (!Running)
                return;
            service.RaiseClosing();
            Running = false;
            output.WriteLine("[closed]");
        }

        private object Find(string name)
        {
            object found = Page.FindName(name) ?? FindInside(Page, name);
            if (found == null)
                throw new ArgumentException("no element named " + name + " on " + Page.GetType().Name);
            return found;
        }

        /// <summary>An element named inside a user control, which has its own names (e.g. the forecast view's slider).</summary>
        private static object FindInside(FrameworkElement element, string name)
        {
            foreach (object child in element.LogicalChildren)
            {
                FrameworkElement e = child as FrameworkElement;
                object found = e == null ? null : (e is UserControl ? e.FindName(name) : null) ?? FindInside(e, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>A touch on a named element, or on the app bar's button or menu item with that text.</summary>
        private void Tap(string name)
        {
            UIElement element = Page.FindName(name) as UIElement;
            if (element != null)
            {
                // Only Visibility up the parent chain is checked here; on a phone a touch also
                // misses a disabled control or one with hit testing turned off.
                for (FrameworkElement e = element as FrameworkElement; e != null; e = e.Parent)
                    if (e.Visibility != Visibility.Visible)
                        throw new ArgumentException(name + " is not shown");
                element.RaiseTap();
                return;
            }
            IApplicationBar bar = Page.ApplicationBar;
            ApplicationBarMenuItem item = bar == null ? null : bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>())
                .FirstOrDefault(i => string.Equals(i.Text, name, StringComparison.OrdinalIgnoreCase));
            if (item == null)
                throw new ArgumentException("nothing named " + name + " on " + Page.GetType().Name);
            item.RaiseClick();
        }

        /// <summary>The page's visible named elements with what they show, and the app bar.</summary>
        public string Screen()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("== " + Page.GetType().Name + " (" + frame.CurrentSource + ")");
            Describe(Page, sb, "  ");
            IApplicationBar bar = Page.ApplicationBar;
            if (bar != null && bar.IsVisible)
            {
                sb.AppendLine("  app bar: " + string.Join(" | ", bar.Buttons.Cast<ApplicationBarMenuItem>().Select(Label)));
                if (bar.MenuItems.Count > 0)
                    sb.AppendLine("  menu: " + string.Join(" | ", bar.MenuItems.Cast<ApplicationBarMenuItem>().Select(Label)));
            }
            return sb.ToString();
        }

        private static string Label(ApplicationBarMenuItem item)
        {
            return item.Text + (item.IsEnabled ? "" : " (disabled)");
        }

        private static void Describe(FrameworkElement element, StringBuilder sb, string indent)
        {
            if (element.Visibility != Visibility.Visible)
                return;
            string shown = Shows(element);
            if (!string.IsNullOrEmpty(element.Name) && !(element is Panel && shown == null))
                sb.AppendLine(indent + element.GetType().Name + " " + element.Name + (string.IsNullOrEmpty(shown) ? "" : ": " + shown));
            ItemsControl items = element as ItemsControl;
            if (items != null && !(element is Pivot))
            {
                for (int i = 0; i < items.Containers.Count; i++)
                {
                    FrameworkElement container = items.Containers[i] as FrameworkElement;
                    Pushpin pin = container as Pushpin;
                    string at = pin == null || pin.Location == null ? "" : string.Format(CultureInfo.InvariantCulture, "pin at {0:0.#####},{1:0.#####} ", pin.Location.Latitude, pin.Location.Longitude);
                    sb.AppendLine(indent + "  [" + i + "] " + at + (container == null ? "" : Texts(container)));
                }
                return;
            }
            foreach (object child in element.LogicalChildren)
                if (child is FrameworkElement)
                    Describe((FrameworkElement)child, sb, indent);
        }

        private static string Shows(FrameworkElement element)
        {
            if (element is TextBlock)
                return Quote(((TextBlock)element).Text);
            if (element is TextBox)
                return Quote(((TextBox)element).Text);
            if (element is ToggleButton)
                return (((ToggleButton)element).IsChecked == true ? "[x] " : "[ ] ") + Content(element);
            if (element is ContentControl && !(element is Pushpin))
                return Content(element);
            if (element is Selector)
                return "selected " + ((Selector)element).SelectedIndex;
            if (element is LoopingSelector)
            {
                ILoopingSelectorDataSource data = ((LoopingSelector)element).DataSource;
                return data == null ? null : "at " + Quote(Convert.ToString(data.SelectedItem));
            }
            if (element is MapBase)
            {
                MapBase map = (MapBase)element;
                return string.Format(CultureInfo.InvariantCulture, "centre {0:0.#####},{1:0.#####} zoom {2:0.##}",
                    map.TargetCenter.Latitude, map.TargetCenter.Longitude, map.TargetZoomLevel);
            }
            if (element is PerformanceProgressBar)
                return ((PerformanceProgressBar)element).IsIndeterminate ? "busy" : null;
            return null;
        }

        private static string Content(FrameworkElement element)
        {
            object content = ((ContentControl)element).Content;
            return content is string ? Quote((string)content) : content is FrameworkElement ? Texts((FrameworkElement)content) : null;
        }

        /// <summary>The texts shown inside an element.</summary>
        private static string Texts(FrameworkElement element)
        {
            List<string> texts = new List<string>();
            Collect(element, texts);
            return string.Join(" / ", texts);
        }

        private static void Collect(FrameworkElement element, List<string> texts)
        {
            if (element.Visibility != Visibility.Visible)
                return;
            if (element is TextBlock && !string.IsNullOrEmpty(((TextBlock)element).Text))
                texts.Add(((TextBlock)element).Text);
            if (element is ContentControl && ((ContentControl)element).Content is string)
                texts.Add((string)((ContentControl)element).Content);
            foreach (object child in element.LogicalChildren)
                if (child is FrameworkElement)
                    Collect((FrameworkElement)child, texts);
        }

        private static string Quote(string text)
        {
            return text == null ? "\"\"" : "\"" + text.Replace("\n", "\\n").Replace("\r", "") + "\"";
        }
    }
}
