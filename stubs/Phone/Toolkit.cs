// Stand-in for the phone platform: the phone controls and the toolkit's controls (Microsoft.Phone.Controls and
// .Primitives: pivot, list picker, toggle switch, progress bar, looping selector), and the two ad libraries
// (SOMAWP7, Microsoft.Advertising), which show no ads and only keep what they were asked.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class Pivot : Selector
    {
        public object Title { get; set; }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class ListPicker : Selector
    {
        public object Header { get; set; }
    }

    public class ToggleSwitch : ToggleButton
    {
        public object Header { get; set; }
    }

    public class PerformanceProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }
}

namespace Microsoft.Phone.Controls.Primitives
{
    public interface ILoopingSelectorDataSource
    {
        object GetNext(object relativeTo);
        object GetPrevious(object relativeTo);
        object SelectedItem { get; set; }
        event EventHandler<SelectionChangedEventArgs> SelectionChanged;
    }

    /// <summary>The looping list of the toolkit: shows its DataSource's selected item; a step moves to the next or previous one.</summary>
    public class LoopingSelector : Control
    {
        public ILoopingSelectorDataSource DataSource { get; set; }
        public bool IsExpanded { get; set; }

        public static void OnIsExpandedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) { }

        /// <summary>The user scrolls one slot on (or back) and lets go: that slot becomes the selected item.</summary>
        public void Step(bool forward)
        {
            object current = DataSource.SelectedItem;
            DataSource.SelectedItem = forward ? DataSource.GetNext(current) : DataSource.GetPrevious(current);
        }
    }
}

namespace SOMAWP7
{
    public class SomaAdViewer : UserControl
    {
        public delegate void OnAdAvailable(object sender, EventArgs e);
        public delegate void OnAdError(object sender, string ErrorCode, string ErrorDescription);

        public int Pub { get; set; }
        public int Adspace { get; set; }
        public int PopupAdDuration { get; set; }
        public bool ShowErrors { get; set; }
        public bool Debug { get; set; }
        public bool Running { get; private set; }
        public event OnAdAvailable NewAdAvailable;
        public event OnAdError AdError;

        public void InitializeComponent() { }
        public void StartAds() { Running = true; }
        public void StopAds() { Running = false; }
    }
}

namespace Microsoft.Advertising
{
    public class AdErrorEventArgs : EventArgs
    {
        public AdErrorEventArgs(Exception error) { Error = error; }
        public Exception Error { get; private set; }
    }
}

namespace Microsoft.Advertising.Mobile.UI
{
    public class AdControl : Control
    {
        public string ApplicationId { get; set; }
        public string AdUnitId { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool IsAutoCollapseEnabled { get; set; }
        public event EventHandler AdRefreshed;
        public event EventHandler<Microsoft.Advertising.AdErrorEventArgs> ErrorOccurred;
    }
}
