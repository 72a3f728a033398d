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
    public partial class NavigationEventArgs : EventArgs { }

    public partial class NavigationFailedEventArgs : EventArgs { }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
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
        public void GoBack() { frame.GoBack(); }
    }
}

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation { Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34 }

    public enum SupportedPageOrientation { PortraitOrLandscape = 3 }

    public partial class OrientationChangedEventArgs : EventArgs
    {
        public PageOrientation Orientation { get; private set; }
        public OrientationChangedEventArgs(PageOrientation orientation) { Orientation = orientation; }
    }

    public partial class PhoneApplicationPage : UserControl
    {
        public PageOrientation Orientation { get; set; } = PageOrientation.Portrait;
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }

        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;
        public event EventHandler<CancelEventArgs> BackKeyPress;

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnBackKeyPress(CancelEventArgs e) { if (BackKeyPress != null) BackKeyPress(this, e); }
        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e) { if (OrientationChanged != null) OrientationChanged(this, e); }

        internal void RaiseNavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void RaiseBackKeyPress(CancelEventArgs e) { OnBackKeyPress(e); }

        internal static bool IsPortrait(PageOrientation o) { return (o & PageOrientation.Portrait) != 0; }

        /// <summary>
        /// The phone turned to o: the page (all of the project's support both) takes it, gets the
        /// screen's size for it and raises OrientationChanged when it changed.
        /// </summary>
        internal void TakeOrientation(PageOrientation o)
        {
            bool portrait = IsPortrait(o);
            bool changed = IsPortrait(Orientation) != portrait;
            Orientation = o;
            HostSize = portrait ? new Size(480, 800) : new Size(800, 480);
            if (changed)
                OnOrientationChanged(new OrientationChangedEventArgs(o));
        }
    }

    /// <summary>The app's root frame: its Content is the page shown.</summary>
    public partial class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();
        private readonly NavigationService navigationService;

        /// <summary>The phone's orientation, set by the device (Rotate).</summary>
        public PageOrientation Orientation { get; private set; } = PageOrientation.PortraitUp;
        public bool CanGoBack { get { return backStack.Count > 0; } }

        public event NavigatedEventHandler Navigated;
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
                if (NavigationFailed != null) NavigationFailed(this, new NavigationFailedEventArgs());
                throw ex;
            }
            page.NavigationContext = new NavigationContext(query);
            PhoneApplicationPage old = Content as PhoneApplicationPage;
            if (old != null) backStack.Push(old);
            Show(page);
            return true;
        }

        /// <summary>Shows the previous page instance again.</summary>
        public void GoBack()
        {
            if (backStack.Count == 0)
                throw new InvalidOperationException("There is no page to go back to.");
            Show(backStack.Pop());
        }

        private void Show(PhoneApplicationPage page)
        {
            PhoneApplicationPage old = Content as PhoneApplicationPage;
            NavigationEventArgs e = new NavigationEventArgs();
            if (old != null)
                RaiseUnloaded(old);
            page.NavigationService = navigationService;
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
        /// The back key: the page's BackKeyPress first; unless it cancels, the frame goes back, as
        /// the phone does even when the handler went back itself. Returns false when there is no
        /// page to go back to (the phone closes the app).
        /// </summary>
        internal bool PressBack()
        {
            PhoneApplicationPage page = Content as PhoneApplicationPage;
            CancelEventArgs e = new CancelEventArgs();
            if (page != null) page.RaiseBackKeyPress(e);
            if (e.Cancel) return true;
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
