using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DraraRio.Tests
{
    /// <summary>
    /// Runs the app on the device stand-in, as `dotnet run --project stubs/Phone -- SCRIPT` does,
    /// with the isolated store and the media library in a temporary folder of this test run.
    /// </summary>
    public static class PhoneRun
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "photostudio-tests-" + Environment.ProcessId);

        [ModuleInitializer]
        internal static void KeepAwayFromTheUsersFolders()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            Microsoft.Phone.Device.MediaLibraryFolder = Path.Combine(Root, "media");
        }

        public static string MediaFolder { get { return Microsoft.Phone.Device.MediaLibraryFolder; } }

        /// <summary>Empties the isolated store and the media library: a phone on which the app never ran.</summary>
        public static void NewPhone()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                foreach (string f in store.GetFileNames("*"))
                    store.DeleteFile(f);
            if (Directory.Exists(MediaFolder))
                Directory.Delete(MediaFolder, true);
            Directory.CreateDirectory(MediaFolder);
            Microsoft.Phone.Marketplace.LicenseInformation.Trial = true;
        }

        /// <summary>Starts the app as a new process would (no state left in memory) and plays the script.</summary>
        public static global::Phone.Device Run(out string output, params string[] script)
        {
            IsolatedStorageSettings.Forget();
            DraraRio.PhotoStudio.ApplicationSettings.S = null;
            DraraRio.PhotoStudio.TrialMode.Reset();
            StringWriter w = new StringWriter();
            global::Phone.Device device = new global::Phone.Device(w);
            int rc = device.Run(script);
            output = w.ToString();
            Assert.True(rc == 0, output);
            return device;
        }

        /// <summary>A JPEG of w x h in the temporary folder, each pixel of colour(x, y) (0xRRGGBB),
        /// with an EXIF orientation tag when orientation is not 0.</summary>
        public static string Picture(string name, int w, int h, Func<int, int, int> colour, int orientation = 0)
        {
            int[] pixels = new int[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    pixels[y * w + x] = unchecked((int)0xFF000000) | colour(x, y);
            MemoryStream jpeg = new MemoryStream();
            ImageCodec.EncodeJpeg(pixels, w, h, jpeg, 95);
            byte[] data = jpeg.ToArray();
            string path = Path.Combine(Root, name);
            Directory.CreateDirectory(Root);
            using (FileStream f = File.Create(path))
            {
                f.Write(data, 0, 2);
                if (orientation != 0)
                    f.Write(new byte[] { 0xFF, 0xE1, 0, 34, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0,
                        0x49, 0x49, 0x2A, 0, 8, 0, 0, 0, 1, 0, 0x12, 0x01, 3, 0, 1, 0, 0, 0, (byte)orientation, 0, 0, 0, 0, 0, 0, 0 });
                f.Write(data, 2, data.Length - 2);
            }
            return path;
        }

        /// <summary>The picture the shown page's image element shows, as premultiplied ARGB.</summary>
        public static WriteableBitmap Shown(global::Phone.Device device)
        {
            return new WriteableBitmap(device.ShownPicture());
        }
    }
}
