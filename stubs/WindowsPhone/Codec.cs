// Placeholder: JPEG/PNG codec handed on to a served package (written by the imaging work).
using System;
using System.IO;
namespace System.Windows.Media.Imaging
{
    internal static partial class ImageCodec
    {
        internal static int[] Decode(Stream s, out int w, out int h) { throw new NotImplementedException(); }
    }
}
