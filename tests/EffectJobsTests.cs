using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xunit;

namespace DraraRio.Tests
{
    /// <summary>Auto level and sharpen, the preview effects, from the device.</summary>
    public class EffectJobsTests
    {
        // The curves operation plots its spline over x 100..355, y 45..300: the picture is at least that big.
        private const int W = 400, H = 320;
        private const string Track1 = "hSlider1.rectDoubleValueFootPrint", Track2 = "hSlider2.rectDoubleValueFootPrint";

        /// <summary>Red to blue from left to right, a yellow square in the middle.</summary>
        private static int Scene(int x, int y)
        {
            if (System.Math.Abs(x - W / 2) < 40 && System.Math.Abs(y - H / 2) < 40) return 0xFFFF00;
            int r = 40 + 160 * x / W, b = 200 - 160 * x / W;
            return (r << 16) | (60 << 8) | b;
        }

        private static int R(int p) { return (p >> 16) & 255; }
        private static int G(int p) { return (p >> 8) & 255; }
        private static int B(int p) { return p & 255; }
        private static double Mean(int[] p, Func<int, int> c) { return p.Average(c); }
        private static bool Yellow(int p) { return R(p) > 180 && G(p) > 180 && B(p) < 90; }

        /// <summary>Sum of the squared red differences between horizontal neighbours: what blur lowers and noise raises.</summary>
        private static long Variation(int[] p, int w)
        {
            long v = 0;
            for (int i = 1; i < p.Length; i++)
                if (i % w != 0) v += (R(p[i]) - R(p[i - 1])) * (R(p[i]) - R(p[i - 1]));
            return v;
        }

        private static int[] Shown(global::Phone.Device d) { return PhoneRun.Shown(d).Pixels; }

        [Fact]
        public void AutoLevelAndSharpenRunOnTheWholePictureAndStackTheOldOne()
        {
            PhoneRun.NewPhone();
            // Low contrast: greys from 60 to 123, a darker bar, a lighter line near the left edge.
            string photo = PhoneRun.Picture("flat.jpg", 64, 48, (x, y) => (x >= 40 && x < 48 ? 80 : x == 2 ? 110 : 60 + x) * 0x010101);
            string output;
            global::Phone.Device d = PhoneRun.Run(out output, "choose " + photo, "menu open");
            int[] before = Shown(d);

            d.Act("menu auto level");
            int[] levelled = Shown(d);
            Assert.True(levelled.Min(R) < 30 && levelled.Max(R) > 220, levelled.Min(R) + ".." + levelled.Max(R));
            Assert.Equal(Visibility.Collapsed, d.Find("WorkingPopup").Visibility);

            d.Act("menu sharpen");
            int[] sharp = Shown(d);
            // The edges of the bar overshoot on both sides, the same on every row; the ramp stays.
            int row = 20 * 64;
            Assert.True(R(sharp[row + 39]) > R(levelled[row + 39]) + 5 && R(sharp[row + 40]) < R(levelled[row + 40]) - 5);
            Assert.True(R(sharp[row + 47]) < R(levelled[row + 47]) - 5 && R(sharp[row + 48]) > R(levelled[row + 48]) + 5);
            Assert.InRange(R(sharp[row + 20]) - R(levelled[row + 20]), -6, 6);
            Assert.True(R(sharp[row + 2]) > R(levelled[row + 2]) + 5 && R(sharp[row + 1]) <= R(levelled[row + 1]) + 5 && R(sharp[row + 3]) < R(levelled[row + 3]));

            d.Act("menu undo");
            Assert.Equal(levelled, Shown(d));
            d.Act("menu undo");
            Assert.Equal(before, Shown(d));
        }

