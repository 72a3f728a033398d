using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using Xunit;

namespace DraraRio.Tests
{
    /// <summary>Crop, undo and redo, direct effects, back, zoom, from the device.</summary>
    public class EditJobsTests
    {
        // Red top-left, blue bottom-right, grey elsewhere. A 400 x 300 picture is shown at its pixel
        // size, 40 px from the left of the 480 px image area, so screen (x, y) is picture (x - 40, y).
        private static int Quadrants(int x, int y)
        {
            if (x < 200 && y < 150) return 0xC82828;
            if (x >= 200 && y >= 150) return 0x2828C8;
            return 0x808080;
        }

        private static global::Phone.Device Edit(out string output, int w, int h, params string[] script)
        {
            PhoneRun.NewPhone();
            string photo = PhoneRun.Picture("edit.jpg", w, h, Quadrants);
            return PhoneRun.Run(out output, new[] { "choose " + photo, "menu open" }.Concat(script).ToArray());
        }

        private static WriteableBitmap Opened()
        {
            string output;
            return PhoneRun.Shown(Edit(out output, 400, 300));
        }

        private static string Shot(string name) { return "shot " + Path.Combine(PhoneRun.Root, name + ".png"); }

        /// <summary>The sizes the script's shots printed, in order ("WxH").</summary>
        private static string[] Sizes(string output)
        {
            return Regex.Matches(output, @"^shot .*: (\d+x\d+)\r?$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();
        }

        private static int Pixel(WriteableBitmap b, int x, int y) { return b.Pixels[y * b.PixelWidth + x]; }

        [Fact]
        public void CropKeepsEachRatioKindAndCutsTheDraggedSelectionOutOfTheBitmap()
        {
            string output;
            // 400 x 250 (1.6) tells "same as picture" from 4:3. Item 2 is where the slider starts.
            double[] ratios = { 0, 1.6, 1, 4.0 / 3, 1.5, 16.0 / 9, 2.35, 2.75 };
            for (int kind = 2; kind <= 8; kind++)
            {
                string[] plus = Enumerable.Repeat("tap hSlider1.btDiscreteValuePlus", kind - 2).ToArray();
                WriteableBitmap c = PhoneRun.Shown(Edit(out output, 400, 250, new[] { "menu crop" }.Concat(plus).Concat(new[] { "wait 200", "tap btbOk" }).ToArray()));
                Assert.InRange((double)c.PixelWidth / c.PixelHeight / ratios[kind - 1], 0.98, 1.02);
            }
            // Visible area: the whole picture; free: a corner drag sets width and height apart.
            WriteableBitmap v = PhoneRun.Shown(Edit(out output, 400, 250, "menu crop", "tap hSlider1.btDiscreteValuePlus", "tap hSlider1.btDiscreteValuePlus",
                "tap hSlider1.btDiscreteValuePlus", "tap hSlider1.btDiscreteValuePlus", "tap hSlider1.btDiscreteValuePlus", "tap hSlider1.btDiscreteValuePlus",
                "tap hSlider1.btDiscreteValuePlus", "wait 200", "tap btbOk"));
            Assert.Equal(new[] { 400, 250 }, new[] { v.PixelWidth, v.PixelHeight });

            WriteableBitmap o = Opened();
            // Default selection: picture (60, 45) to (340, 255). Free, its top-left corner dragged by (-40, -25).
            WriteableBitmap f = PhoneRun.Shown(Edit(out output, 400, 300, "menu crop", "tap hSlider1.btDiscreteValueMinus", "wait 200",
                "drag multiTouchImageGrid 100 45 60 20", "tap btbOk"));
            Assert.Equal(new[] { 320, 235 }, new[] { f.PixelWidth, f.PixelHeight });
            Assert.Equal(Pixel(o, 20 + 170, 20 + 120), Pixel(f, 170, 120));
            // The centre dragged by (-40, -50): the box moves to (20, 0), its size kept.
            WriteableBitmap m = PhoneRun.Shown(Edit(out output, 400, 300, "menu crop", "drag multiTouchImageGrid 240 150 200 100", "tap btbOk"));
            Assert.Equal(new[] { 280, 210 }, new[] { m.PixelWidth, m.PixelHeight });
            for (int i = 0; i < 4; i++)
                Assert.Equal(Pixel(o, 20 + 175 + i * 3, 145 + i * 3), Pixel(m, 175 + i * 3, 145 + i * 3));

            // Cancel and back leave the picture as it was, and the page browsing.
            foreach (string leave in new[] { "tap btbCancel", "back" })
            {
                WriteableBitmap r = PhoneRun.Shown(Edit(out output, 400, 300, "menu crop", "drag multiTouchImageGrid 100 45 60 20", leave, "show"));
                Assert.Equal(o.Pixels, r.Pixels);
                Assert.DoesNotContain("text: ratio", output);
            }
        }

        [Fact]
        public void UndoAndRedoWalkTheEditsAndAreDisabledAtEitherEnd()
        {
            string output;
            PhoneRun.NewPhone();
            PhoneRun.Run(out output, "menu undo", "menu redo");
            Assert.Contains("menu undo: disabled", output);
            Assert.Contains("menu redo: disabled", output);

            global::Phone.Device d = Edit(out output, 400, 300, "menu crop", "tap btbOk", "menu crop", "tap hSlider1.btDiscreteValuePlus", "wait 200", "tap btbOk",
                Shot("u0"), "menu redo", "menu undo", Shot("u1"), "menu undo", Shot("u2"), "menu redo", Shot("u3"), "menu redo", Shot("u4"), "menu redo",
                "menu undo", "menu undo", "menu undo", "menu undo");
            Assert.Equal(new[] { "178x178", "280x210", "400x300", "280x210", "178x178" }, Sizes(output));
            Assert.Equal(new[] { "menu redo: disabled", "menu redo: disabled", "menu undo: disabled" },
                output.Split('\n').Select(l => l.Trim()).Where(l => l.EndsWith("disabled")).ToArray());
            Assert.Equal(400, d.ShownPicture().PixelWidth);
        }

        [Fact]
        public void DirectEffectsActWhereTouchedWithTheActionSliderAndCommitOnlyOnOk()
        {
            WriteableBitmap o = Opened();
            // Touch at screen (140, 40): picture (100, 40), in the red quarter; (300, 250) is far from it.
            var effects = new (string menu, Func<int, bool> done)[]
            {
                ("pen drawing", p => ((p >> 8) & 255) > ((Pixel(o, 100, 40) >> 8) & 255) + 60),   // half white over red
                ("red eyes", p => ((p >> 16) & 255) < 60),                                           // red taken out
                ("color pop", p => ((p >> 16) & 255) == (p & 255) && ((p >> 16) & 255) < 150),       // grey
            };
            foreach (var fx in effects)
            {
                string output;
                WriteableBitmap ok = PhoneRun.Shown(Edit(out output, 400, 300, "menu " + fx.menu, "touch multiTouchImage.imageGrid 140 40", "tap btbOk"));
                Assert.True(fx.done(Pixel(ok, 100, 40)), fx.menu);
                Assert.Equal(Pixel(o, 300, 250), Pixel(ok, 300, 250));

                // Action slider on "pan / zoom": touches do not paint.
                WriteableBitmap pan = PhoneRun.Shown(Edit(out output, 400, 300, "menu " + fx.menu, "tap hSlider1.btDiscreteValuePlus", "wait 200",
                    "touch multiTouchImage.imageGrid 140 40", "tap btbOk"));
                Assert.Equal(o.Pixels, pan.Pixels);

                WriteableBitmap cancel = PhoneRun.Shown(Edit(out output, 400, 300, "menu " + fx.menu, "touch multiTouchImage.imageGrid 140 40", "tap btbCancel"));
                Assert.Equal(o.Pixels, cancel.Pixels);
            }
        }

        [Fact]
        public void BackCancelsAnOpenPreviewDirectOrCropOperation()
        {
            WriteableBitmap o = Opened();
            string[][] operations =
            {
                new[] { "menu blur", "touch hSlider1.rectDoubleValueFootPrint 400 10", "wait 2500" },
                new[] { "menu pen drawing", "touch multiTouchImage.imageGrid 140 40" },
                new[] { "menu crop", "drag multiTouchImageGrid 100 45 60 20" },
            };
            foreach (string[] op in operations)
            {
                string output;
                global::Phone.Device d = Edit(out output, 400, 300, op.Concat(new[] { "back", "show" }).ToArray());
                Assert.Equal(o.Pixels, PhoneRun.Shown(d).Pixels);
                Assert.DoesNotContain("button: cancel", output);
                Assert.Contains("menu: undo", output);
            }
        }

        [Fact]
        public void PinchZoomsAndDragPansWithinTheLimitsAndDoubleTapResets()
        {
            // A crop's default selection is 70% of what is shown, so its size and place in picture
            // pixels tell the zoom and pan: 280 x 210 unzoomed, 168 x 126 (of the part shown) at x2,
            // about a tenth at the x10 limit.
            string output;
            WriteableBitmap o = Opened();
            global::Phone.Device d = Edit(out output, 400, 300, "pinch multiTouchImage 2", "menu crop", "tap btbOk", Shot("z0"), "menu undo",
                "pinch multiTouchImage 100", "menu crop", "tap btbOk", Shot("z1"), "menu undo",
                "pinch multiTouchImage 3", "doubletap multiTouchImageGrid", "menu crop", "tap btbOk", Shot("z2"), "menu undo",
                "pinch multiTouchImage 2", "drag multiTouchImage 0 0 1000 1000", "menu crop", "tap btbOk", Shot("z3"));
            Assert.DoesNotContain("not taken", output);
            Assert.Equal(new[] { "168x126", "30x22", "280x210", "168x126" }, Sizes(output));
            // Panned as far as it goes: the picture's top-left corner at the screen's, the selection
            // from picture (36, 45).
            WriteableBitmap p = PhoneRun.Shown(d);
            for (int x = 140; x < 168; x += 3)
                Assert.Equal(Pixel(o, 36 + x, 45 + 100), Pixel(p, x, 100));
        }
    }
}
