// Stand-in for System.Windows.Media.Imaging of Silverlight: BitmapSource, BitmapImage and
// WriteableBitmap with Pixels as int[] of premultiplied ARGB, as on the phone.
using System;
using System.IO;
using System.Windows;

namespace System.Windows.Media.Imaging
{
    public partial class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }
        /// <summary>The decoded picture, premultiplied ARGB, one int a pixel.</summary>
        internal int[] pixels = new int[0];

        public void SetSource(Stream streamSource)
        {
            int w, h;
            pixels = ImageCodec.Decode(streamSource, out w, out h);
            PixelWidth = w;
            PixelHeight = h;
        }
    }

    public partial class BitmapImage : BitmapSource
    {
        public Uri UriSource { get; set; }
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
    }

    public partial class WriteableBitmap : BitmapSource
    {
        public int[] Pixels { get { return pixels; } }

        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            pixels = new int[pixelWidth * pixelHeight];
        }

        public WriteableBitmap(BitmapSource source)
        {
            PixelWidth = source.PixelWidth;
            PixelHeight = source.PixelHeight;
            pixels = (int[])source.pixels.Clone();
        }

        public void Invalidate() { }
    }
}
