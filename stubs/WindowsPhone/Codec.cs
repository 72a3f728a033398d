// Stand-in for the phone's picture codecs: JPEG/PNG decoding and JPEG encoding, handed on to the
// served, purely managed packages StbImageSharp and StbImageWriteSharp. Pixels are premultiplied
// ARGB ints, as WriteableBitmap.Pixels holds them on the phone.
using System;
using System.IO;

namespace System.Windows.Media.Imaging
{
    internal static partial class ImageCodec
    {
        /// <summary>Decodes a JPEG or PNG into premultiplied ARGB pixels.</summary>
        internal static int[] Decode(Stream s, out int w, out int h)
        {
            StbImageSharp.ImageResult img = StbImageSharp.ImageResult.FromStream(s, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            w = img.Width;
            h = img.Height;
            byte[] d = img.Data;
            int[] pixels = new int[w * h];
            for (int i = 0, j = 0; i < pixels.Length; i++, j += 4)
            {
                int a = d[j + 3];
                pixels[i] = (a << 24) | ((d[j] * a + 127) / 255 << 16) | ((d[j + 1] * a + 127) / 255 << 8) | ((d[j + 2] * a + 127) / 255);
            }
            return pixels;
        }

        /// <summary>Encodes premultiplied ARGB pixels as a JPEG of that quality (0-100).</summary>
        internal static void EncodeJpeg(int[] pixels, int w, int h, Stream s, int quality)
        {
            new StbImageWriteSharp.ImageWriter().WriteJpg(Colours(pixels, w, h), w, h, StbImageWriteSharp.ColorComponents.RedGreenBlue, s, quality);
        }

        /// <summary>Encodes premultiplied ARGB pixels as a PNG of their colours (the device's shots).</summary>
        internal static void EncodePng(int[] pixels, int w, int h, Stream s)
        {
            new StbImageWriteSharp.ImageWriter().WritePng(Colours(pixels, w, h), w, h, StbImageWriteSharp.ColorComponents.RedGreenBlue, s);
        }

        private static byte[] Colours(int[] pixels, int w, int h)
        {
            // Alpha is not written: each pixel is un-premultiplied and written as its colour.
            byte[] d = new byte[w * h * 3];
            for (int i = 0, j = 0; i < w * h; i++, j += 3)
            {
                int p = pixels[i];
                int a = (p >> 24) & 255;
                for (int k = 0; k < 3; k++)
                {
                    int c = (p >> (16 - 8 * k)) & 255;
                    d[j + k] = (byte)(a == 0 ? 0 : System.Math.Min(255, (c * 255 + a / 2) / a));
                }
            }
            return d;
        }
    }
}
