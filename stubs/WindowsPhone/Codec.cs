// Placeholder: JPEG/PNG decoding and JPEG encoding, handed on to served, purely managed packages.
using System;
using System.IO;

namespace System.Windows.Media.Imaging
{
    internal static partial class ImageCodec
    {
        /// <summary>Decodes a JPEG or PNG into premultiplied ARGB pixels.</summary>
        internal static int[] Decode(Stream s, out int w, out int h) { throw new NotImplementedException(); }

        /// <summary>Encodes premultiplied ARGB pixels as a JPEG of that quality (0-100).</summary>
        internal static void EncodeJpeg(int[] pixels, int w, int h, Stream s, int quality) { throw new NotImplementedException(); }
    }
}
