// Stand-in for System.Windows.Input of Silverlight: the mouse (one finger on the phone) and key
// events, raised by the device.
using System;
using System.Windows;

namespace System.Windows.Input
{
    public partial class MouseEventArgs : RoutedEventArgs
    {
        /// <summary>The point on the screen's root; GetPosition makes it relative to an element.</summary>
        internal Point RootPoint;
        internal UIElement Root;
        public bool Handled { get; set; }

        public Point GetPosition(UIElement relativeTo)
        {
            if (relativeTo == null)
                return RootPoint;
            Point o = relativeTo.TransformToVisual(Root).Transform(new Point(0, 0));
            return new Point(RootPoint.X - o.X, RootPoint.Y - o.Y);
        }
    }

    public partial class MouseButtonEventArgs : MouseEventArgs { }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public enum Key { None, Enter }

    public partial class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
}
