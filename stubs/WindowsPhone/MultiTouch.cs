// Stand-in for the third-party MultiTouch.Behaviors.WP7 (no registry serves it): a small working
// replacement of its MultiTouchBehavior. It keeps the associated element's zoom (scale) within
// MinimumScale..MaximumScale and its pan (translation) such that the scaled element still covers
// its box (or stays inside it when smaller), takes pinch and drag from the device while
// TouchEnable is on and the time is past TouchEnableTime, and applies the result as a
// CompositeTransform (origin at the element's top-left corner) to the element's RenderTransform.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace MultiTouch.Behaviors.WP7
{
    public partial class MultiTouchBehavior : Behavior<FrameworkElement>
    {
        private readonly CompositeTransform transform = new CompositeTransform();

        public bool TouchEnable { get; set; } = true;
        public DateTime TouchEnableTime { get; set; }
        public double MinimumScale { get; set; } = 1;
        public double NormalScale { get; set; } = 1;
        public double MaximumScale { get; set; } = 1;
        /// <summary>Where touches count on the page; kept as set.</summary>
        public Rect TouchClipRectangle { get; set; }

        protected override void OnAttached()
        {
            AssociatedObject.RenderTransform = transform;
        }

        /// <summary>The zoom and pan now (the transform applied to the element).</summary>
        public CompositeTransform GetTransform() { return transform; }

        /// <summary>Back to the smallest zoom, moved x to the right and to the top.</summary>
        public void ResetCentered(double x)
        {
            transform.ScaleX = transform.ScaleY = MinimumScale;
            transform.TranslateX = x;
            transform.TranslateY = 0;
        }

        private bool Listening { get { return TouchEnable && DateTime.Now >= TouchEnableTime; } }

        /// <summary>
        /// Two fingers spread by factor around center (in the element's box): the scale grows by it
        /// within the limits, the point under the fingers stays. Returns whether it was taken.
        /// </summary>
        internal bool Pinch(double factor, Point center)
        {
            if (!Listening) return false;
            double s = transform.ScaleX;
            double s2 = Math.Max(MinimumScale, Math.Min(MaximumScale, s * factor));
            transform.TranslateX = center.X - (center.X - transform.TranslateX) * s2 / s;
            transform.TranslateY = center.Y - (center.Y - transform.TranslateY) * s2 / s;
            transform.ScaleX = transform.ScaleY = s2;
            KeepInside();
            return true;
        }

        /// <summary>One finger moved by (dx, dy): the pan follows. Returns whether it was taken.</summary>
        internal bool Drag(double dx, double dy)
        {
            if (!Listening) return false;
            transform.TranslateX += dx;
            transform.TranslateY += dy;
            KeepInside();
            return true;
        }

        private void KeepInside()
        {
            double w = AssociatedObject != null ? AssociatedObject.ActualWidth : 0;
            double h = AssociatedObject != null ? AssociatedObject.ActualHeight : 0;
            transform.TranslateX = Bound(transform.TranslateX, w - w * transform.ScaleX);
            transform.TranslateY = Bound(transform.TranslateY, h - h * transform.ScaleY);
        }

        /// <summary>Between 0 and the room left (negative when the scaled element is larger).</summary>
        private static double Bound(double t, double room)
        {
            return Math.Max(Math.Min(0, room), Math.Min(Math.Max(0, room), t));
        }

        /// <summary>The behaviour attached to e or to the first element under it that has one.</summary>
        internal static MultiTouchBehavior Find(UIElement e)
        {
            BehaviorCollection own = e.GetValue(Interaction.BehaviorsProperty) as BehaviorCollection;
            if (own != null)
                foreach (Behavior b in own)
                    if (b is MultiTouchBehavior) return (MultiTouchBehavior)b;
            foreach (UIElement c in new List<UIElement>(e.LogicalChildren))
            {
                MultiTouchBehavior m = Find(c);
                if (m != null) return m;
            }
            return null;
        }
    }
}
