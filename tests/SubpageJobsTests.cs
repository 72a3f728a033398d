/*
 * The tests cover the subpages reached from the main page menu: colour picker, presets, settings,
 * info and about. Each test starts a Run and then keeps acting on the same device, finding
 * elements by name, where a dotted name reaches a part inside a control. The small helpers build
 * the "choose" command, assert that each action was taken, and read the page type, a text or a
 * visibility. Checks cover page types, element visibility, pixel values of shown pictures and
 * thumbnails, and output text lines.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using DraraRio.Phone.Controls;
using Xunit;

namespace DraraRio.Tests
{
    /// <summary>Colour picker, presets, settings, info, about, back, orientation.</summary>
    public class SubpageJobsTests
    {
        /// <summary>
        /// Red ramps from 0 at x=0 to 255 at x=159, and green from 0 at y=0 to 255 at y=99, with
        /// blue fixed at 0x40. For example, (159, 99) gives 0xFFFF40, so nearly every pixel of the
        /// default 160x100 picture differs.
        /// </summary>
        private static int Gradient(int x, int y) { return (x * 255 / 159) << 16 | (y * 255 / 99) << 8 | 0x40; }

        private static string Choose(string name, Func<int, int, int> colour, int w = 160, int h = 100)
        {
            return "choose " + PhoneRun.Picture(name, w, h, colour);
        }

        private static string PageName(global::Phone.Device device) { return device.Page.GetType().Name; }

        private static string Text(global::Phone.Device device, string name) { return ((TextBlock)device.Find(name)).Text; }

        private static bool Shown(global::Phone.Device device, string name) { return device.Find(name).Visibility == Visibility.Visible; }

        /// <summary>
        /// device.Act returns false when an action is not taken. The assert message names that
        /// action.
        /// </summary>
        private static void Act(global::Phone.Device device, params string[] actions)
        {
            foreach (string a in actions)
                Assert.True(device.Act(a), a);
        }

        [Fact]
        public void ColourSliderOpensThePickerWithItsColourAndThePickedColourComesBackByBackKeyBackButtonAndOk()
        {
            PhoneRun.NewPhone();
            string output;
            // After four steps of hSlider2's plus button and a wait, tapping hSlider3's colour
            // rectangle opens the picker.
            global::Phone.Device device = PhoneRun.Run(out output, Choose("grey.jpg", (x, y) => 0x808080), "menu open", "menu plain color",
                "tap hSlider2.btDiscreteValuePlus", "tap hSlider2.btDiscreteValuePlus", "tap hSlider2.btDiscreteValuePlus",
                "tap hSlider2.btDiscreteValuePlus", "wait 300", "tap hSlider3.rectColor");
            Assert.Equal("ColorPickerPage", PageName(device));
            // The picker opens with hSlider3's current colour, white at first.
            Assert.Equal(Colors.White, ((ColorPicker)device.Find("colorPicker")).GetSelectedColorRGB);
            Assert.Equal(Color.FromArgb(255, 255, 0, 0), ((SolidColorBrush)((Rectangle)device.Find("colorPicker.rcPreset4")).Fill).Color);

            // There are three ways back to the main page: the back key, the back button and
            // tapping the picker's gridColor part.
            string[] exits = { "back", "tap btBack", "tap colorPicker.gridColor" };
            Color picked = Colors.White;
            for (int n = 0; n < 3; n++)
            {
                // From the second round on, the reopened picker must show the colour picked in the
                // round before.
                if (n > 0)
                {
                    Act(device, "tap hSlider3.rectColor");
                    Assert.Equal(picked, ((ColorPicker)device.Find("colorPicker")).GetSelectedColorRGB);
                }
                // The picked colour piles onto the last presets: the fourth is next red, green, blue.
                Act(device, "tap colorPicker.rcPreset4", exits[n], "wait 300");
                Assert.Equal("MainPage", PageName(device));
                picked = (Color)((HSlider)device.Find("hSlider3")).Value;
                // Round n expects entry n, because each pick shifts the presets.
                Assert.Equal(new[] { Color.FromArgb(255, 255, 0, 0), Color.FromArgb(255, 0, 255, 0), Color.FromArgb(255, 0, 0, 255) }[n], picked);
            }
            // Blue is bits 0 to 7 and red is bits 16 to 23. On a 0x808080 picture, blue more than
            // 20 above red shows the picked blue in the preview, and still after btbOk applies it.
            int preview = PhoneRun.Shown(device).Pixels[0];
            Assert.True((preview & 0xFF) > ((preview >> 16) & 0xFF) + 20, "blue in the preview: " + preview.ToString("X8"));
            Act(device, "tap btbOk");
            int c = PhoneRun.Shown(device).Pixels[0];
            Assert.True((c & 0xFF) > ((c >> 16) & 0xFF) + 20, "blue added: " + c.ToString("X8"));
        }

        [Fact]
        public void PresetsShowTwentyNineThumbnailsOfThePictureAndATapAppliesThatPresetToTheWholePictureForUndo()
        {
            PhoneRun.NewPhone();
            string output;
            global::Phone.Device device = PhoneRun.Run(out output, Choose("presets.jpg", Gradient), "menu open", "rotate landscape");
            // These are the pixels before any preset, kept to compare against the undo.
            int[] before = PhoneRun.Shown(device).Pixels;
            Act(device, "menu presets");
            Assert.Equal("PresetsPage", PageName(device));
            // For scale: 160 and 100 times 0.8 give 128x80, which at least 25 of the 29 thumbnails
            // must keep. Joining each thumbnail's pixels into one string lets Distinct count the
            // effects: 28 for 29 presets.
            BitmapSource[] thumbs = Enumerable.Range(1, 29).Select(i => (BitmapSource)((Image)device.Find("thumb" + i + ".imgImage")).Source).ToArray();
            // The 160x100 picture fits 128 pixels; the frame presets (Depardon, polaroids) change the size.
            Assert.True(thumbs.Count(t => t.PixelWidth == 128 && t.PixelHeight == 80) >= 25);
            // Each its own effect, but Sepia and Sepia 1 are one sepia.
            Assert.Equal(28, thumbs.Select(t => string.Join(",", new WriteableBitmap(t).Pixels)).Distinct().Count());

            Act(device, "tap thumb1");
            Assert.Equal("MainPage", PageName(device));
            WriteableBitmap sepia = PhoneRun.Shown(device);
            // The tapped preset applies to the full 160-wide picture, not to its thumbnail.
            Assert.Equal(160, sepia.PixelWidth);
            Assert.NotEqual(before, sepia.Pixels);
            // Undo must restore the exact earlier pixels, even after a rotation.
            Act(device, "rotate portrait", "menu undo");
            Assert.Equal(before, PhoneRun.Shown(device).Pixels);
        }

        [Fact]
        public void AutoLevelSettingIsStoredAndUsedOnTheNextLoadAndAutoSaveIsHiddenInTrial()
        {
            PhoneRun.NewPhone();
            string flat = Choose("flat.jpg", (x, y) => 0xC07840);
            string output;
            global::Phone.Device device = PhoneRun.Run(out output, "rotate landscape", "menu settings", "show");
            Assert.Contains("text: auto level on load", output);
            Assert.Contains("text: yes", output);
            // Auto save stays hidden while NewPhone's trial licence holds.
            Assert.False(Shown(device, "settingControlAutoSave"));
            // One plus step turns auto level from yes to no. The close stores it for the next Run.
            Act(device, "tap settingControlAutoLevel.btValuePlus", "wait 200", "back");
            device.Act("close");

            device = PhoneRun.Run(out output, "rotate landscape", "menu settings", "show", "back", flat, "menu open");
            Assert.Contains("text: no", output);
            int c = PhoneRun.Shown(device).Pixels[0];
            // Red of 0xC07840 stays near 0xC0 when auto level is off. The range allows JPEG error.
            Assert.InRange((c >> 16) & 0xFF, 0xB8, 0xC8);
            Act(device, "menu settings", "tap settingControlAutoLevel.btValuePlus", "wait 200", "back", flat, "menu open");
            // With auto level turned back on, the flat red channel is stretched to full 0xFF.
            Assert.Equal(0xFF, (PhoneRun.Shown(device).Pixels[0] >> 16) & 0xFF);

            Microsoft.Phone.Marketplace.LicenseInformation.Trial = false;
            device = PhoneRun.Run(out output, "rotate landscape", "menu settings");
            Assert.True(Shown(device, "settingControlAutoSave"));
        }

        [Fact]
        public void InfoShowsSizeAspectAndTheRgbHistograms()
        {
            PhoneRun.NewPhone();
            string output;
            global::Phone.Device device = PhoneRun.Run(out output, Choose("red.jpg", (x, y) => 0xFF0000, 640, 480), "menu open", "rotate landscape", "menu info", "show");
            // 640 * 480 = 307200 pixels, shown as 0.3 MP. The line end is matched, so the text
            // must end right after it.
            Assert.Contains("text: size: 0.3 MP" + Environment.NewLine, output);
            Assert.Contains("text: width: 640 pixels", output);
            Assert.Contains("text: height: 480 pixels", output);
            // 640 / 480 = 1.333, shown with two decimals.
            Assert.Contains("text: aspect ratio: 1.33", output);
            // Pure red: the R histogram is one full bar near 255, the G and B ones one full bar near 0.
            foreach (string h in new[] { "imageHistoR", "imageHistoG", "imageHistoB" })
            {
                WriteableBitmap w = new WriteableBitmap((BitmapSource)((Image)device.Find(h)).Source);
                Assert.Equal(new[] { 260, 132 }, new[] { w.PixelWidth, w.PixelHeight });
                // Columns 2 to 257 stand for levels 0 to 255, so level = column - 2. A non-zero
                // pixel in row 3 marks a bar that reaches that row.
                int[] bars = Enumerable.Range(2, 256).Where(x => w.Pixels[3 * w.PixelWidth + x] != 0).ToArray();
                Assert.Single(bars);
                // JPEG coding can move pure levels a little, hence 250 to 255 for red and 0 to 5
                // for the others.
                Assert.InRange(bars[0] - 2, h == "imageHistoR" ? 250 : 0, h == "imageHistoR" ? 255 : 5);
            }
        }

        [Fact]
        public void AboutShowsTheVersionWithTrialAndHandsEmailsWebAndPurchaseToThePhone()
        {
            PhoneRun.NewPhone();
            string output;
            global::Phone.Device device = PhoneRun.Run(out output, "rotate landscape", "menu about", "rotate portrait",
                "tap btpEmailToFriend", "tap btpEmailToDraraRio", "tap tbpVisit", "tap btpPurchaseFull");
            // The title carries TRIAL because NewPhone set a trial licence.
            Assert.Matches(@"version \d+(\.\d+)+ TRIAL", Text(device, "TopApplicationTitle"));
            // Each hand-off to the phone appears as one output line. The email to a friend has an
            // empty recipient.
            Assert.Contains("[email] to:  | subject:", output);
            Assert.Contains("[email] to: support@vendor.example | subject:", output);
            Assert.Contains("[web browser] http://www.vendor.example", output);
            Assert.Contains("[marketplace] details of", output);
        }

        [Fact]
        public void BackKeyAndBackButtonReturnFromEachSubpageToMainPageWithItsPicture()
        {
            PhoneRun.NewPhone();
            string output;
            global::Phone.Device device = PhoneRun.Run(out output, Choose("back.jpg", Gradient), "menu open", "rotate landscape");
            int[] picture = PhoneRun.Shown(device).Pixels;
            // All four subpages are left both by the back key and by the back button. Each time,
            // the main page must return with its picture's pixels unchanged.
            foreach (string page in new[] { "settings", "info", "about", "presets" })
                foreach (string back in new[] { "back", "tap btBack" })
                {
                    Act(device, "menu " + page);
                    Assert.NotEqual("MainPage", PageName(device));
                    Act(device, back);
                    Assert.Equal("MainPage", PageName(device));
                    Assert.Equal(picture, PhoneRun.Shown(device).Pixels);
                }
        }

        [Fact]
        public void MainPageAndAboutPageSwitchBetweenPortraitAndLandscapeLayouts()
        {
            PhoneRun.NewPhone();
            string output;
            // An empty script leaves the device in its starting portrait layout.
            global::Phone.Device device = PhoneRun.Run(out output);
            Assert.True(Shown(device, "MenuTopPanel"));
            Assert.False(Shown(device, "btb1"));
            Act(device, "rotate landscape");
            Assert.False(Shown(device, "MenuTopPanel"));
            Assert.True(Shown(device, "btb1") && Shown(device, "btb2") && Shown(device, "BottomApplicationTitle"));

            // About opens in landscape and must switch layouts when rotated while it is shown.
            Act(device, "menu about");
            Assert.True(Shown(device, "LayoutLandscape"));
            Assert.False(Shown(device, "LayoutPortrait"));
            Act(device, "rotate portrait");
            Assert.True(Shown(device, "LayoutPortrait"));
            Assert.False(Shown(device, "LayoutLandscape"));
            // Back on the main page, the portrait layout follows the rotation made on the about
            // page.
            Act(device, "back");
            Assert.True(Shown(device, "MenuTopPanel"));
            Assert.False(Shown(device, "btb1"));
        }
    }
}
