// Stand-in for Silverlight's UIElement and FrameworkElement: plain properties, ordinary .NET
// events that the device raises where the phone would. No layout engine: sizes follow PLATFORM.md
// rule 1 (Width/Height when set, else the parent's less this element's Margin).
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public partial class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));

        public Visibility Visibility { get { return (Visibility)GetValue(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }
        public Transform RenderTransform { get; set; }
        public Geometry Clip { get; set; }
        public bool IsHitTestVisible { get; set; } = true;

        /// <summary>The element that holds this one in the tree (set by the panels and content hosts).</summary>
        internal UIElement VisualParent;

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;
        public event KeyEventHandler KeyUp;

        internal void RaiseMouseLeftButtonDown(MouseButtonEventArgs e) { if (MouseLeftButtonDown != null) MouseLeftButtonDown(this, e); }
        internal void RaiseMouseLeftButtonUp(MouseButtonEventArgs e) { if (MouseLeftButtonUp != null) MouseLeftButtonUp(this, e); }
        internal void RaiseMouseMove(MouseEventArgs e) { if (MouseMove != null) MouseMove(this, e); }
        internal void RaiseMouseEnter(MouseEventArgs e) { if (MouseEnter != null) MouseEnter(this, e); }
        internal void RaiseMouseLeave(MouseEventArgs e) { if (MouseLeave != null) MouseLeave(this, e); }
        internal void RaiseKeyUp(KeyEventArgs e) { if (KeyUp != null) KeyUp(this, e); }

        /// <summary>The elements this one holds directly (panel children, content, child).</summary>
        internal virtual IEnumerable<UIElement> LogicalChildren { get { yield break; } }

        /// <summary>Offset of this element's top-left corner from its visual parent's.</summary>
        internal virtual Point OffsetInParent()
        {
            FrameworkElement fe = this as FrameworkElement;
            double x = fe != null ? fe.Margin.Left : 0, y = fe != null ? fe.Margin.Top : 0;
            // Canvas.Left and Canvas.Top are added whatever the parent is, whereas Silverlight
            // applies them only inside a Canvas. Alignment never shifts the offset here, so a
            // centred element still sits at its margin.
            x += Controls.Canvas.GetLeft(this);
            y += Controls.Canvas.GetTop(this);
            if (VisualParent is Controls.Grid)
            {
                Controls.Grid g = (Controls.Grid)VisualParent;
                y += g.RowOffset(Controls.Grid.GetRow(this));
                x += g.ColumnOffset(Controls.Grid.GetColumn(this));
            }
            // Only a TranslateTransform moves the point; a scale, rotation or group in
            // RenderTransform is ignored here, unlike Silverlight, which applies the whole
            // transform.
            TranslateTransform tt = RenderTransform as TranslateTransform;
            if (tt != null) { x += tt.X; y += tt.Y; }
            return new Point(x, y);
        }

        /// <summary>
        /// Does nothing here, since nothing is laid out; in Silverlight it marks the element to be
        /// measured again on the next layout pass.
        /// </summary>
        public void InvalidateMeasure() { }

        public GeneralTransform TransformToVisual(UIElement visual)
        {
            Point p = new Point(0, 0);
            for (UIElement e = this; e != null && e != visual; e = e.VisualParent)
            {
                Point o = e.OffsetInParent();
                p = new Point(p.X + o.X, p.Y + o.Y);
            }
            return new TranslateTransform { X = p.X, Y = p.Y };
        }

    }

    public partial class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), new PropertyMetadata(new Thickness()));
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), new PropertyMetadata(null));

        public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public Thickness Margin { get { return (Thickness)GetValue(MarginProperty); } set { SetValue(MarginProperty, value); } }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
        public string Name { get; set; }
        public Style Style { get; set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        /// <summary>The size the device gives a page (its screen); none for other elements.</summary>
        internal Size? HostSize;

        /// <summary>Inherited down the tree, as on the phone.</summary>
        public object DataContext
        {
            get
            {
                object v = ReadLocalValue(DataContextProperty);
                if (v != DependencyProperty.UnsetValue)
                    return v;
                FrameworkElement p = VisualParent as FrameworkElement;
                return p != null ? p.DataContext : null;
            }
            set { SetValue(DataContextProperty, value); }
        }

        public double ActualWidth
        {
            get
            {
                // Computed on each read, not by a layout pass, and HorizontalAlignment is ignored.
                // An element without Width always stretches to its parent's width (or its grid
                // column's) less its margins, where Silverlight would size a non-stretched element
                // to its content.
                if (!double.IsNaN(Width)) return Width;
                if (HostSize.HasValue) return HostSize.Value.Width;
                FrameworkElement p = VisualParent as FrameworkElement;
                if (p == null) return 0;
                double w = p.ActualWidth;
                if (p is Controls.Grid) w = ((Controls.Grid)p).ColumnWidth(Controls.Grid.GetColumn(this), Controls.Grid.GetColumnSpan(this));
                return Math.Max(0, w - Margin.Left - Margin.Right);
            }
        }

        public double ActualHeight
        {
            get
            {
                if (!double.IsNaN(Height)) return Height;
                if (HostSize.HasValue) return HostSize.Value.Height;
                FrameworkElement p = VisualParent as FrameworkElement;
                if (p == null) return 0;
                double h = p.ActualHeight;
                if (p is Controls.Grid) h = ((Controls.Grid)p).RowHeight(Controls.Grid.GetRow(this));
                return Math.Max(0, h - Margin.Top - Margin.Bottom);
            }
        }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event SizeChangedEventHandler SizeChanged;

        internal Size lastSize;

        internal void RaiseLoaded() { if (Loaded != null) Loaded(this, new RoutedEventArgs { OriginalSource = this }); }
        internal void RaiseUnloaded() { if (Unloaded != null) Unloaded(this, new RoutedEventArgs { OriginalSource = this }); }

        internal void RaiseSizeChanged()
        {
            lastSize = new Size(ActualWidth, ActualHeight);
            if (SizeChanged != null) SizeChanged(this, new SizeChangedEventArgs { OriginalSource = this, NewSize = lastSize });
        }

        /// <summary>Names of the XAML this element was loaded from (its namescope), when it is a component's root.</summary>
        internal Dictionary<string, object> NameScope;

        public object FindName(string name)
        {
            for (UIElement e = this; e != null; e = e.VisualParent)
            {
                FrameworkElement fe = e as FrameworkElement;
                object o;
                if (fe != null && fe.NameScope != null && fe.NameScope.TryGetValue(name, out o))
                    return o;
            }
            return null;
        }
    }

    public partial class Style
    {
        public Type TargetType { get; set; }
        public Style() { }
        public Style(Type targetType) { TargetType = targetType; }
    }
}
