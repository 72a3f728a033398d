// The device: creates the real App, raises Launching, navigates RootFrame to /MainPage.xaml (or
// /MainPage.xaml?token=NAME when the script's first line is "token NAME"), then plays one user
// action a line, pumping the UI thread between them, and prints what the user would see.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using MultiTouch.Behaviors.WP7;

namespace Phone
{
    public class Device
    {
        private readonly TextWriter output;
        private DraraRio.PhotoStudio.App app;

        public Device(TextWriter output)
        {
            this.output = output;
        }

        public PhoneApplicationPage Page { get { return (PhoneApplicationPage)app.RootFrame.Content; } }

        /// <summary>Plays the script; returns 0, or 1 when an action failed.</summary>
        public int Run(IEnumerable<string> script)
        {
            List<string> lines = script.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")).ToList();
            string start = "/MainPage.xaml";
            if (lines.Count > 0 && lines[0].StartsWith("token "))
            {
                start += "?token=" + lines[0].Substring(6).Trim();
                lines.RemoveAt(0);
            }
            Start(start);
            foreach (string line in lines)
            {
                try
                {
                    if (!Act(line))
                        break;
                }
                catch (Exception ex)
                {
                    output.WriteLine("error: " + line + ": " + ex.Message);
                    return 1;
                }
            }
            return 0;
        }

        public void Start(string uri)
        {
            Microsoft.Phone.Device.Output = output;
            UIThread.Install();
            app = new DraraRio.PhotoStudio.App();
            PhoneApplicationService.Current.RaiseLaunching();
            app.RootFrame.Navigate(new Uri(uri, UriKind.Relative));
            Pump();
        }

        private void Pump()
        {
            UIThread.Pump();
        }

        /// <summary>Plays one action; false when the script ends (close).</summary>
        public bool Act(string line)
        {
            string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string rest = line.Substring(w[0].Length).Trim();
            switch (w[0])
            {
                case "camera": Microsoft.Phone.Device.NextCameraPhoto = rest == "cancel" ? null : rest; break;
                case "choose": Microsoft.Phone.Device.NextChooserPhoto = rest == "cancel" ? null : rest; break;
                case "answer": Microsoft.Phone.Device.NextMessageBoxAnswer = rest == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel; break;
                case "menu": Menu(rest); break;
                case "tap": Tap(Shown(w[1])); break;
                case "touch": Touch(Shown(w[1]), D(w[2]), D(w[3])); break;
                case "drag": Drag(Find(w[1]), D(w[2]), D(w[3]), D(w[4]), D(w[5])); break;
                case "pinch": Pinch(Find(w[1]), D(w[2])); break;
                case "doubletap": Listener(Find(w[1])).RaiseDoubleTap(Find(w[1]), Center(Find(w[1]))); break;
                case "type": Type(Find(w[1]), rest.Substring(w[1].Length).Trim()); break;
                case "back": if (!app.RootFrame.PressBack()) { Close(); return false; } break;
                case "rotate": app.RootFrame.Rotate(w[1] == "landscape" ? PageOrientation.LandscapeLeft : PageOrientation.PortraitUp); break;
                case "wait": UIThread.PumpFor(int.Parse(w[1])); break;
                case "show": Show(); break;
                case "shot": Shot(rest); break;
                case "deactivate": PhoneApplicationService.Current.RaiseDeactivated(); break;
                case "activate": PhoneApplicationService.Current.RaiseActivated(); break;
                case "close": Close(); return false;
                default: throw new ArgumentException("unknown action");
            }
            Pump();
            return true;
        }

        private static double D(string s) { return double.Parse(s, CultureInfo.InvariantCulture); }

        /// <summary>An element of the shown page by x:Name; dotted names go into user controls.</summary>
        public FrameworkElement Find(string name)
        {
            FrameworkElement e = Page;
            foreach (string part in name.Split('.'))
            {
                FrameworkElement next = e.FindName(part) as FrameworkElement;
                if (next == null && e is UserControl && ((UserControl)e).Content is FrameworkElement)
                    next = ((FrameworkElement)((UserControl)e).Content).FindName(part) as FrameworkElement;
                e = next ?? throw new ArgumentException("no element " + name);
            }
            return e;
        }

        /// <summary>An element the user can reach: it and its parents are visible.</summary>
        private FrameworkElement Shown(string name)
        {
            FrameworkElement e = Find(name);
            for (UIElement u = e; u != null; u = u.VisualParent)
                if (u.Visibility == Visibility.Collapsed)
                    throw new ArgumentException(name + " is not shown");
            return e;
        }

        private static IEnumerable<UIElement> Tree(UIElement e, bool visibleOnly)
        {
            if (visibleOnly && e.Visibility == Visibility.Collapsed)
                yield break;
            yield return e;
            foreach (UIElement c in e.LogicalChildren)
                foreach (UIElement d in Tree(c, visibleOnly))
                    yield return d;
        }

        private void Menu(string header)
        {
            foreach (UIElement e in Tree(Page, true))
            {
                ContextMenu menu = ContextMenuService.GetContextMenu(e);
                MenuItem item = menu == null ? null : menu.Items.OfType<MenuItem>().FirstOrDefault(i => (i.Header as string) == header);
                if (item == null)
                    continue;
                menu.IsOpen = true;
                Pump();
                if (!item.Tap())
                    output.WriteLine("menu " + header + ": disabled");
                menu.IsOpen = false;
                return;
            }
            throw new ArgumentException("no menu item " + header);
        }

