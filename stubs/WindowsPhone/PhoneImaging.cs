// Stand-in for the phone SDK's JPEG extension of WriteableBitmap (SaveJpeg, in
// System.Windows.Media.Imaging.Extensions) and for Application.GetResourceStream: the encoding is
// handed on to the codec (ImageCodec), resources are read from the assemblies' embedded resources.
using System;
using System.IO;
using System.Reflection;
using System.Windows.Resources;

namespace System.Windows.Media.Imaging
{
    public static partial class Extensions
    {
        /// <summary>
        /// Writes the bitmap as a JPEG of targetWidth x targetHeight (the picture stretched to it,
        /// nearest pixel) at quality 0-100; orientation is unused, as on the phone.
        /// </summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            int w = bitmap.PixelWidth, h = bitmap.PixelHeight;
            int[] src = bitmap.Pixels;
            int[] dst = src;
            if (targetWidth != w || targetHeight != h)
            {
                dst = new int[targetWidth * targetHeight];
                for (int y = 0; y < targetHeight; y++)
                {
                    int sy = (int)((y + 0.5) * h / targetHeight);
                    for (int x = 0; x < targetWidth; x++)
                        dst[y * targetWidth + x] = src[sy * w + (int)((x + 0.5) * w / targetWidth)];
                }
            }
            ImageCodec.EncodeJpeg(dst, targetWidth, targetHeight, targetStream, quality);
        }
    }
}

namespace System.Windows
{
    public partial class Application
    {
        /// <summary>"AssemblyName;component/path": the resource that assembly embeds under the logical name path; null when there is none.</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string s = uriResource.OriginalString;
            int sep = s.IndexOf(";component/", StringComparison.Ordinal);
            Assembly assembly = Assembly.Load(new AssemblyName(s.Substring(0, sep)));
            Stream stream = assembly.GetManifestResourceStream(s.Substring(sep + ";component/".Length));
            return stream == null ? null : new StreamResourceInfo(stream);
        }
    }
}
