// Stand-in for Silverlight's WriteableBitmap.Render: composites the element handed to it onto the
// bitmap's premultiplied ARGB pixels, source-over. What it draws: a panel's (or border's, or
// content host's) children in order, over the panel's Background; Image (its source at its
// Width/Height; else, in a Grid, stretched into its cell and aligned there as the phone's layout
// does; else its pixel size; fitted by its Stretch); Rectangle and Ellipse filled with a
// SolidColorBrush, LinearGradientBrush or RadialGradientBrush (relative to the bounding box).
// Each element is placed by its Margin, Canvas.Left/Top (and its Grid cell), under its
// RenderTransform and, for the element handed in, under the transform given. Visibility is kept.
// Text is NOT drawn: there is no font rasterizer here, so a TextBlock paints nothing. Shape
// strokes, clips and rounded corners are not drawn either. Sampling is nearest pixel, no
// anti-aliasing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace System.Windows.Media.Imaging
{
    public partial class WriteableBitmap
    {
        public void Render(UIElement element, Transform transform)
        {
            if (element == null) return;
            Affine m = transform != null ? Affine.Of(transform) : Affine.Identity;
            RenderElement(element, m);
        }

        /// <summary>A 2-D affine map: x' = M11 x + M21 y + DX, y' = M12 x + M22 y + DY.</summary>
        private struct Affine
        {
            public double M11, M12, M21, M22, DX, DY;

            public static readonly Affine Identity = new Affine { M11 = 1, M22 = 1 };

            public static Affine Translate(double x, double y) { return new Affine { M11 = 1, M22 = 1, DX = x, DY = y }; }

            /// <summary>Read from what the transform does to the origin and the two unit points.</summary>
            public static Affine Of(GeneralTransform t)
            {
                Point o = t.Transform(new Point(0, 0)), ex = t.Transform(new Point(1, 0)), ey = t.Transform(new Point(0, 1));
                return new Affine { M11 = ex.X - o.X, M12 = ex.Y - o.Y, M21 = ey.X - o.X, M22 = ey.Y - o.Y, DX = o.X, DY = o.Y };
            }

            public Point Apply(double x, double y) { return new Point(M11 * x + M21 * y + DX, M12 * x + M22 * y + DY); }

            /// <summary>First this, then b.</summary>
            public Affine Then(Affine b)
            {
                return new Affine
                {
                    M11 = M11 * b.M11 + M12 * b.M21, M12 = M11 * b.M12 + M12 * b.M22,
                    M21 = M21 * b.M11 + M22 * b.M21, M22 = M21 * b.M12 + M22 * b.M22,
                    DX = DX * b.M11 + DY * b.M21 + b.DX, DY = DX * b.M12 + DY * b.M22 + b.DY
                };
            }

            public bool TryInvert(out Affine inv)
            {
                double det = M11 * M22 - M12 * M21;
                inv = new Affine();
                if (System.Math.Abs(det) < 1e-12) return false;
                inv.M11 = M22 / det; inv.M12 = -M12 / det; inv.M21 = -M21 / det; inv.M22 = M11 / det;
                inv.DX = -(DX * inv.M11 + DY * inv.M21);
                inv.DY = -(DX * inv.M12 + DY * inv.M22);
                return true;
            }
        }

        /// <summary>The element's size as drawn: Width/Height when set; an Image's picture size otherwise.</summary>
        private static Size BoxOf(FrameworkElement fe)
        {
            Image img = fe as Image;
            BitmapSource bs = img != null ? img.Source as BitmapSource : null;
            if (bs != null)
            {
                double w = fe.Width, h = fe.Height;
                if (double.IsNaN(w) && double.IsNaN(h) && fe.VisualParent is Grid && img.Stretch != Stretch.None && fe.ActualWidth > 0 && fe.ActualHeight > 0)
                {
                    // In a Grid the phone's layout stretches it into its cell (Uniform: the largest
                    // size of the picture's aspect that fits); RenderElement aligns it there.
                    double s = System.Math.Min(fe.ActualWidth / bs.PixelWidth, fe.ActualHeight / bs.PixelHeight);
                    bool uniform = img.Stretch == Stretch.Uniform;
                    return new Size(uniform ? bs.PixelWidth * s : fe.ActualWidth, uniform ? bs.PixelHeight * s : fe.ActualHeight);
                }
                if (double.IsNaN(w) && double.IsNaN(h)) { w = bs.PixelWidth; h = bs.PixelHeight; }
                else if (double.IsNaN(w)) w = img.Stretch == Stretch.Fill ? bs.PixelWidth : h * bs.PixelWidth / System.Math.Max(1, bs.PixelHeight);
                else if (double.IsNaN(h)) h = img.Stretch == Stretch.Fill ? bs.PixelHeight : w * bs.PixelHeight / System.Math.Max(1, bs.PixelWidth);
                return new Size(w, h);
            }
            return new Size(fe.ActualWidth, fe.ActualHeight);
        }

        private static double Align(double room, double part) { return room > 0 ? room * part : 0; }

        private void RenderElement(UIElement e, Affine parent)
        {
            if (e.Visibility != Visibility.Visible) return;
            FrameworkElement fe = e as FrameworkElement;
            Size box = fe != null ? BoxOf(fe) : new Size(0, 0);

            // Place in the parent: Margin, Canvas.Left/Top, the Grid cell; then the RenderTransform
            // about its origin, inside the element.
            double x = Canvas.GetLeft(e), y = Canvas.GetTop(e);
            if (fe != null) { x += fe.Margin.Left; y += fe.Margin.Top; }
            Grid g = e.VisualParent as Grid;
            if (g != null) { x += g.ColumnOffset(Grid.GetColumn(e)); y += g.RowOffset(Grid.GetRow(e)); }
            if (g != null && e is Image)
            {
                // A picture smaller than its cell sits where its alignment puts it (Stretch centres).
                x += Align(fe.ActualWidth - box.Width, fe.HorizontalAlignment == HorizontalAlignment.Left ? 0 : fe.HorizontalAlignment == HorizontalAlignment.Right ? 1 : 0.5);
                y += Align(fe.ActualHeight - box.Height, fe.VerticalAlignment == VerticalAlignment.Top ? 0 : fe.VerticalAlignment == VerticalAlignment.Bottom ? 1 : 0.5);
            }
            Affine m = Affine.Translate(x, y).Then(parent);
            if (e.RenderTransform != null)
                m = Affine.Of(e.RenderTransform).Then(m);

            if (e is TextBlock) return;

            Shape shape = e as Shape;
            if (shape != null)
            {
                if (shape.Fill != null)
                    Fill(m, box, shape.Fill, e is Ellipse);
                return;
            }

            Image img = e as Image;
            if (img != null)
            {
                BitmapSource bs = img.Source as BitmapSource;
                if (bs != null && bs.PixelWidth > 0 && bs.PixelHeight > 0)
                    DrawImage(m, box, bs, img.Stretch);
                return;
            }

            Brush background = e is Panel ? ((Panel)e).Background : e is Border ? ((Border)e).Background : null;
            if (background != null)
                Fill(m, box, background, false);
            foreach (UIElement c in e.LogicalChildren.ToList())
                RenderElement(c, m);
        }

        /// <summary>
        /// Calls paint(local x, local y, pixel index) for each pixel of this bitmap whose centre
        /// falls inside the box [0, w) x [0, h) of the element mapped by m.
        /// </summary>
        private void Scan(Affine m, Size box, Action<double, double, int> paint)
        {
            Affine inv;
            if (box.Width <= 0 || box.Height <= 0 || !m.TryInvert(out inv)) return;
            double minx = double.MaxValue, miny = double.MaxValue, maxx = double.MinValue, maxy = double.MinValue;
            foreach (Point p in new[] { m.Apply(0, 0), m.Apply(box.Width, 0), m.Apply(0, box.Height), m.Apply(box.Width, box.Height) })
            {
                minx = System.Math.Min(minx, p.X); maxx = System.Math.Max(maxx, p.X);
                miny = System.Math.Min(miny, p.Y); maxy = System.Math.Max(maxy, p.Y);
            }
            int x0 = (int)System.Math.Max(0, System.Math.Floor(minx)), x1 = (int)System.Math.Min(PixelWidth, System.Math.Ceiling(maxx));
            int y0 = (int)System.Math.Max(0, System.Math.Floor(miny)), y1 = (int)System.Math.Min(PixelHeight, System.Math.Ceiling(maxy));
            for (int py = y0; py < y1; py++)
                for (int px = x0; px < x1; px++)
                {
                    Point l = inv.Apply(px + 0.5, py + 0.5);
                    if (l.X >= 0 && l.X < box.Width && l.Y >= 0 && l.Y < box.Height)
                        paint(l.X, l.Y, py * PixelWidth + px);
                }
        }

        /// <summary>Source-over of a premultiplied ARGB pixel.</summary>
        private void Over(int index, int src)
        {
            int sa = (src >> 24) & 255, sr = (src >> 16) & 255, sg = (src >> 8) & 255, sb = src & 255;
            if (sa == 0 && sr == 0 && sg == 0 && sb == 0) return;
            int d = pixels[index], k = 255 - sa;
            int a = sa + (((d >> 24) & 255) * k + 127) / 255;
            int r = sr + (((d >> 16) & 255) * k + 127) / 255;
            int gg = sg + (((d >> 8) & 255) * k + 127) / 255;
            int b = sb + ((d & 255) * k + 127) / 255;
            pixels[index] = (System.Math.Min(255, a) << 24) | (System.Math.Min(255, r) << 16) | (System.Math.Min(255, gg) << 8) | System.Math.Min(255, b);
        }

        private static int Premultiply(Color c)
        {
            double a = c.A;
            return (c.A << 24) | ((int)(c.R * a / 255 + 0.5) << 16) | ((int)(c.G * a / 255 + 0.5) << 8) | (int)(c.B * a / 255 + 0.5);
        }

        private void DrawImage(Affine m, Size box, BitmapSource bs, Stretch stretch)
        {
            int pw = bs.PixelWidth, ph = bs.PixelHeight;
            int[] src = bs.pixels == pixels ? (int[])pixels.Clone() : bs.pixels;
            // Where the picture lies in the box, as its Stretch puts it (centred unless Fill).
            double sx = box.Width / pw, sy = box.Height / ph;
            if (stretch == Stretch.None) sx = sy = 1;
            else if (stretch == Stretch.Uniform) sx = sy = System.Math.Min(sx, sy);
            else if (stretch == Stretch.UniformToFill) sx = sy = System.Math.Max(sx, sy);
            double dx = (box.Width - pw * sx) / 2, dy = (box.Height - ph * sy) / 2;
            Scan(m, box, (lx, ly, i) =>
            {
                int u = (int)System.Math.Floor((lx - dx) / sx), v = (int)System.Math.Floor((ly - dy) / sy);
                if (u >= 0 && u < pw && v >= 0 && v < ph)
                    Over(i, src[v * pw + u]);
            });
        }

        private void Fill(Affine m, Size box, Brush brush, bool ellipse)
        {
            double rx = box.Width / 2, ry = box.Height / 2;
            Func<double, double, int> colour = BrushColour(brush, box);
            if (colour == null) return;
            Scan(m, box, (lx, ly, i) =>
            {
                if (ellipse && System.Math.Pow((lx - rx) / rx, 2) + System.Math.Pow((ly - ry) / ry, 2) > 1) return;
                Over(i, colour(lx, ly));
            });
        }

        /// <summary>The premultiplied colour of the brush at a point of the element's box.</summary>
        private static Func<double, double, int> BrushColour(Brush brush, Size box)
        {
            SolidColorBrush solid = brush as SolidColorBrush;
            if (solid != null)
            {
                int c = Premultiply(solid.Color);
                return (x, y) => c;
            }
            GradientBrush gb = brush as GradientBrush;
            if (gb == null || gb.GradientStops.Count == 0) return null;
            GradientStop[] stops = gb.GradientStops.OrderBy(s => s.Offset).ToArray();
            // Brush points are in box fractions.
            Func<double, double, Point> toBrush = (x, y) => new Point(x / box.Width, y / box.Height);

            LinearGradientBrush lin = brush as LinearGradientBrush;
            if (lin != null)
            {
                double vx = lin.EndPoint.X - lin.StartPoint.X, vy = lin.EndPoint.Y - lin.StartPoint.Y, len2 = vx * vx + vy * vy;
                return (x, y) =>
                {
                    Point p = toBrush(x, y);
                    double t = len2 > 0 ? ((p.X - lin.StartPoint.X) * vx + (p.Y - lin.StartPoint.Y) * vy) / len2 : 0;
                    return Premultiply(StopColour(stops, t));
                };
            }

            RadialGradientBrush rad = (RadialGradientBrush)brush;
            return (x, y) =>
            {
                // In units of the radii, from the gradient origin: find t with |p - t c| = t, the
                // ellipse of offset t whose centre moves from the origin (t = 0) to Center (t = 1).
                Point q = toBrush(x, y);
                double px = (q.X - rad.GradientOrigin.X) / rad.RadiusX, py = (q.Y - rad.GradientOrigin.Y) / rad.RadiusY;
                double cx = (rad.Center.X - rad.GradientOrigin.X) / rad.RadiusX, cy = (rad.Center.Y - rad.GradientOrigin.Y) / rad.RadiusY;
                double a = cx * cx + cy * cy - 1, pc = px * cx + py * cy, pp = px * px + py * py;
                double t = System.Math.Abs(a) < 1e-9 ? (pc != 0 ? pp / (2 * pc) : 0) : (pc - System.Math.Sqrt(System.Math.Max(0, pc * pc - a * pp))) / a;
                return Premultiply(StopColour(stops, t));
            };
        }

        /// <summary>The colour at offset t between the sorted stops (padded beyond the ends).</summary>
        private static Color StopColour(GradientStop[] stops, double t)
        {
            if (t <= stops[0].Offset) return stops[0].Color;
            for (int i = 1; i < stops.Length; i++)
                if (t <= stops[i].Offset)
                {
                    GradientStop s0 = stops[i - 1], s1 = stops[i];
                    double f = s1.Offset > s0.Offset ? (t - s0.Offset) / (s1.Offset - s0.Offset) : 1;
                    Func<byte, byte, byte> mix = (c0, c1) => (byte)(c0 + (c1 - c0) * f + 0.5);
                    return Color.FromArgb(mix(s0.Color.A, s1.Color.A), mix(s0.Color.R, s1.Color.R), mix(s0.Color.G, s1.Color.G), mix(s0.Color.B, s1.Color.B));
                }
            return stops[stops.Length - 1].Color;
        }
    }
}