        private static Point Center(FrameworkElement e) { return new Point(e.ActualWidth / 2, e.ActualHeight / 2); }

        private void Tap(FrameworkElement e)
        {
            // a user control that is a button inside (a gallery image) is clicked through it
            ButtonBase b = e as ButtonBase ?? (e is UserControl ? ((UserControl)e).Content as ButtonBase : null);
            if (b != null)
                b.RaiseClick();
            else
            {
                Point c = Center(e);
                Touch(e, c.X, c.Y);
            }
        }

        private MouseButtonEventArgs At(FrameworkElement e, double x, double y)
        {
            Point o = e.TransformToVisual(Page).Transform(new Point(0, 0));
            return new MouseButtonEventArgs { OriginalSource = e, Root = Page, RootPoint = new Point(o.X + x, o.Y + y) };
        }

        /// <summary>Mouse events bubble from the element up its parents until handled.</summary>
        private static void Bubble(UIElement e, MouseEventArgs args, Action<UIElement, MouseEventArgs> raise)
        {
            for (; e != null && !args.Handled; e = e.VisualParent)
                raise(e, args);
        }

        private void Touch(FrameworkElement e, double x, double y)
        {
            e.RaiseMouseEnter(At(e, x, y));
            Bubble(e, At(e, x, y), (u, a) => u.RaiseMouseLeftButtonDown((MouseButtonEventArgs)a));
            Pump();
            Bubble(e, At(e, x, y), (u, a) => u.RaiseMouseMove(a));
            Pump();
            Bubble(e, At(e, x, y), (u, a) => u.RaiseMouseLeftButtonUp((MouseButtonEventArgs)a));
            e.RaiseMouseLeave(At(e, x, y));
        }

        private static GestureListener Listener(UIElement e)
        {
            return GestureService.Find(e) ?? throw new ArgumentException("no gesture listener");
        }

        /// <summary>One finger dragged: the gesture listener hears it, and the multi-touch behaviour
        /// under the element, if any, pans with it when it listens.</summary>
        private void Drag(FrameworkElement e, double x1, double y1, double x2, double y2)
        {
            Listener(e).RaiseDrag(e, new Point(x1, y1), new Point(x2, y2));
            MultiTouchBehavior b = MultiTouchBehavior.Find(e);
            if (b == null)
                return;
            if (b.TouchEnable)
                WaitForTouch(b);
            b.Drag(x2 - x1, y2 - y1);
        }

        /// <summary>A user's fingers come after the behaviour's enable time.</summary>
        private static void WaitForTouch(MultiTouchBehavior b)
        {
            while (DateTime.Now < b.TouchEnableTime)
                System.Threading.Thread.Sleep(1);
        }

        /// <summary>Two fingers on the element: the multi-touch behaviour under it zooms.</summary>
        private void Pinch(FrameworkElement e, double factor)
        {
            MultiTouchBehavior b = MultiTouchBehavior.Find(e) ?? throw new ArgumentException("no multi-touch behaviour");
            WaitForTouch(b);
            if (!b.Pinch(factor, Center(e)))
                output.WriteLine("pinch: not taken");
        }

        private void Close()
        {
            PhoneApplicationService.Current.RaiseClosing();
            Pump();
        }

        private void Type(FrameworkElement e, string text)
        {
            TextBox t = (TextBox)e;
            t.Text = text;
            t.RaiseKeyUp(new KeyEventArgs { Key = Key.Enter, OriginalSource = t });
        }

        /// <summary>The visible texts of the shown page: text blocks, button contents, menu headers.</summary>
        public void Show()
        {
            output.WriteLine("page " + Page.GetType().Name + " (" + Page.Orientation + ")");
            foreach (UIElement e in Tree(Page, true))
            {
                TextBlock tb = e as TextBlock;
                if (tb != null && !string.IsNullOrEmpty(tb.Text))
                    output.WriteLine("  text: " + tb.Text);
                ContentControl cc = e as ContentControl;
                if (cc != null && cc.Content is string)
                    output.WriteLine("  button: " + cc.Content);
                TextBox tx = e as TextBox;
                if (tx != null && !string.IsNullOrEmpty(tx.Text))
                    output.WriteLine("  textbox: " + tx.Text);
                ContextMenu menu = ContextMenuService.GetContextMenu(e);
                if (menu != null)
                    output.WriteLine("  menu: " + string.Join(" | ", menu.Items.OfType<MenuItem>().Select(i => i.Header)));
            }
        }

        /// <summary>The picture shown by the page's image element: the visible image with a picture,
        /// the last in the tree (a preview stands over the image), not a slider's histogram.</summary>
        public BitmapSource ShownPicture()
        {
            return Tree(Page, true).OfType<Image>().Where(i => !InSlider(i)).Select(i => i.Source as BitmapSource).LastOrDefault(s => s != null && s.PixelWidth > 0);
        }

        private static bool InSlider(UIElement e)
        {
            for (; e != null; e = e.VisualParent)
                if (e is DraraRio.Phone.Controls.HSlider) return true;
            return false;
        }

        private void Shot(string file)
        {
            BitmapSource s = ShownPicture();
            if (s == null)
            {
                output.WriteLine("shot: no picture");
                return;
            }
            WriteableBitmap w = new WriteableBitmap(s);
            using (FileStream f = File.Create(file))
                ImageCodec.EncodePng(w.Pixels, w.PixelWidth, w.PixelHeight, f);
            output.WriteLine("shot " + file + ": " + w.PixelWidth + "x" + w.PixelHeight);
        }
    }
}