        /// <summary>Menu header, title shown, the user's moves, and what the result shows against the picture.</summary>
        private static readonly object[][] Effects =
        {
            new object[] { "brightness / contrast", "brightness / contrast", new[] { "touch " + Track1 + " 400 10" },
                (Func<int[], int[], int, bool>)((a, b, w) => Mean(b, G) > Mean(a, G) + 40) },
            new object[] { "add rgb", "add rgb", new[] { "touch " + Track1 + " 420 10" },
                (Func<int[], int[], int, bool>)((a, b, w) => Mean(b, R) > Mean(a, R) + 40 && System.Math.Abs(Mean(b, B) - Mean(a, B)) < 5) },
            new object[] { "shift rgb", "shift rgb", new[] { "touch hSlider1.rectHisto2ValueFootPrint 200 50" },
                (Func<int[], int[], int, bool>)((a, b, w) => Mean(b, R) < Mean(a, R) - 30 && System.Math.Abs(Mean(b, B) - Mean(a, B)) < 5) },
            new object[] { "advanced shift rgb", "advanced shift rgb", new[] { "touch hSlider2.rectHisto2ValueFootPrint 150 50" },
                (Func<int[], int[], int, bool>)((a, b, w) => Mean(b, G) < Mean(a, G) - 30) },
            new object[] { "hue / saturation", "hue / saturation", new[] { "touch " + Track1 + " 330 10" },
                // The hue turns: the red left side and the yellow square take other colours.
                (Func<int[], int[], int, bool>)((a, b, w) => !Yellow(b[H / 2 * w + W / 2]) && G(b[H / 2 * w + w - 2]) > R(b[H / 2 * w + w - 2])) },
            new object[] { "colorize", "colorize", new[] { "touch hSlider1.rectHueValueFootPrint 100 10" },
                // One hue (about 80, yellow-green) for every pixel, the blue side too.
                (Func<int[], int[], int, bool>)((a, b, w) => b.All(p => G(p) + 3 >= R(p) && R(p) + 3 >= B(p))) },
            new object[] { "posterize", "posterize", new[] { "touch " + Track1 + " 228 10" },
                // Few levels left, and the picture stays opaque.
                (Func<int[], int[], int, bool>)((a, b, w) => b.Select(R).Distinct().Count() <= 4 && a.Select(R).Distinct().Count() > 20 && b.All(p => (uint)p >> 24 == 255)) },
            new object[] { "color effects", "color effects", new[] { "tap hSlider1.btDiscreteValuePlus" },
                // Sepia: warm tones everywhere, the blue side too.
                (Func<int[], int[], int, bool>)((a, b, w) => b.All(p => R(p) + 2 >= G(p) && G(p) + 2 >= B(p)) && Mean(b, R) > Mean(b, B) + 20) },
            new object[] { "blur", "box blur", new[] { "touch " + Track1 + " 100 10" },
                (Func<int[], int[], int, bool>)((a, b, w) => Variation(b, w) < Variation(a, w) * 2 / 3) },
            new object[] { "box blur", "box blur", new[] { "touch " + Track1 + " 200 10" },
                (Func<int[], int[], int, bool>)((a, b, w) => Variation(b, w) < Variation(a, w) / 2) },
            new object[] { "noise", "noise", new[] { "touch " + Track1 + " 300 10" },
                (Func<int[], int[], int, bool>)((a, b, w) => Variation(b, w) > Variation(a, w) * 3) },
            new object[] { "curves", "test curves", new string[0],
                // Its plot: the spline and the axes in white on black.
                (Func<int[], int[], int, bool>)((a, b, w) => b[300 * w + 100] == -1 && b[(300 - 128) * w + 100 + 128] == -1 && (b[200 * w + 150] & 0xFFFFFF) == 0) },
            new object[] { "plain color", "plain color", new[] { "touch " + Track1 + " 400 10" },
                // Warming: an orange tint, the blue side loses its blue.
                (Func<int[], int[], int, bool>)((a, b, w) => Mean(b, R) - Mean(b, B) > Mean(a, R) - Mean(a, B) + 30) },
            new object[] { "frame", "frame", new[] { "tap hSlider1.btDiscreteValuePlus" },
                // A white border around the whole picture, which grows by it.
                (Func<int[], int[], int, bool>)((a, b, w) => b.Length > a.Length && b[0] == -1 && b[b.Length - 1] == -1 && b[b.Length / w / 2 * w + w / 2] != -1) },
            new object[] { "text bubble", "text bubble", new[] { "touch multiTouchImage.previewImage 60 50" },
                // The bubble's shape (its text is not drawn) lies at the touched point; the far corner stays.
                (Func<int[], int[], int, bool>)((a, b, w) => R(b[50 * w + 60]) > 240 && B(b[50 * w + 60]) > 240 && b[(H - 2) * w + w - 2] == a[(H - 2) * w + w - 2]) },
            new object[] { "vignetting", "vignetting", new[] { "touch " + Track1 + " 400 10" },
                // Dark corners, the middle kept.
                (Func<int[], int[], int, bool>)((a, b, w) => G(b[w + 1]) < G(a[w + 1]) / 2 && G(b[(H - 2) * w + w - 2]) < G(a[(H - 2) * w + w - 2]) / 2 && G(b[H / 2 * w + W / 2]) > G(a[H / 2 * w + W / 2]) - 10) },
            new object[] { "color gradient", "color gradient", new[] { "touch " + Track1 + " 400 10" },
                // Black from the top, fading out downwards.
                (Func<int[], int[], int, bool>)((a, b, w) => G(b[w + 100]) < G(a[w + 100]) / 2 && System.Math.Abs(G(b[(H - 2) * w + 100]) - G(a[(H - 2) * w + 100])) < 8) },
            new object[] { "bulge", "bulge", new[] { "touch multiTouchImage.previewImage 200 160", "touch " + Track1 + " 400 10", "touch " + Track2 + " 400 10" },
                // The square at the touched point grows.
                (Func<int[], int[], int, bool>)((a, b, w) => b.Count(Yellow) > a.Count(Yellow) * 3 / 2) },
            new object[] { "pinch", "pinch", new[] { "touch multiTouchImage.previewImage 200 160", "touch " + Track1 + " 400 10", "touch " + Track2 + " 400 10" },
                (Func<int[], int[], int, bool>)((a, b, w) => b.Count(Yellow) < a.Count(Yellow) * 2 / 3) },
            new object[] { "symmetries", "symmetries", Enumerable.Repeat("tap hSlider1.btDiscreteValuePlus", 5).ToArray(),
                // Rotate right, a clockwise turn: the result's top row is the picture's left column, read upwards.
                (Func<int[], int[], int, bool>)((a, b, w) => w == H && Enumerable.Range(0, a.Length).All(i => b[i] == a[(H - 1 - i % w) * W + i / w])), "rotate right" },
        };

