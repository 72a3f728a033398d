/*
 * Unit tests for the colour, math and imaging helpers: colour-space round trips, level matrices on
 * single pixels, spline interpolation, clamping and noise, and the PSBitmap operations (sharpen,
 * blur, HSL shift, posterize, sigmoidal contrast, saturation normalization, gradients, pen
 * drawing). Small helpers build solid bitmaps, read pixels back as Color and compare colours
 * within a tolerance, so every expectation can be worked out by hand on tiny pictures. Each
 * operation writes into a destination bitmap made beforehand, apart from pen drawing, which is
 * given the same bitmap as source and target.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DraraRio.Math;
using DraraRio.Media.Imaging;
using Xunit;

namespace DraraRio.Tests
{
    /// <summary>The rules the math and imaging parts rest on, and the stand-in's pictures.</summary>
    public class MathImagingTests
    {
        private static PSBitmap Filled(int w, int h, Color c)
        {
            // Writes the packed colour straight into wbmp.Pixels, row by row, indices 0 to w*h-1.
            PSBitmap p = new PSBitmap(w, h);
            for (int i = 0; i < w * h; i++) p.wbmp.Pixels[i] = c.RGBtoINT();
            return p;
        }

        private static Color At(PSBitmap p, int x, int y) { return ColorExtensions.INTtoRGB(p.GetPixelINT(x, y)); }

        private static Color Through(LevelMatrix m, Color c)
        {
            // Compute takes the destination first and the source second; a 1 x 1 bitmap isolates
            // the per-pixel mapping.
            PSBitmap dst = new PSBitmap(1, 1);
            m.Compute(dst, Filled(1, 1, c));
            return At(dst, 0, 0);
        }

        private static void Near(Color expected, Color actual, int tol)
        {
            // Alpha is checked too, so an operation that loses opacity fails even when the colour
            // matches.
            Assert.True(System.Math.Abs(expected.A - actual.A) <= tol && System.Math.Abs(expected.R - actual.R) <= tol
                && System.Math.Abs(expected.G - actual.G) <= tol && System.Math.Abs(expected.B - actual.B) <= tol,
                "expected " + expected + " got " + actual);
        }

        /// <summary>
        /// The weights sum to 1.0, so a grey maps to its own level; the saturation and hue tests
        /// measure luminance with them.
        /// </summary>
        private static double Lum(Color c) { return 0.3086 * c.R + 0.6094 * c.G + 0.0820 * c.B; }

        [Fact]
        public void ColourConversionsGoThereAndBack()
        {
            Color red = Color.FromArgb(255, 255, 0, 0);
            ColorHSL hsl = red.RGBtoHSL();
            // Pure red: hue 0, saturation 1, and lightness (max + min) / 2 = (1 + 0) / 2 = 0.5.
            Assert.Equal(new[] { 0.0, 1.0, 0.5 }, new[] { hsl.H, hsl.S, hsl.L });
            ColorHSV hsv = Color.FromArgb(255, 0, 128, 255).RGBtoHSV();
            // Blue is the largest channel, so hue = 240 + 60 * (0 - 128) / 255 = 209.9, which
            // rounds to 210 at precision 0.
            Assert.Equal(210.0, hsv.H, 0);
            Assert.Equal(1.0, hsv.S, 6);
            Assert.Equal(1.0, hsv.V, 6);
            Assert.Equal(Color.FromArgb(255, 0, 255, 0), 120.0.HSVtoRGB(1, 1));

            // Greys, black and white are included; their hue is undefined and the round trips must
            // still return them exactly.
            foreach (Color c in new[] { red, Color.FromArgb(255, 0, 128, 255), Color.FromArgb(255, 12, 200, 77),
                Color.FromArgb(255, 90, 90, 90), Color.FromArgb(255, 250, 240, 10), Colors.Black, Colors.White })
            {
                Assert.Equal(c, ColorExtensions.HSLtoRGB(c.RGBtoHSL()));
                ColorHSV v = c.RGBtoHSV();
                Assert.Equal(c, v.H.HSVtoRGB(v.S, v.V));
                Assert.Equal(c.RGBtoINT(), ColorExtensions.HSLtoINT(ColorExtensions.INTtoHSL(c.RGBtoINT())));
            }

            Assert.Equal(Color.FromArgb(128, 1, 2, 3), ColorExtensions.INTtoRGB(ColorExtensions.ARGBtoINT(128, 1, 2, 3)));
            Assert.Equal(1.0, ColorExtensions.INTtoY(Colors.White.RGBtoINT()), 6);
            // For (90, 30, 150) the lightness is (150 + 30) / 2 = 90, scaled to 90 / 255.
            Assert.Equal(90 / 255.0, ColorExtensions.INTtoL(ColorExtensions.ARGBtoINT(255, 90, 30, 150)), 6);
            // The intensity is the channel mean, (30 + 60 + 90) / (3 * 255) = 180 / 765.
            Assert.Equal(180 / 765.0, Color.FromArgb(255, 30, 60, 90).RGBtoI(), 6);

            WriteableBitmap wb = new WriteableBitmap(2, 2);
            wb.SetPixelINT(1, 1, 42);
            // SetPixelINT indexes y * width + x, so (1, 1) in a 2-wide bitmap is index 3.
            Assert.Equal(42, wb.Pixels[3]);
        }

        [Fact]
        public void EachLevelMatrixActsOnAPixel()
        {
            Color c = Color.FromArgb(255, 200, 100, 50);
            Near(c, Through(new IdentityMatrix(), c), 0);
            // 200 + 10 = 210 and 100 - 20 = 80, while 50 + 300 is clamped to 255.
            Near(Color.FromArgb(255, 210, 80, 255), Through(new MatrixAddRGB(10, -20, 300), c), 0);
            // A lightness factor of 0.5 halves each channel: 200, 100, 50 become 100, 50, 25.
            Near(Color.FromArgb(255, 100, 50, 25), Through(new MatrixAdjustLit(0.5), c), 0);
            Near(c, Through(new MatrixAdjustSat(1), c), 1);

            // No saturation: a grey of the pixel's luminance.
            Color grey = Through(new MatrixAdjustSat(0), c);
            Assert.True(grey.R == grey.G && grey.G == grey.B);
            // Lum(c) = 0.3086 * 200 + 0.6094 * 100 + 0.0820 * 50 = 126.76, so each grey channel
            // must be 126 or 127.
            Assert.InRange(grey.R, Lum(c) - 1, Lum(c) + 1);

            // The hue turns, the luminance stays, greys and a full turn change nothing.
            Near(Color.FromArgb(255, 128, 128, 128), Through(new MatrixRotateHKeepL(120), Color.FromArgb(255, 128, 128, 128)), 1);
            Near(c, Through(new MatrixRotateHKeepL(360), c), 1);
            Color turned = Through(new MatrixRotateHKeepL(120), c);
            Assert.InRange(Lum(turned), Lum(c) - 2, Lum(c) + 2);
            // The source hue is 60 * (100 - 50) / (200 - 50) = 20, so the turned hue must lie
            // between 110 and 170, a 120 turn give or take 30.
            Assert.InRange(turned.RGBtoHSV().H, c.RGBtoHSV().H + 90, c.RGBtoHSV().H + 150);
        }

        [Fact]
        public void SplinePassesThroughItsKnots()
        {
            Point[] knots = { new Point(0, 0), new Point(1, 2), new Point(3, 1), new Point(4, 4) };
            SplineCurve s = new SplineCurve(knots);
            foreach (Point k in knots)
                Assert.Equal(k.Y, s.f(k.X), 9);
            // Outside the knots' x range the curve returns 0 on both sides, not the end values.
            Assert.Equal(0, s.f(-1));
            Assert.Equal(0, s.f(5));
            // Through points on a line the natural spline is that line.
            Assert.Equal(1.25, new SplineCurve(new[] { new Point(0, 0), new Point(1, 1), new Point(2, 2) }).f(1.25), 9);
        }

        [Fact]
        public void BoundClampsAndNoiseStaysInRange()
        {
            Assert.Equal(3, 5.Bound(0, 3));
            Assert.Equal(0, (-2).Bound(0, 3));
            Assert.Equal(1.0, 2.5.Bound(0, 1));
            Assert.Equal((byte)10, ((byte)7).Bound((byte)10, (byte)20));
            // With the lower bound above the upper, the lower one wins: 1 clamped to (5, 2) gives
            // 5.
            Assert.Equal(5, 1.Bound(5, 2));

            // The noise tables are set up before GetNoiseINT is read; with 10 the values fall in
            // 0..9.
            MathExtensions.InitNoise();
            for (int i = 0; i < 100; i++)
                Assert.InRange(MathExtensions.GetNoiseINT(MathExtensions.NoiseType.WhiteLinearNoise, 10), 0, 9);
        }

        [Fact]
        public void SharpenRaisesContrastAndLeavesFlatAreas()
        {
            // A vertical edge from 60 to 180: sharpening overshoots on both sides of it.
            PSBitmap src = Filled(12, 12, Color.FromArgb(255, 60, 60, 60));
            for (int y = 0; y < 12; y++) for (int x = 6; x < 12; x++) src.SetPixelINT(x, y, ColorExtensions.ARGBtoINT(255, 180, 180, 180));
            PSBitmap dst = new PSBitmap(12, 12);
            dst.PSOISharpen(src);
            // Row 5 is scanned across the edge at x = 6; the minimum and maximum show the
            // undershoot and overshoot.
            int min = 255, max = 0;
            for (int x = 0; x < 12; x++) { min = System.Math.Min(min, At(dst, x, 5).R); max = System.Math.Max(max, At(dst, x, 5).R); }
            Assert.True(min < 60 && max > 180, min + ".." + max);
            // Columns 1 and 10 sit far from the edge, in flat areas, and keep 60 and 180.
            Assert.Equal(60, At(dst, 1, 5).G);
            Assert.Equal(180, At(dst, 10, 5).B);
        }

        [Fact]
        public void FiveByFiveBlurSpreadsAPointEvenlyAroundIt()
        {
            // One white point at (6, 6): the blurred spot is centred on it, the same on each side.
            PSBitmap src = Filled(13, 13, Colors.Black);
            src.SetPixelINT(6, 6, Colors.White.RGBtoINT());
            PSBitmap dst = new PSBitmap(13, 13);
            dst.PSOIBlur(src);
            // Column 4 is two pixels left of the point, the edge of a 5 x 5 window, so it still
            // receives some white.
            int c = At(dst, 6, 6).R, side = At(dst, 4, 6).R;
            Assert.True(c > side && side > 0, c + " " + side);
            Assert.Equal(new[] { side, side, side }, new int[] { At(dst, 8, 6).R, At(dst, 6, 4).R, At(dst, 6, 8).R });
            // Three pixels away lies outside the 5 x 5 window, so those pixels stay black.
            Assert.Equal(0, At(dst, 9, 6).R + At(dst, 6, 9).R + At(dst, 6, 3).R);
        }

        [Fact]
        public void LevelCurvesAndHslShiftKeepOrdinaryPixels()
        {
            Color c = Color.FromArgb(255, 100, 100, 150);
            PSBitmap dst = new PSBitmap(1, 1);
            // A saturation shift of 10 on the 0-100 scale adds 0.05.
            dst.PSOIAddHSL(Filled(1, 1, c), 0, 10, 0);
            Near(Color.FromArgb(255, 94, 94, 156), At(dst, 0, 0), 1);

            // Posterizing keeps an opaque pixel opaque.
            dst.PSOIPosterizeUniform(Filled(1, 1, c), 64);
            // Alpha stays 255 after posterizing; only the colour levels change.
            Assert.Equal(Color.FromArgb(255, 96, 96, 160), At(dst, 0, 0));

            // No contrast leaves the levels; some contrast darkens the darks and lightens the lights.
            PSBitmap greys = new PSBitmap(3, 1);
            greys.SetPixelINT(0, 0, ColorExtensions.ARGBtoINT(255, 64, 64, 64));
            greys.SetPixelINT(1, 0, ColorExtensions.ARGBtoINT(255, 192, 192, 192));
            greys.SetPixelINT(2, 0, Colors.White.RGBtoINT());
            PSBitmap curved = new PSBitmap(3, 1);
            // A contrast of 0 leaves 64, 192 and 255 as they are.
            curved.PSOISigmoidalContrast(greys, 0, 50);
            Assert.Equal(new[] { 64, 192, 255 }, new int[] { At(curved, 0, 0).R, At(curved, 1, 0).R, At(curved, 2, 0).R });
            curved.PSOISigmoidalContrast(greys, 50, 50);
            // A contrast of 50 about the midpoint 50 pushes 64 below 40 and 192 above 215, while
            // white stays at 255.
            Assert.True(At(curved, 0, 0).R < 40 && At(curved, 1, 0).R > 215 && At(curved, 2, 0).R == 255);
        }

        [Fact]
        public void HslHistogramsAndSaturationNormalizationKeepGreysAndTheTopBin()
        {
            // A grey first, a white and a red.
            PSBitmap src = new PSBitmap(3, 1);
            src.SetPixelINT(0, 0, ColorExtensions.ARGBtoINT(255, 128, 128, 128));
            src.SetPixelINT(1, 0, Colors.White.RGBtoINT());
            src.SetPixelINT(2, 0, ColorExtensions.ARGBtoINT(255, 200, 100, 100));
            // Bin 499 holds exactly one of the three pixels; the hue-saturation histogram has 512
            // bins.
            Assert.Equal(1, src.HistoSHL[499]);
            Assert.Equal(512, src.HistoCHS.Length);

            PSBitmap dst = new PSBitmap(3, 1);
            // The grey and the white have no saturation, so normalizing must leave them as they
            // were.
            dst.PSOINormSaturation(src, 0, 1);
            Near(Color.FromArgb(255, 128, 128, 128), At(dst, 0, 0), 1);
            Near(Colors.White, At(dst, 1, 0), 1);
        }

        [Fact]
        public void GradientBandHaloAndPenDrawWhereTheySay()
        {
            Color blue = Color.FromArgb(255, 0, 0, 255);
            PSBitmap src = Filled(10, 10, blue);

            // A red band over the top half, fading downwards (linear gradient over an Image).
            PSBitmap band = new PSBitmap(10, 10);
            band.PSOIAddHBandColorGradient(src, true, 0.5, 0.0, 1.0, Colors.Red);
            // Row 0 takes almost the full red, (230, 0, 25), and row 4, near the band's lower
            // edge, keeps almost all its blue.
            Near(Color.FromArgb(255, 230, 0, 25), At(band, 3, 0), 1);
            Near(Color.FromArgb(255, 26, 0, 229), At(band, 3, 4), 1);
            // Row 9 lies below the half-height band and is untouched.
            Assert.Equal(blue, At(band, 3, 9));

            // A red halo strong in the middle, gone in the corners (radial gradient).
            PSBitmap halo = new PSBitmap(10, 10);
            halo.PSOIAddPolarColorGradient(src, true, 0.5, 1.0, Colors.Red);
            Assert.True(At(halo, 4, 4).R > 200);
            // The corner is beyond the gradient's radius and keeps its blue.
            Assert.Equal(blue, At(halo, 0, 0));

            // A green disc of radius 3 around (5, 5) (ellipse, drawn over the bitmap itself).
            PSBitmap pen = new PSBitmap(src.wbmp);
            // Source and destination are the same bitmap, so the disc is painted in place.
            pen.PSOIAddPenDrawing_Optimized2(pen, true, 1.0, Colors.Green, 5, 5, 3);
            Assert.Equal(Colors.Green, At(pen, 5, 5));
            // (3, 5) is two pixels from the centre, inside radius 3; (2, 2) is about 4.24 away,
            // outside it.
            Assert.Equal(Colors.Green, At(pen, 3, 5));
            Assert.Equal(blue, At(pen, 2, 2));
        }
    }
}
