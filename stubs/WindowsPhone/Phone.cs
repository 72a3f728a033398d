// Stand-in for the phone SDK's pages and frame (Microsoft.Phone.Controls) and Silverlight's
// navigation (System.Windows.Navigation): PhoneApplicationFrame navigates by "/X.xaml?query" to a
// new instance of the page class named X found in the loaded assemblies, GoBack returns to the
// previous page instance, and a shown page gets the screen's size (480x800 portrait, 800x480
// landscape) with Loaded and then SizeChanged raised on its tree. Navigation runs at once on the
// calling (UI) thread.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh }

    public partial class NavigationEventArgs : EventArgs
    {
        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
        internal NavigationEventArgs(object content, Uri uri, NavigationMode mode) { Content = content; Uri = uri; NavigationMode = mode; }
    }

    public partial class NavigatingCancelEventArgs : CancelEventArgs
    {
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
        internal NavigatingCancelEventArgs(Uri uri, NavigationMode mode) { Uri = uri; NavigationMode = mode; }
    }

    public partial class NavigationFailedEventArgs : EventArgs
    {
        public Exception Exception { get; private set; }
        public Uri Uri { get; private set; }
        public bool Handled { get; set; }
        internal NavigationFailedEventArgs(Uri uri, Exception exception) { Uri = uri; Exception = exception; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public sealed partial class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; private set; }
        internal NavigationContext(IDictionary<string, string> queryString) { QueryString = queryString; }
    }

    /// <summary>A page's way to its frame.</summary>
    public sealed partial class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }
        public bool CanGoBack { get { return frame.CanGoBack; } }
        public bool Navigate(Uri source) { return frame.Navigate(source); }
        public void GoBack() { frame.GoBack(); }
    }
}

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation { None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34 }

    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }

    public partial class OrientationChangedEventArgs : EventArgs
    {
        public PageOrientation Orientation { get; private set; }
        public OrientationChangedEventArgs(PageOrientation orientation) { Orientation = orientation; }
    }

    public partial class PhoneApplicationPage : UserControl
    {
        public PageOrientation Orientation { get; set; } = PageOrientation.Portrait;
        public SupportedPageOrientation SupportedOrientations { get; set; } = SupportedPageOrientation.Portrait;
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        /// <summary>The address this page was navigated to.</summary>
        internal Uri Source;

        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;
        public event EventHandler<CancelEventArgs> BackKeyPress;

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }
        protected virtual void OnBackKeyPress(CancelEventArgs e) { if (BackKeyPress != null) BackKeyPress(this, e); }
        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e) { if (OrientationChanged != null) OrientationChanged(this, e); }

        internal void RaiseNavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void RaiseNavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
        internal void RaiseNavigatingFrom(NavigatingCancelEventArgs e) { OnNavigatingFrom(e); }
        internal void RaiseBackKeyPress(CancelEventArgs e) { OnBackKeyPress(e); }

        internal static bool IsPortrait(PageOrientation o) { return (o & PageOrientation.Portrait) != 0; }

        /// <summary>
        /// The phone turned to o: a page that supports it takes it, gets the screen's size for it and
        /// raises OrientationChanged. Returns whether the page's orientation changed.
        /// </summary>
        internal bool TakeOrientation(PageOrientation o)
        {
            bool portrait = IsPortrait(o);
            if (portrait && SupportedOrientations == SupportedPageOrientation.Landscape) return false;
            if (!portrait && SupportedOrientations == SupportedPageOrientation.Portrait) return false;
            bool changed = IsPortrait(Orientation) != portrait;
            Orientation = o;
            HostSize = portrait ? new Size(480, 800) : new Size(800, 480);
            if (changed)
                OnOrientationChanged(new OrientationChangedEventArgs(o));
            return changed;
        }
    }

    /// <summary>The app's root frame: its Content is the page shown.</summary>
    public partial class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();
        private readonly NavigationService navigationService;

        /// <summary>The phone's orientation, set by the device (Rotate).</summary>
        public PageOrientation Orientation { get; private set; } = PageOrientation.PortraitUp;
        public Uri Source { get; private set; }
        public Uri CurrentSource { get; private set; }
        public bool CanGoBack { get { return backStack.Count > 0; } }

        public event NavigatedEventHandler Navigated;
        public event NavigatingCancelEventHandler Navigating;
        public event NavigationFailedEventHandler NavigationFailed;

        public PhoneApplicationFrame()
        {
            navigationService = new NavigationService(this);
            HostSize = new Size(480, 800);
        }

        /// <summary>"/X.xaml?a=b" shows a new page of the class named X.</summary>
        public bool Navigate(Uri source)
        {
            string s = source.OriginalString;
            int q = s.IndexOf('?');
            string path = q < 0 ? s : s.Substring(0, q);
            Dictionary<string, string> query = new Dictionary<string, string>();
            if (q >= 0)
                foreach (string pair in s.Substring(q + 1).Split('&'))
                {
                    if (pair.Length == 0) continue;
                    int eq = pair.IndexOf('=');
                    string k = eq < 0 ? pair : pair.Substring(0, eq);
                    query[Uri.UnescapeDataString(k)] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                }

            if (!Leave(source, NavigationMode.New))
                return false;

            PhoneApplicationPage page;
            try
            {
                string name = path.Substring(path.LastIndexOf('/') + 1);
                if (name.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)) name = name.Substring(0, name.Length - 5);
                Type t = FindPageType(name);
                if (t == null)
                    throw new InvalidOperationException("No page class " + name + " for " + s);
                page = (PhoneApplicationPage)Activator.CreateInstance(t);
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                NavigationFailedEventArgs f = new NavigationFailedEventArgs(source, ex);
                if (NavigationFailed != null) NavigationFailed(this, f);
                if (!f.Handled) throw ex;
                return false;
            }
            page.NavigationContext = new NavigationContext(query);
            PhoneApplicationPage old = Content as PhoneApplicationPage;
            if (old != null) backStack.Push(old);
            Show(page, source, NavigationMode.New);
            return true;
        }

        /// <summary>Shows the previous page instance again.</summary>
        public void GoBack()
        {
            if (backStack.Count == 0)
                throw new InvalidOperationException("There is no page to go back to.");
            if (!Leave(null, NavigationMode.Back))
                return;
            PhoneApplicationPage page = backStack.Pop();
            Show(page, page.Source, NavigationMode.Back);
        }

        private bool Leave(Uri to, NavigationMode mode)
        {
            NavigatingCancelEventArgs e = new NavigatingCancelEventArgs(to, mode);
            if (Navigating != null) Navigating(this, e);
            PhoneApplicationPage old = Content as PhoneApplicationPage;
            if (!e.Cancel && old != null) old.RaiseNavigatingFrom(e);
            return !e.Cancel;
        }

        private void Show(PhoneApplicationPage page, Uri source, NavigationMode mode)
        {
            PhoneApplicationPage old = Content as PhoneApplicationPage;
            NavigationEventArgs e = new NavigationEventArgs(page, source, mode);
            if (old != null)
            {
                old.RaiseNavigatedFrom(e);
                RaiseUnloaded(old);
            }
            if (page.Source == null) page.Source = source;
            page.NavigationService = navigationService;
            Source = CurrentSource = source;
            Content = page;
            page.TakeOrientation(Orientation);
            if (Navigated != null) Navigated(this, e);
            page.RaiseNavigatedTo(e);
            RaiseShown(page);
        }

        private static Type FindPageType(string name)
        {
            List<Assembly> assemblies = new List<Assembly>();
            if (Application.Current != null) assemblies.Add(Application.Current.GetType().Assembly);
            assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());
            foreach (Assembly a in assemblies)
            {
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types; }
                foreach (Type t in types)
                    if (t != null && t.Name == name && typeof(PhoneApplicationPage).IsAssignableFrom(t) && !t.IsAbstract)
                        return t;
            }
            return null;
        }

        /// <summary>
        /// Raised on a page shown and on a turn of the phone: Loaded on each element of its tree,
        /// then SizeChanged on those whose size is known (both sides above 0) and differs from the
        /// last one raised.
        /// </summary>
        internal static void RaiseShown(FrameworkElement root)
        {
            List<FrameworkElement> all = new List<FrameworkElement>();
            Collect(root, all);
            foreach (FrameworkElement fe in all) fe.RaiseLoaded();
            foreach (FrameworkElement fe in all)
            {
                double w = fe.ActualWidth, h = fe.ActualHeight;
                if (w > 0 && h > 0 && (w != fe.lastSize.Width || h != fe.lastSize.Height))
                    fe.RaiseSizeChanged();
            }
        }

        internal static void RaiseUnloaded(FrameworkElement root)
        {
            List<FrameworkElement> all = new List<FrameworkElement>();
            Collect(root, all);
            foreach (FrameworkElement fe in all) fe.RaiseUnloaded();
        }

        private static void Collect(UIElement e, List<FrameworkElement> all)
        {
            FrameworkElement fe = e as FrameworkElement;
            if (fe != null) all.Add(fe);
            foreach (UIElement c in new List<UIElement>(e.LogicalChildren)) Collect(c, all);
        }

        /// <summary>
        /// The back key: the page's BackKeyPress first; unless it cancels or navigates itself, the
        /// frame goes back. Returns false when there is no page to go back to (the phone closes the app).
        /// </summary>
        internal bool PressBack()
        {
            PhoneApplicationPage page = Content as PhoneApplicationPage;
            CancelEventArgs e = new CancelEventArgs();
            if (page != null) page.RaiseBackKeyPress(e);
            if (e.Cancel || Content != page) return true;
            if (!CanGoBack) return false;
            GoBack();
            return true;
        }

        /// <summary>The phone turned: the page shown takes the orientation and its tree gets Loaded and SizeChanged.</summary>
        internal void Rotate(PageOrientation o)
        {
            Orientation = o;
            HostSize = PhoneApplicationPage.IsPortrait(o) ? new Size(480, 800) : new Size(800, 480);
            PhoneApplicationPage page = Content as PhoneApplicationPage;
            if (page == null) return;
            page.TakeOrientation(o);
            RaiseShown(page);
        }
    }
}