        [Fact]
        public void EachPreviewEffectShowsItsSlidersPreviewsAndAppliesOnOkWhileCancelAndBackLeaveThePicture()
        {
            PhoneRun.NewPhone();
            string photo = PhoneRun.Picture("scene.jpg", W, H, Scene);
            string output;
            global::Phone.Device d = PhoneRun.Run(out output, "choose " + photo, "menu open");
            int[] before = Shown(d);

            foreach (object[] e in Effects)
            {
                string menu = (string)e[0];
                Func<int[], int[], int, bool> changed = (Func<int[], int[], int, bool>)e[3];
                d.Act("menu " + menu);
                Assert.Equal((string)e[1], ((TextBlock)d.Find("tbbEffectName")).Text);
                Assert.Equal(Visibility.Visible, d.Find("hSlider1").Visibility);
                foreach (string move in (string[])e[2])
                    d.Act(move);
                if (e.Length > 4)
                    Assert.Equal((string)e[4], ((TextBlock)d.Find("hSlider1.tbDiscreteValue")).Text);
                d.Act("wait 2100");
                System.Windows.Media.Imaging.WriteableBitmap preview = PhoneRun.Shown(d);
                Assert.True(changed(before, preview.Pixels, preview.PixelWidth), menu + ": preview");

                d.Act("tap btbOk");
                System.Windows.Media.Imaging.WriteableBitmap result = PhoneRun.Shown(d);
                Assert.True(changed(before, result.Pixels, result.PixelWidth), menu + ": result");
                Assert.Equal(Visibility.Collapsed, d.Find("MenuSlidersBottomPanel").Visibility);

                d.Act("menu undo");
                Assert.Equal(before, Shown(d));
            }

            // Cancel and back drop the previewed change.
            foreach (string leave in new[] { "tap btbCancel", "back" })
            {
                d.Act("menu bulge");
                d.Act("touch multiTouchImage.previewImage 200 160");
                d.Act("touch " + Track1 + " 400 10");
                d.Act("wait 2100");
                Assert.NotEqual(before, Shown(d));
                d.Act(leave);
                Assert.Equal(before, Shown(d));
                Assert.Equal(Visibility.Collapsed, d.Find("MenuSlidersBottomPanel").Visibility);
            }
        }
    }
}
