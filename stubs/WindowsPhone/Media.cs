// Stand-in for System.Windows.Media of Silverlight: colours, brushes, transforms, geometry and
// image sources, as plain values.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace System.Windows.Media
{
    public partial struct Color : IEquatable<Color>
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }

        public bool Equals(Color other) { return A == other.A && R == other.R && G == other.G && B == other.B; }
        public override bool Equals(object obj) { return obj is Color && Equals((Color)obj); }
        public override int GetHashCode() { return (A << 24) | (R << 16) | (G << 8) | B; }
        public static bool operator ==(Color a, Color b) { return a.Equals(b); }
        public static bool operator !=(Color a, Color b) { return !a.Equals(b); }
        public override string ToString() { return "#" + A.ToString("X2") + R.ToString("X2") + G.ToString("X2") + B.ToString("X2"); }
    }

    public static partial class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }
    }

    public abstract partial class Brush : DependencyObject { }

    public partial class SolidColorBrush : Brush
    {
        public Color Color { get; set; }
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
    }

    public partial class GradientStop : DependencyObject
    {
        public Color Color { get; set; }
        public double Offset { get; set; }
    }

    public partial class GradientStopCollection : Collection<GradientStop> { }

    public abstract partial class GradientBrush : Brush
    {
        public GradientStopCollection GradientStops { get; set; } = new GradientStopCollection();
    }

    public partial class LinearGradientBrush : GradientBrush
    {
        public Point StartPoint { get; set; } = new Point(0, 0);
        public Point EndPoint { get; set; } = new Point(1, 1);
    }

    public partial class RadialGradientBrush : GradientBrush
    {
        public Point Center { get; set; } = new Point(0.5, 0.5);
        public Point GradientOrigin { get; set; } = new Point(0.5, 0.5);
        public double RadiusX { get; set; } = 0.5;
        public double RadiusY { get; set; } = 0.5;
    }

    public abstract partial class ImageSource : DependencyObject { }

    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public abstract partial class GeneralTransform : DependencyObject
    {
        public abstract Point Transform(Point point);
    }

    public abstract partial class Transform : GeneralTransform { }

    public partial class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
        public override Point Transform(Point point) { return new Point(point.X + X, point.Y + Y); }
    }

    public partial class ScaleTransform : Transform
    {
        public double ScaleX { get; set; } = 1.0;
        public double ScaleY { get; set; } = 1.0;
        public override Point Transform(Point point) { return new Point(point.X * ScaleX, point.Y * ScaleY); }
    }

    public partial class CompositeTransform : Transform
    {
        public double ScaleX { get; set; } = 1.0;
        public double ScaleY { get; set; } = 1.0;
        public double TranslateX { get; set; }
        public double TranslateY { get; set; }
        public double Rotation { get; set; }
        /// <summary>
        /// Rotation is kept but not applied here: a point is only scaled and then translated, about
        /// the origin, unlike Silverlight's CompositeTransform, which also rotates by Rotation
        /// degrees (and skews, about CenterX/CenterY) between the scale and the translation.
        /// </summary>
        public override Point Transform(Point point) { return new Point(point.X * ScaleX + TranslateX, point.Y * ScaleY + TranslateY); }
    }

    public abstract partial class Geometry : DependencyObject { }

    public partial class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }
    }

    public partial class FontFamily
    {
        public string Source { get; private set; }
        public FontFamily(string familyName) { Source = familyName; }
    }
}

namespace System.Windows
{
    public partial struct FontWeight
    {
        internal int Weight;
        public override bool Equals(object obj) { return obj is FontWeight && ((FontWeight)obj).Weight == Weight; }
        public override int GetHashCode() { return Weight; }
        public static bool operator ==(FontWeight a, FontWeight b) { return a.Weight == b.Weight; }
        public static bool operator !=(FontWeight a, FontWeight b) { return a.Weight != b.Weight; }
    }

    public static partial class FontWeights
    {
        public static FontWeight SemiBold { get { return new FontWeight { Weight = 600 }; } }
    }
}
