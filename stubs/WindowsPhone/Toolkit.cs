// Stand-in for the Silverlight for Windows Phone Toolkit (Microsoft.Phone.Controls): the context
// menu that a hold opens on an element (ContextMenuService, ContextMenu, MenuItem with its
// Command) and the gesture listener (GestureService, GestureListener and its gesture events).
// The device holds, taps and drags through the internal members; nothing is drawn.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Microsoft.Phone.Controls
{
    public static partial class ContextMenuService
    {
        /// <summary>Setting a menu on an element makes the element its parent: the menu's DataContext is the element's.</summary>
        public static readonly DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached("ContextMenu", typeof(ContextMenu), typeof(ContextMenuService), new PropertyMetadata(null, OnContextMenuChanged));

        public static ContextMenu GetContextMenu(DependencyObject element) { return (ContextMenu)element.GetValue(ContextMenuProperty); }
        public static void SetContextMenu(DependencyObject element, ContextMenu value) { element.SetValue(ContextMenuProperty, value); }

        private static void OnContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContextMenu menu = e.NewValue as ContextMenu;
            if (menu != null) menu.VisualParent = d as UIElement;
        }
    }

    public partial class ContextMenu : Control
    {
        private bool isOpen;
        public ItemCollection Items { get; private set; }

        public event RoutedEventHandler Opened;
        public event RoutedEventHandler Closed;

        public ContextMenu() { Items = new ItemCollection(this); }

        /// <summary>Opening raises Opened, closing Closed.</summary>
        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                if (isOpen == value) return;
                isOpen = value;
                if (value)
                {
                    if (Opened != null) Opened(this, new RoutedEventArgs { OriginalSource = this });
                }
                else if (Closed != null) Closed(this, new RoutedEventArgs { OriginalSource = this });
            }
        }
    }

    public partial class MenuItem : Control
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(MenuItem), new PropertyMetadata(null));
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(MenuItem), new PropertyMetadata(null));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(MenuItem), new PropertyMetadata(null));

        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
        public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }
        public object CommandParameter { get { return GetValue(CommandParameterProperty); } set { SetValue(CommandParameterProperty, value); } }

        public event RoutedEventHandler Click;

        internal bool CanRun()
        {
            ICommand c = Command;
            return c == null || c.CanExecute(CommandParameter);
        }

        /// <summary>
        /// A tap: when the item's Command is absent or can execute, the menu closes, Click is
        /// raised and the Command executes; returns false (and does nothing) when it is disabled.
        /// </summary>
        internal bool Tap()
        {
            if (!CanRun()) return false;
            ContextMenu menu = VisualParent as ContextMenu;
            if (menu != null) menu.IsOpen = false;
            if (Click != null) Click(this, new RoutedEventArgs { OriginalSource = this });
            ICommand c = Command;
            if (c != null) c.Execute(CommandParameter);
            return true;
        }
    }

    public static partial class GestureService
    {
        public static readonly DependencyProperty GestureListenerProperty = DependencyProperty.RegisterAttached("GestureListener", typeof(GestureListener), typeof(GestureService), new PropertyMetadata(null));

        public static void SetGestureListener(DependencyObject obj, GestureListener value) { obj.SetValue(GestureListenerProperty, value); }

        /// <summary>The listener that hears gestures on e: its own or the nearest of its parents'.</summary>
        internal static GestureListener Find(UIElement e)
        {
            for (; e != null; e = e.VisualParent)
            {
                GestureListener l = e.GetValue(GestureListenerProperty) as GestureListener;
                if (l != null) return l;
            }
            return null;
        }
    }

    public partial class GestureEventArgs : EventArgs
    {
        /// <summary>The point on the tree's root; GetPosition makes it relative to an element.</summary>
        internal Point RootPoint;
        internal UIElement Root;
        public bool Handled { get; set; }
        public object OriginalSource { get; internal set; }

        public Point GetPosition(UIElement relativeTo)
        {
            if (relativeTo == null) return RootPoint;
            Point o = relativeTo.TransformToVisual(Root).Transform(new Point(0, 0));
            return new Point(RootPoint.X - o.X, RootPoint.Y - o.Y);
        }

        /// <summary>Places the gesture at p, relative to element e.</summary>
        internal T At<T>(UIElement e, Point p) where T : GestureEventArgs
        {
            UIElement root = e;
            while (root.VisualParent != null) root = root.VisualParent;
            Point o = e.TransformToVisual(root).Transform(new Point(0, 0));
            Root = root;
            RootPoint = new Point(o.X + p.X, o.Y + p.Y);
            OriginalSource = e;
            return (T)this;
        }
    }

    public partial class DragStartedGestureEventArgs : GestureEventArgs { }

    public partial class DragDeltaGestureEventArgs : GestureEventArgs
    {
        public double HorizontalChange { get; internal set; }
        public double VerticalChange { get; internal set; }
    }

    public partial class DragCompletedGestureEventArgs : GestureEventArgs
    {
        public double HorizontalChange { get; internal set; }
        public double VerticalChange { get; internal set; }
    }

    public partial class GestureListener : DependencyObject
    {
        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> DoubleTap;
        public event EventHandler<GestureEventArgs> Hold;
        public event EventHandler<DragStartedGestureEventArgs> DragStarted;
        public event EventHandler<DragDeltaGestureEventArgs> DragDelta;
        public event EventHandler<DragCompletedGestureEventArgs> DragCompleted;

        internal void RaiseDoubleTap(UIElement e, Point p) { if (DoubleTap != null) DoubleTap(e, new GestureEventArgs().At<GestureEventArgs>(e, p)); }

        /// <summary>A drag on e from one point to another (relative to e): started, one delta, completed.</summary>
        internal void RaiseDrag(UIElement e, Point from, Point to)
        {
            double dx = to.X - from.X, dy = to.Y - from.Y;
            if (DragStarted != null) DragStarted(e, new DragStartedGestureEventArgs().At<DragStartedGestureEventArgs>(e, from));
            if (DragDelta != null) DragDelta(e, new DragDeltaGestureEventArgs { HorizontalChange = dx, VerticalChange = dy }.At<DragDeltaGestureEventArgs>(e, to));
            if (DragCompleted != null) DragCompleted(e, new DragCompletedGestureEventArgs { HorizontalChange = dx, VerticalChange = dy }.At<DragCompletedGestureEventArgs>(e, to));
        }
    }
}
