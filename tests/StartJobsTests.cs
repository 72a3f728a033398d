/*
 * Each test empties the isolated store and media library with NewPhone, builds JPEGs with
 * PhoneRun.Picture, then plays scripts through PhoneRun.Run. Between Runs in one test, the
 * isolated store, the media folder and the static license flag carry over, while Run clears the
 * in-memory settings. This lets a second Run check what the first one stored. Assertions read the
 * shown picture's pixels, the captured output text and the file names in the media folder.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using Xunit;

namespace DraraRio.Tests
{
    /// <summary>Start, open, take a photo, open from a token, save, lifecycle.</summary>
    public class StartJobsTests
    {
        /// <summary>A dull picture, grey levels 100 to 150 only: auto level stretches it.</summary>
        private static int Dull(int x, int y) { int g = 100 + x * 50 / 79; return (g << 16) | (g << 8) | g; }

        /// <summary>
        /// Takes the range of bits 8 to 15 (green) over every shown pixel, as max minus min. For a
        /// grey picture this is the grey-level range: Dull runs from 100 at x=0 to 100 + 79*50/79 =
        /// 150 at x=79, so an unstretched load gives about 50.
        /// </summary>
        private static int Spread(global::Phone.Device device)
        {
            int[] p = PhoneRun.Shown(device).Pixels;
            return p.Max(c => (c >> 8) & 255) - p.Min(c => (c >> 8) & 255);
        }

        [Fact]
        public void StartShowsTheWelcomeTextAndOpenLoadsTheChosenPhotoWithAutoLevelPerSetting()
        {
            PhoneRun.NewPhone();
            string photo = PhoneRun.Picture("open.jpg", 80, 60, Dull);
            string output;
            // The cancelled choice leaves nothing to open, so the welcome text stays and no
            // picture is shown.
            global::Phone.Device device = PhoneRun.Run(out output, "show", "choose cancel", "menu open", "show");
            Assert.Contains("text: open or capture a photo to begin", output);
            Assert.Null(device.ShownPicture());

            // auto level is on when nothing is stored
            device = PhoneRun.Run(out output, "choose " + photo, "menu open");
            // This new Run starts with no AUTOLEVEL key stored, so auto level is on. A spread
            // above 200 means the 50-wide range was stretched.
            Assert.Equal(80, device.ShownPicture().PixelWidth);
            Assert.Equal(60, device.ShownPicture().PixelHeight);
            Assert.True(Spread(device) > 200, "auto level stretches the levels");

            // Writing straight into the stored settings works because the next Run forgets the
            // in-memory copy and reads the store again.
            IsolatedStorageSettings.ApplicationSettings["AUTOLEVEL"] = false;
            IsolatedStorageSettings.ApplicationSettings.Save();
            device = PhoneRun.Run(out output, "choose " + photo, "menu open");
            // With auto level off, the spread stays near the original 50, within a margin for JPEG
            // error.
            Assert.InRange(Spread(device), 40, 60);
        }

        [Fact]
        public void TakePhotoTurnsByItsExifOrientationAndSavesNumberedPictures()
        {
            PhoneRun.NewPhone();
            // white on the left, black on the right; EXIF 6: the camera was turned 90 degrees
            string photo = PhoneRun.Picture("camera.jpg", 60, 40, (x, y) => x < 30 ? 0xFFFFFF : 0, 6);
            string output;
            // The first photo is saved, the cancelled camera adds nothing, and the third command
            // saves again. This gives exactly two numbered files.
            global::Phone.Device device = PhoneRun.Run(out output, "camera " + photo, "menu take photo", "camera cancel", "menu take photo", "camera " + photo, "menu take photo");
            WriteableBitmap shown = PhoneRun.Shown(device);
            // Orientation 6 swaps the sides, so the 60x40 picture is shown 40 wide and 60 tall.
            Assert.Equal(40, shown.PixelWidth);
            Assert.Equal(60, shown.PixelHeight);
            // Index 5*40+20 is row 5, column 20 of the 40-wide result, and 55*40+20 is row 55.
            // Bits 0 to 7 (blue) stand for the grey level of these black and white pixels.
            Assert.True((shown.Pixels[5 * 40 + 20] & 255) > 200, "the white half is on top");
            Assert.True((shown.Pixels[55 * 40 + 20] & 255) < 50, "the black half is below");
            Assert.Equal(new[] { "PS_000001.jpg", "PS_000002.jpg" }, Directory.GetFiles(PhoneRun.MediaFolder).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void AStartWithATokenLoadsThatPictureOfTheMediaLibrary()
        {
            PhoneRun.NewPhone();
            // Picture writes into the temporary root. The copy puts it in the media folder, where
            // the "token" start looks it up by file name.
            File.Copy(PhoneRun.Picture("shared.jpg", 50, 30, (x, y) => 0x808080), Path.Combine(PhoneRun.MediaFolder, "shared.jpg"));
            string output;
            global::Phone.Device device = PhoneRun.Run(out output, "token shared.jpg");
            Assert.Equal(50, device.ShownPicture().PixelWidth);
        }

        [Fact]
        public void SaveOffersToBuyInTrialAndWritesTheLibraryPictureWhenLicensed()
        {
            PhoneRun.NewPhone();
            string photo = PhoneRun.Picture("square.jpg", 40, 40, (x, y) => 0x20A020);
            string output;
            // The save before any picture is shown as disabled. The test expects two message
            // boxes, one per save in trial, and one marketplace visit, after the box answered ok.
            // Nothing reaches the library.
            PhoneRun.Run(out output, "menu save", "choose " + photo, "menu open", "menu save", "answer ok", "menu save");
            Assert.Contains("menu save: disabled", output);
            string[] lines = output.Split('\n');
            Assert.Equal(2, lines.Count(l => l.StartsWith("[message box]")));
            Assert.Single(lines, l => l.StartsWith("[marketplace]"));
            Assert.Empty(Directory.GetFiles(PhoneRun.MediaFolder));

            // The flag is static, so the next Run sees a full licence. NewPhone sets trial again
            // for other tests.
            Microsoft.Phone.Marketplace.LicenseInformation.Trial = false;
            PhoneRun.Run(out output, "choose " + photo, "menu open", "menu save");
            string saved = Assert.Single(Directory.GetFiles(PhoneRun.MediaFolder));
            Assert.Matches("PS_[0-9]{6}\\.jpg$", saved);
            BitmapImage picture = new BitmapImage();
            using (FileStream f = File.OpenRead(saved))
                picture.SetSource(f);
            Assert.Equal(40, picture.PixelWidth);
            Assert.Equal(39, picture.PixelHeight);

            // A save that fails leaves the picture modified: closing saves it once the library can be written.
            Directory.Delete(PhoneRun.MediaFolder, true);
            // A plain file at the media folder path makes writing the library fail.
            File.WriteAllText(PhoneRun.MediaFolder, "");
            global::Phone.Device device = PhoneRun.Run(out output, "choose " + photo, "menu open", "menu save");
            // Removing the blocking file lets the close that follows write the still-modified
            // picture.
            File.Delete(PhoneRun.MediaFolder);
            device.Act("close");
            Assert.Single(Directory.GetFiles(PhoneRun.MediaFolder));
        }

        /// <summary>
        /// NoInlining keeps the new object inside this method's frame, so no local of the test
        /// keeps it reachable when GC.Collect runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DropASecondSettingsObject() { new DraraRio.PhotoStudio.ApplicationSettings(); }

        [Fact]
        public void DeactivateAndCloseKeepTheSettingsAndThePictureForTheNextStart()
        {
            PhoneRun.NewPhone();
            string photo = PhoneRun.Picture("kept.jpg", 64, 48, (x, y) => 0x3060C0);
            string output;
            // Deactivate then close must leave current.jpg in the store for the next start.
            PhoneRun.Run(out output, "camera " + photo, "menu take photo", "deactivate", "close");
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                Assert.True(store.FileExists("current.jpg"));
            global::Phone.Device device = PhoneRun.Run(out output, "camera " + photo, "menu take photo");
            // A second settings object, dropped, leaves the app's settings to save on closing.
            DropASecondSettingsObject();
            // Collecting and waiting for pending finalizers lets any finalizer of the dropped
            // object run before the close.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            device.Act("close");
            Assert.Equal(64, device.ShownPicture().PixelWidth);
            // the picture number went on from the stored one
            Assert.Equal(new[] { "PS_000001.jpg", "PS_000002.jpg" }, Directory.GetFiles(PhoneRun.MediaFolder).Select(Path.GetFileName).OrderBy(n => n));
        }
    }
}
