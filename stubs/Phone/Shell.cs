// Stand-in for the phone platform: the shell (Microsoft.Phone.Shell: app bar, system tray, the app's lifetime
// service, the start screen's secondary tiles), tasks, device information and the store's licence (Microsoft.Phone.Tasks, .Info, .Marketplace).
// Devices and services have no logic of their own: they report what they were asked or a fixed answer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        bool IsMenuEnabled { get; set; }
        Color BackgroundColor { get; set; }
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    public interface IApplicationBarMenuItem
    {
        string Text { get; set; }
        bool IsEnabled { get; set; }
        event EventHandler Click;
    }

    /// <summary>The page's app bar: keeps its buttons and menu items, each with its Click.</summary>
    public class ApplicationBar : DependencyObject, IApplicationBar
    {
        public ApplicationBar()
        {
            IsVisible = true;
            Buttons = new ArrayList();
            MenuItems = new ArrayList();
        }

        public bool IsVisible { get; set; }
        public bool IsMenuEnabled { get; set; }
        public Color BackgroundColor { get; set; }
        public IList Buttons { get; private set; }
        public IList MenuItems { get; private set; }

        internal override void AddChild(object child)
        {
            if (child is ApplicationBarIconButton)
                Buttons.Add(child);
            else
                MenuItems.Add(child);
        }
    }

    public class ApplicationBarMenuItem : DependencyObject, IApplicationBarMenuItem
    {
        public ApplicationBarMenuItem() { IsEnabled = true; }
        public ApplicationBarMenuItem(string text) : this() { Text = text; }

        public string Text { get; set; }
        public bool IsEnabled { get; set; }
        public event EventHandler Click;

        /// <summary>A tap on the item; a disabled one does nothing.</summary>
        public void RaiseClick()
        {
            if (IsEnabled && Click != null)
                Click(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public ApplicationBarIconButton() { }
        public Uri IconUri { get; set; }
    }

    public static class SystemTray
    {
        public static bool IsVisible { get; set; }
        public static void SetIsVisible(DependencyObject element, bool value) { IsVisible = value; }
    }

    public class LaunchingEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }

    /// <summary>The app's lifetime: State survives a deactivation; the host raises the four events.</summary>
    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
            State = new Dictionary<string, object>();
        }

        public static PhoneApplicationService Current { get; private set; }
        public IDictionary<string, object> State { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public void RaiseLaunching() { if (Launching != null) Launching(this, new LaunchingEventArgs()); }
        public void RaiseClosing() { if (Closing != null) Closing(this, new ClosingEventArgs()); }
        public void RaiseActivated() { if (Activated != null) Activated(this, new ActivatedEventArgs()); }
        public void RaiseDeactivated() { if (Deactivated != null) Deactivated(this, new DeactivatedEventArgs()); }
    }

    public abstract class ShellTileData
    {
    }

    /// <summary>What a tile shows: kept, not drawn (the images need not be real).</summary>
    public class StandardTileData : ShellTileData
    {
        public Uri BackgroundImage { get; set; }
        public Uri BackBackgroundImage { get; set; }
    }

    /// <summary>
    /// The start screen's secondary tiles, each with the URL that starts the app from it. The URLs are kept in a
    /// small file in isolated storage, so that a new phone process (the host's `tile N`) finds them.
    /// </summary>
    public class ShellTile
    {
        private const string TilesFile = "__ShellTiles";
        private static List<ShellTile> tiles;

        private ShellTile(Uri navigationUri) { NavigationUri = navigationUri; }

        public Uri NavigationUri { get; private set; }

        public static IEnumerable<ShellTile> ActiveTiles { get { return Tiles().ToArray(); } }

        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            Tiles().Add(new ShellTile(navigationUri));
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamWriter writer = new StreamWriter(store.OpenFile(TilesFile, FileMode.Append, FileAccess.Write)))
                writer.WriteLine(navigationUri.OriginalString);
            Console.WriteLine("[tile] pinned " + navigationUri.OriginalString);
        }

        private static List<ShellTile> Tiles()
        {
            if (tiles == null)
            {
                tiles = new List<ShellTile>();
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (store.FileExists(TilesFile))
                        using (StreamReader reader = new StreamReader(store.OpenFile(TilesFile, FileMode.Open, FileAccess.Read)))
                            for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                                tiles.Add(new ShellTile(new Uri(line, UriKind.Relative)));
                }
            }
            return tiles;
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType { Applications = 1, Music = 2 }

    /// <summary>Opens the store's page of an entry: here it only reports what it was asked.</summary>
    public class MarketplaceDetailTask
    {
        /// <summary>Every store page opened, in order (for the host and tests).</summary>
        public static readonly List<string> Shown = new List<string>();

        public string ContentIdentifier { get; set; }
        public MarketplaceContentType ContentType { get; set; } = MarketplaceContentType.Applications;

        public void Show()
        {
            string entry = ContentType + " " + (ContentIdentifier ?? "(this app)");
            Shown.Add(entry);
            Console.WriteLine("[store] opens " + entry);
        }
    }
}

namespace Microsoft.Phone.Info
{
    /// <summary>A fixed device identity.</summary>
    public static class DeviceExtendedProperties
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>
        {
            { "DeviceUniqueId", new byte[] { 0x3a, 0x91, 0x07, 0xc4, 0x5e, 0x22, 0xb8, 0x10, 0x6d, 0xf3, 0x48, 0x9c, 0x01, 0x77, 0xae, 0x35, 0xd2, 0x6b, 0x90, 0x1f } },
            { "DeviceManufacturer", "PhoneHost" },
            { "DeviceName", "StandIn" },
            { "DeviceHardwareVersion", "1.0" },
            { "DeviceFirmwareVersion", "2175.2" },
            { "DeviceTotalMemory", 536870912L },
        };

        public static object GetValue(string propertyName)
        {
            return values[propertyName];
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    /// <summary>The store's licence: trial (unpaid), unless a test's own call says otherwise.</summary>
    public class LicenseInformation
    {
        internal static bool trial = true;

        public bool IsTrial()
        {
            return trial;
        }
    }
}
