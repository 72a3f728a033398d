// Stand-in for System.Windows.Controls of Silverlight: panels, content controls, text and image
// elements, as plain holders of what is set. The children a panel or host holds know it as their
// VisualParent, so sizes, DataContext and names flow down the tree.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace System.Windows.Controls
{
    /// <summary>A child list that sets and clears the children's VisualParent.</summary>
    public partial class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement owner;
        internal UIElementCollection(UIElement owner) { this.owner = owner; }
        /// <summary>
        /// An element added here takes this owner as its parent even when it already has one,
        /// whereas Silverlight throws. Removing or clearing children never resets their
        /// VisualParent in this stub, unlike Silverlight, which detaches them.
        /// </summary>
        protected override void InsertItem(int index, UIElement item) { item.VisualParent = owner; base.InsertItem(index, item); }
    }

    /// <summary>An items control's items (a context menu's); each knows the control as its parent, so it inherits the DataContext.</summary>
    public sealed partial class ItemCollection : Collection<object>
    {
        private readonly UIElement owner;
        internal ItemCollection(UIElement owner) { this.owner = owner; }
        protected override void InsertItem(int index, object item) { UIElement e = item as UIElement; if (e != null) e.VisualParent = owner; base.InsertItem(index, item); }
    }

    public partial class Panel : FrameworkElement
    {
        public Brush Background { get; set; }
        public UIElementCollection Children { get; private set; }
        public Panel() { Children = new UIElementCollection(this); }
        internal override IEnumerable<UIElement> LogicalChildren { get { return Children; } }
    }

    public partial class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static double GetLeft(UIElement element) { return (double)element.GetValue(LeftProperty); }
        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
        public static double GetTop(UIElement element) { return (double)element.GetValue(TopProperty); }
        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
    }

    public enum Orientation { Vertical, Horizontal }

    public partial class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public enum GridUnitType { Auto, Pixel, Star }

    public partial struct GridLength
    {
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) : this() { Value = value; GridUnitType = type; }
        public static GridLength Auto { get { return new GridLength(1.0, GridUnitType.Auto); } }
        public bool IsAuto { get { return GridUnitType == GridUnitType.Auto; } }
        public bool IsStar { get { return GridUnitType == GridUnitType.Star; } }
        public bool IsAbsolute { get { return GridUnitType == GridUnitType.Pixel; } }
    }

    public partial class RowDefinition : DependencyObject
    {
        public GridLength Height { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public partial class ColumnDefinition : DependencyObject
    {
        public GridLength Width { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public partial class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), new PropertyMetadata(0));
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), new PropertyMetadata(0));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static int GetRow(UIElement element) { return (int)element.GetValue(RowProperty); }
        public static void SetRow(UIElement element, int value) { element.SetValue(RowProperty, value); }
        public static int GetColumn(UIElement element) { return (int)element.GetValue(ColumnProperty); }
        public static void SetColumn(UIElement element, int value) { element.SetValue(ColumnProperty, value); }
        public static int GetColumnSpan(UIElement element) { return (int)element.GetValue(ColumnSpanProperty); }
        public static void SetColumnSpan(UIElement element, int value) { element.SetValue(ColumnSpanProperty, value); }

        public Collection<RowDefinition> RowDefinitions { get; private set; } = new Collection<RowDefinition>();
        public Collection<ColumnDefinition> ColumnDefinitions { get; private set; } = new Collection<ColumnDefinition>();

        /// <summary>
        /// Sizes of the definitions: pixels as given, Auto as the largest fixed size of the children
        /// in it, stars share what is left.
        /// </summary>
        private static double[] Sizes(IList<GridLength> lengths, double total, Func<int, double> autoSize)
        {
            double[] s = new double[lengths.Count];
            double fixedSum = 0, stars = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (lengths[i].IsAbsolute) s[i] = lengths[i].Value;
                else if (lengths[i].IsAuto) s[i] = autoSize(i);
                else { stars += lengths[i].Value; continue; }
                fixedSum += s[i];
            }
            for (int i = 0; i < s.Length; i++)
                if (lengths[i].IsStar)
                    s[i] = Math.Max(0, total - fixedSum) * lengths[i].Value / stars;
            return s;
        }

        private double AutoSize(int index, bool rows)
        {
            double m = 0;
            foreach (UIElement c in Children)
            {
                FrameworkElement fe = c as FrameworkElement;
                if (fe == null || c.Visibility == Visibility.Collapsed || (rows ? GetRow(c) : GetColumn(c)) != index)
                    continue;
                // An Auto row or column counts only a child's explicitly set Height or Width plus
                // its margins. A child sized by its content (NaN) adds nothing here, whereas
                // Silverlight measures it.
                double v = rows ? fe.Height + fe.Margin.Top + fe.Margin.Bottom : fe.Width + fe.Margin.Left + fe.Margin.Right;
                if (!double.IsNaN(v)) m = Math.Max(m, v);
            }
            return m;
        }

        private double[] RowSizes()
        {
            List<GridLength> l = new List<GridLength>();
            foreach (RowDefinition r in RowDefinitions) l.Add(r.Height);
            return Sizes(l, ActualHeight, i => AutoSize(i, true));
        }

        private double[] ColumnSizes()
        {
            List<GridLength> l = new List<GridLength>();
            foreach (ColumnDefinition c in ColumnDefinitions) l.Add(c.Width);
            return Sizes(l, ActualWidth, i => AutoSize(i, false));
        }

        internal double RowHeight(int row)
        {
            if (RowDefinitions.Count == 0) return ActualHeight;
            double[] s = RowSizes();
            return s[Math.Min(row, s.Length - 1)];
        }

        internal double ColumnWidth(int column, int span)
        {
            if (ColumnDefinitions.Count == 0) return ActualWidth;
            double[] s = ColumnSizes();
            double w = 0;
            for (int i = column; i < Math.Min(s.Length, column + span); i++) w += s[i];
            return w;
        }

        internal double RowOffset(int row)
        {
            if (RowDefinitions.Count == 0) return 0;
            double[] s = RowSizes();
            double o = 0;
            for (int i = 0; i < Math.Min(row, s.Length); i++) o += s[i];
            return o;
        }

        internal double ColumnOffset(int column)
        {
            if (ColumnDefinitions.Count == 0) return 0;
            double[] s = ColumnSizes();
            double o = 0;
            for (int i = 0; i < Math.Min(column, s.Length); i++) o += s[i];
            return o;
        }
    }

    public partial class Border : FrameworkElement
    {
        private UIElement child;
        public Brush Background { get; set; }
        public UIElement Child
        {
            get { return child; }
            set { if (child != null) child.VisualParent = null; child = value; if (child != null) child.VisualParent = this; }
        }
        internal override IEnumerable<UIElement> LogicalChildren { get { if (child != null) yield return child; } }
    }

    public partial class Control : FrameworkElement
    {
        public Brush Foreground { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; } = 20;
        /// <summary>
        /// Always true in this stub. Silverlight gives false when the control cannot take focus.
        /// </summary>
        public bool Focus() { return true; }
    }

    public partial class ContentControl : Control
    {
        private object content;
        public object Content
        {
            get { return content; }
            set
            {
                UIElement old = content as UIElement;
                if (old != null) old.VisualParent = null;
                content = value;
                UIElement e = value as UIElement;
                if (e != null) e.VisualParent = this;
            }
        }
        internal override IEnumerable<UIElement> LogicalChildren { get { UIElement e = content as UIElement; if (e != null) yield return e; } }
    }

    public partial class UserControl : Control
    {
        private UIElement content;
        public UIElement Content
        {
            get { return content; }
            set { if (content != null) content.VisualParent = null; content = value; if (content != null) content.VisualParent = this; }
        }
        internal override IEnumerable<UIElement> LogicalChildren { get { if (content != null) yield return content; } }
    }

    public partial class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public Brush Foreground { get; set; }
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; } = 20;
        public FontWeight FontWeight { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public TextAlignment TextAlignment { get; set; }
    }

    public partial class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; } = Stretch.Uniform;
    }

    public partial class ProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }
}

namespace System.Windows.Shapes
{
    public abstract partial class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; } = 1;
    }

    public partial class Rectangle : Shape { }

    public partial class Ellipse : Shape { }
}
