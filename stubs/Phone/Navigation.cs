// Stand-in for the phone platform: page navigation (System.Windows.Navigation) and the phone's frame and page
// (Microsoft.Phone.Controls). The frame creates the page that a XAML path names, keeps the back stack, and calls
// OnNavigatedFrom / OnNavigatedTo / OnBackKeyPress as the phone does.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Shell;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri, NavigationMode mode) { Content = content; Uri = uri; NavigationMode = mode; }
        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public class NavigatingCancelEventArgs : CancelEventArgs
    {
        public Uri Uri { get; set; }
        public NavigationMode NavigationMode { get; set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception) { Uri = uri; Exception = exception; }
        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString) { QueryString = queryString; }
        public IDictionary<string, string> QueryString { get; private set; }
    }

    public class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }

        public bool CanGoBack { get { return frame.CanGoBack; } }
        public Uri CurrentSource { get { return frame.CurrentSource; } }
        public bool Navigate(Uri source) { return frame.Navigate(source); }
        public void GoBack() { frame.GoBack(); }
    }
}

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation { None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34 }
    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation) { Orientation = orientation; }
        public PageOrientation Orientation { get; private set; }
    }

    public class PhoneApplicationPage : Page
    {
        public PhoneApplicationPage()
        {
            State = new Dictionary<string, object>();
            Orientation = PageOrientation.Portrait;
        }

        public IApplicationBar ApplicationBar { get; set; }
        public IDictionary<string, object> State { get; private set; }
        public PageOrientation Orientation { get; set; }
        /// <summary>
        /// Left unset, this holds 0, which names no SupportedPageOrientation value; on the phone a
        /// page starts as Portrait.
        /// </summary>
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        protected virtual void OnBackKeyPress(CancelEventArgs e) { }

        internal void RaiseBackKeyPress(CancelEventArgs e) { OnBackKeyPress(e); }

        /// <summary>The phone turned: the page takes the new orientation and raises OrientationChanged.</summary>
        public void RaiseOrientationChanged(PageOrientation orientation)
        {
            Orientation = orientation;
            if (OrientationChanged != null)
                OrientationChanged(this, new OrientationChangedEventArgs(orientation));
        }
    }

    /// <summary>
    /// The phone's frame. Navigate queues the navigation on the UI queue, as the phone does; the page is the
    /// class that the XAML file at the path names (x:Class), created from the app's assembly.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<KeyValuePair<Uri, PhoneApplicationPage>> backStack = new Stack<KeyValuePair<Uri, PhoneApplicationPage>>();

        /// <summary>
        /// The frame code here raises no Navigating event and calls no navigating hook on the page,
        /// so nothing can cancel a navigation; the phone's frame raises both before it leaves a
        /// page.
        /// </summary>
        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public Uri CurrentSource { get; private set; }
        public PhoneApplicationPage CurrentPage { get { return Content as PhoneApplicationPage; } }
        public bool CanGoBack { get { return backStack.Count > 0; } }
        /// <summary>
        /// The entries are Uris; the phone's frame gives JournalEntry objects, whose Source holds
        /// the Uri.
        /// </summary>
        public IEnumerable<Uri> BackStack { get { foreach (KeyValuePair<Uri, PhoneApplicationPage> entry in backStack) yield return entry.Key; } }

        /// <summary>Raised when the back key leaves the first page: the app closes.</summary>
        public event EventHandler Exited;

        public bool Navigate(Uri source)
        {
            Dispatcher.Current.BeginInvoke(() => NavigateNow(source));
            return true;
        }

        private void NavigateNow(Uri source)
        {
            PhoneApplicationPage page;
            try
            {
                page = (PhoneApplicationPage)XamlLoader.CreatePage(source);
            }
            catch (Exception ex)
            {
                NavigationFailedEventArgs failed = new NavigationFailedEventArgs(source, ex);
                if (NavigationFailed != null)
                    NavigationFailed(this, failed);
                if (!failed.Handled)
                    throw;
                return;
            }
            PhoneApplicationPage old = CurrentPage;
            if (old != null)
            {
                Leave(old, source, NavigationMode.New);
                backStack.Push(new KeyValuePair<Uri, PhoneApplicationPage>(CurrentSource, old));
            }
            Enter(page, source, NavigationMode.New);
        }

        public void GoBack()
        {
            Dispatcher.Current.BeginInvoke(() =>
            {
                // An empty back stack is skipped silently; on the phone, GoBack with nothing to go
                // back to throws InvalidOperationException.
                if (backStack.Count == 0)
                    return;
                KeyValuePair<Uri, PhoneApplicationPage> entry = backStack.Pop();
                Leave(CurrentPage, entry.Key, NavigationMode.Back);
                Enter(entry.Value, entry.Key, NavigationMode.Back);
            });
        }

        /// <summary>The hardware back key: the page may cancel it; otherwise back, or out of the app from the first page.</summary>
        public void PressBackKey()
        {
            CancelEventArgs args = new CancelEventArgs();
            if (CurrentPage != null)
                CurrentPage.RaiseBackKeyPress(args);
            if (args.Cancel)
                return;
            if (CanGoBack)
                GoBack();
            else if (Exited != null)
                Exited(this, EventArgs.Empty);
        }

        /// <summary>The app is switched away (to another app or the start screen): the page is left for outside.</summary>
        public void LeaveForExternal()
        {
            if (CurrentPage != null)
                Leave(CurrentPage, new Uri("app://external/"), NavigationMode.New);
        }

        /// <summary>The app comes back: the same page is entered again as a back navigation.</summary>
        public void ReturnFromExternal()
        {
            if (CurrentPage != null)
                Enter(CurrentPage, CurrentSource, NavigationMode.Back);
        }

        private static void Leave(PhoneApplicationPage page, Uri to, NavigationMode mode)
        {
            page.RaiseNavigatedFrom(new NavigationEventArgs(null, to, mode));
            page.RaiseUnloaded();
        }

        private void Enter(PhoneApplicationPage page, Uri source, NavigationMode mode)
        {
            CurrentSource = source;
            Content = page;
            page.Parent = this;
            page.NavigationService = new NavigationService(this);
            page.NavigationContext = new NavigationContext(ParseQuery(source));
            NavigationEventArgs args = new NavigationEventArgs(page, source, mode);
            if (Navigated != null)
                Navigated(this, args);
            page.RaiseNavigatedTo(args);
            // Loaded is raised at once, inside the navigation; on the phone it comes later, after
            // the page is laid out.
            page.RaiseLoaded();
        }

        private static IDictionary<string, string> ParseQuery(Uri source)
        {
            Dictionary<string, string> query = new Dictionary<string, string>();
            string text = source.OriginalString;
            int start = text.IndexOf('?');
            if (start < 0)
                return query;
            foreach (string pair in text.Substring(start + 1).Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0)
                    query[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            return query;
        }
    }
}
