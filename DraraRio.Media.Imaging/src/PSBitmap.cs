namespace DraraRio.Media.Imaging;

using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using DraraRio.Math;

/// <summary>
/// Provides an WriteableBitmap wrapper that uses numeric tricks to access/set the
/// pixels of the underlying bitmap. Normaly, to set the color of the pixels, you
/// have to lock the source buffer of the WriteableBitmap by calling the Lock() method,
/// modify the bitmap's buffer, and unlock it by calling the Unlock() method.
/// In this class, you can act directly with the bitmap pixel. That make things easier.
/// </summary>
public class PSBitmap
{

    // PRIVATE CLASS FIELDS //

    /// <summary>
    /// Contains an array of double that stores the histogram of the source bitmap.
    /// Each value represents the count of each pixel value in the bitmap of the RGB color system.
    /// Index: [0-255]
    /// </summary>
    private double[] shrgb = null;

    /// <summary>
    /// Contains an array of double that stores the histogram of the source bitmap.
    /// Each value represents the count of each pixel red value in the bitmap.
    /// Index: [0-255]
    /// </summary>
    private double[] shr = null;

    /// <summary>
    /// Contains an array of double that stores the histogram of the source bitmap.
    /// Each value represents the count of each pixel green value in the bitmap.
    /// Index: [0-255]
    /// </summary>
    private double[] shg = null;

    /// <summary>
    /// Contains an array of double that stores the histogram of the source bitmap.
    /// Each value represents the count of each pixel blue value in the bitmap.
    /// Index: [0-255]
    /// </summary>
    private double[] shb = null;

    /// <summary>
    /// Contains an array of double that stores the cumulated histogram of the source bitmap.
    /// Each value represents the count of each pixel red value in the bitmap until a certain level.
    /// Index: [0-255]
    /// </summary>
    private double[] chr = null;

    /// <summary>
    /// Contains an array of double that stores the cumulated histogram of the source bitmap.
    /// Each value represents the count of each pixel green value in the bitmap until a certain level.
    /// Index: [0-255]
    /// </summary>
    private double[] chg = null;

    /// <summary>
    /// Contains an array of double that stores the cumulated histogram of the source bitmap.
    /// Each value represents the count of each pixel blue value in the bitmap until a certain level.
    /// Index: [0-255]
    /// </summary>
    private double[] chb = null;

    /// <summary>
    /// Contains an array of double that stores the histogram of the source bitmap.
    /// Each value represents the count of each pixel H (Hue) value in the bitmap of the HSL color system.
    /// Index: [0-255]
    /// </summary>
    private double[] shh = null;

    /// <summary>
    /// Contains an array of double that stores the histogram of the source bitmap.
    /// Each value represents the count of each pixel S (Satturation) value in the bitmap of the HSL color system.
    /// Index: [0-255]
    /// </summary>
    private double[] shs = null;

    /// <summary>
    /// Contains an array of double that stores the histogram of the source bitmap.
    /// Each value represents the count of each pixel L (Lightness) value in the bitmap of the HSL color system.
    /// Index: [0-255]
    /// </summary>
    private double[] shl = null;

    /// <summary>
    /// Contains an array of double that stores the cumulated histogram of the source bitmap.
    /// Each value represents the count of each pixel H (Hue) value in the bitmap until a certain level of the HSL color system.
    /// Index: [0-255]
    /// </summary>
    private double[] chh = null;

    /// <summary>
    /// Contains an array of double that stores the cumulated histogram of the source bitmap.
    /// Each value represents the count of each pixel S (Saturation) value in the bitmap until a certain level of the HSL color system.
    /// Index: [0-255]
    /// </summary>
    private double[] chs = null;

    /// <summary>
    /// Contains an array of double that stores the cumulated histogram of the source bitmap.
    /// Each value represents the count of each pixel L (Lightness) value in the bitmap until a certain level of the HSL color system.
    /// Index: [0-255]
    /// </summary>
    private double[] chl = null;


    /// <summary>
    /// Contains the WriteableBitmap objects used by the PSBitmap class.
    /// This WritableBitmap contains all the bitmap pixels values
    /// an is really usefull to set/get directly the values of the bitmap pixel in the user code.
    /// You can see this object as an enhanced buffer than you'll use to update the Image control of your screen.
    /// </summary>
    public WriteableBitmap wbmp;

    /// <summary>
    /// Gets an LinearLevels byte-array then can be used to cancel any change made with a LinearLevels transform.
    /// </summary>
    /// <returns></returns>
    private byte[] GetLinearLevelsIdentity()
    {
        byte[] level = new byte[256];

        for (int i = 0; i < 256; ++i)
            level[i] = Convert.ToByte(i);

        return level;
    }

    /// <summary>
    /// Gets a byte[] table witch can be used to quickly apply a Type I (Shift) modification 
    /// to every pixel of a bitmap.
    /// </summary>
    /// <param name="il"></param>
    /// <returns></returns>
    private byte[] GetLinearLevelsType1(double il)
    {
        // if the input level is out of range, return null to indicate that the user had
        // entered bad arguments
        if (il < -1 || il > 1)
            return null;

        byte[] level;

        // input level is negative (darken the image)
        if (il < 0)
        {
            level = new byte[256];
            // sharpen index to start at zero in the new table
            int sharpen = Convert.ToInt32(-il * 255);
            int i = 0;
            for (; i < sharpen; ++i)
                level[i] = 0;

            for (; i < 256; ++i)
                level[i] = Convert.ToByte(i - sharpen);
        }
        else if (il > 0)    // input level is positive (lighten the image)
        {
            level = new byte[256];
            // flatten index to end with 255 in the new table
            int flatten = Convert.ToInt32((1 - il) * 255);
            int i = 255;
            for (; i > flatten; --i)
                level[i] = 255;

            // This continues downward from flatten. At il = 1 flatten is 0, so every level maps to
            // 255.
            for (; i >= 0; --i)
                level[i] = Convert.ToByte(255 - flatten + i);
        }
        else
            level = GetLinearLevelsIdentity();  // input level is 0, no change will be made
                                                // to the levels

        return level;
    }

    /// <summary>
    /// Gets a byte[] table witch can be used to quickly apply a Type II (Shrink) modification 
    /// to every pixel of a bitmap.
    /// </summary>
    /// <param name="il1"></param>
    /// <param name="il2"></param>
    /// <returns></returns>
    private byte[] GetLinearLevelsType2(double il1, double il2)
    {
        // create the new table
        byte[] level = new byte[256];

        // if the input pararameters are out of range, return null to indicate that the
        // user had entered bad arguments
        if (il1 < 0 || il1 > 1 || il2 < 0 || il2 > 1 || il1 >= il2)
            return null;

        // convert the double input level point into integers
        // the levels should be between 0-255
        int n1 = Convert.ToInt32(il1 * 255);
        int n2 = Convert.ToInt32(il2 * 255);
        // Rounding can make two distinct inputs land on the same integer (for example 0.5 and
        // 0.501 both give 128). Forcing n2 above n1 keeps the divisor below from being zero.
        if (n1 >= n2)
            n2 = n1 + 1;

        int i = 0;

        // sharpen input levels to 0
        for (; i < n1; ++i)
            level[i] = 0;

        // contrast the input levels from 0-255, to 0-255
        for (; i < n2; ++i)
            level[i] = Convert.ToByte(((double)(i - n1) / (double)(n2 - n1)) * 255);

        // flatten input levels to 255
        for (; i < 256; ++i)
            level[i] = 255;

        return level;
    }

    /// <summary>
    /// Gets a byte[] table witch can be used to quickly apply a Type III (Contrast) modification 
    /// to every pixel of a bitmap.
    /// Contrast transforms function in 3 steps:
    ///     - All pixels under the input threshold 1 are are leveled to the output threshold 1
    ///     - All pixels between the input thresholds 1 and 2 are leveled to the output level
    ///       to create a linear function
    ///     - All pixels over the input threshold 2 are are leveled to the output threshold 2
    /// </summary>
    /// <param name="il1">The input level 1 ([0.0-1.0])</param>
    /// <param name="il2">The input level 2 ([0.0-1.0])</param>
    /// <param name="ol1">The output level 1 ([0.0-1.0])</param>
    /// <param name="ol2">The output level 2 ([0.0-1.0])</param>
    /// <returns></returns>
    private byte[] GetLinearLevelsType3(double il1, double il2, double ol1,
    double ol2)
    {
        // create the new table
        byte[] level = new byte[256];

        // if the input pararameters are out of range, return null to indicate that the
        // user had entered bad arguments
        if (il1 < 0 || il1 > 1 || il2 < 0 || il2 > 1 || il1 >= il2)
            return null;

        if (ol1 < 0 || ol1 > 1 || ol2 < 0 || ol2 > 1 || ol1 >= ol2)
            return null;

        // convert the double input level point into integers
        // the levels should be between 0-255
        int n1 = Convert.ToInt32(il1 * 255);
        int n2 = Convert.ToInt32(il2 * 255);
        // The same guard as in Type2: it keeps n2 - n1 non-zero after rounding.
        if (n1 >= n2)
            n2 = n1 + 1;

        int i = 0;
        // sharpen input levels to 0
        for (; i < n1; ++i)
            level[i] = Convert.ToByte(ol1 * 255);

        // contrast the input levels from 0-255, to 0-255
        double contfactor = 255.0 * (ol2 - ol1) / Convert.ToDouble(n2 - n1);
        for (; i < n2; ++i)
            level[i] = Convert.ToByte(Convert.ToDouble(i - n1) * contfactor + ol1 * 255);

        // flatten input levels to 255
        for (; i < 256; ++i)
            level[i] = Convert.ToByte(255.0 * ol2);

        return level;
    }

    /// <summary>
    /// Gets a byte[] table witch can be used to quickly apply a Type III (Contrast) modification 
    /// to every pixel of a bitmap.
    /// Contrast transforms function in 3 steps:
    ///     - Input contrast threshold: part of all shades of a region are set to 0 (or 255) to increase
    ///       contrast with a continuous linear function.
    ///     - All pixels between the input thresholds 1 and 2 (which are linearly transformed to output thresholds 
    ///       values)
    /// </summary>
    /// <param name="il1">The input level 1 ([-1.0;1.0])</param>
    /// <param name="il2">The input level 2 ([-1.0;1.0])</param>
    /// <returns></returns>
    private byte[] GetLinearLevelsType4(double il1, double il2)
    {
        // if the input pararameters are out of range, return null to indicate that the
        // user had entered bad arguments
        if (il1 < -1.0 || il1 > 1.0 || il2 < -1.0 || il2 > 1.0)
            return null;

        // build contrast points
        Point P1;
        Point P2;

        // A positive il1 moves the black point right along the input axis. A negative one raises
        // the output for black instead. Example: il1 = -0.2 makes pure black map to 0.2 × 255 =
        // 51.
        if (il1 >= 0.0) P1 = new Point(il1, 0.0);
        else P1 = new Point(0.0, -il1);

        // A positive il2 moves the white point left along the input axis. A negative one lowers
        // the output for white. Example: il2 = -0.1 caps white at 0.9.
        if (il2 >= 0.0) P2 = new Point(1.0 - il2, 1.0);
        else P2 = new Point(1.0, 1.0 + il2);

        // check for illegal values
        if (P1.X >= P2.X) return null;

        // build line function
        double a = (P2.Y - P1.Y) / (P2.X - P1.X);

        byte[] tm = new byte[256];

        // determine flat (dark) part of the transform
        int i;
        // Breakpoints are placed on a 256-step grid. Example: il1 = 0.1 and il2 = 0.1 give P1 =
        // (0.1, 0), P2 = (0.9, 1), a slope of 1.25, si = 26 and ei = 230, so inputs 0-25 become 0
        // and 230-255 become 255.
        int si = Convert.ToInt32(P1.X * 256); // start 
        int ei = Convert.ToInt32(P2.X * 256);
        if (si >= ei) ei = si + 1;

        double ii, xx;
        double step = 1 / 256.0;

        for (i = 0, ii = 0; i < si; i++, ii += step) tm[i] = 0;
        for (; i < ei; i++, ii += step)
        {
            xx = (ii - P1.X) * a + P1.Y;
            // The bound keeps rounding at the ends of the line from leaving 0-255 before the byte
            // conversion.
            tm[i] = Convert.ToByte((xx * 255).Bound(0, 255));
        }
        for (; i < 256; i++, ii += step) tm[i] = 255;

        return tm;
    }

    public void PSOIPinch(PSBitmap srcbmp, double D, double Q, int xc, int yc, double zoom)
    {
        // The distortion writes this bitmap from srcbmp around the centre (xc, yc) at the given
        // zoom.
        PinchDistortion p = new PinchDistortion(D, Q) { Zoom = zoom, Xc = xc, Yc = yc };
        p.Compute_Optimized(this, srcbmp);
    }

    public void PSOIPinch_QuickAndDirty(PSBitmap srcbmp, double D, double Q, int xc, int yc, double zoom)
    {
        PinchDistortion p = new PinchDistortion(D, Q) { Zoom = zoom, Xc = xc, Yc = yc };
        p.Compute_QuickAndDirty(this, srcbmp);
    }


    public void PSOIBulge(PSBitmap srcbmp, double D, double Q, int xc, int yc, double zoom)
    {
        BulgeDistortion p = new BulgeDistortion(D, Q) { Zoom = zoom, Xc = xc, Yc = yc };
        p.Compute_Optimized(this, srcbmp);
    }

    public void PSOIBulge_QuickAndDirty(PSBitmap srcbmp, double D, double Q, int xc, int yc, double zoom)
    {
        BulgeDistortion p = new BulgeDistortion(D, Q) { Zoom = zoom, Xc = xc, Yc = yc };
        p.Compute_QuickAndDirty(this, srcbmp);
    }


    /// <summary>
    /// Adds a vertical color gradient across the image.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="uithread">A value indicating whether the command should be executed on the UI thread (or syncronously assuming the application is already calling this method from the UI thread)</param>
    /// /// <param name="t">Size of the top band ([0.0; 1.0])</param>
    /// <param name="b">Size of the bottom band ([0.0; 1.0])</param>
    /// <param name="d">Opacity scale of the band ([0.0; 1.0])</param>
    /// <param name="colorrgb">The RGB color to add ([0; 16777215])</param>
    public void PSOIAddHBandColorGradient(PSBitmap srcbmp, bool uithread, double t, double b, double d, Color colorrgb)
    {
        PSOIAddHBandColorGradient_Optimized(srcbmp, uithread, t, b, d, colorrgb);
    }

    /// <summary>
    /// Adds a vertical color gradient across the image.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// /// <param name="t">Size of the top band ([0.0; 1.0])</param>
    /// <param name="b">Size of the bottom band ([0.0; 1.0])</param>
    /// <param name="d">Opacity scale of the band ([0.0; 1.0])</param>
    /// <param name="colorrgb">The RGB color to add ([0; 16777215])</param>
    private void PSOIAddHBandColorGradient_Unoptimized(PSBitmap srcbmp, bool uithread, double t, double b, double d, Color colorrgb)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        // Determine color factors
        double kc1, kc2, kr1, kr2, coeff1, coeff2, incoeff, xc1, xc2;

        // Determine top band steps
        if (t <= 0.0)
        {
            xc1 = 0.0;
            kc1 = 1.0;
        }
        else
        {
            xc1 = d;
            kc1 = 1.0 / (Convert.ToDouble(height) * t);
        }

        // Determine bottom band steps
        if (b <= 0.0)
        {
            xc2 = 0.0;
            kc2 = 1.0;
        }
        else
        {
            xc2 = d;
            kc2 = 1.0 / (Convert.ToDouble(height) * b);
        }

        // Interate through the rows 
        int x, y, i;
        double rd = Convert.ToDouble(colorrgb.R);
        double gd = Convert.ToDouble(colorrgb.G);
        double bd = Convert.ToDouble(colorrgb.B);
        // The top coefficient k grows by 1/(height × t) per row, so at row height × t the weight
        // is d / (1 + 1) = d / 2. The bottom coefficient starts at 1/b and reaches 0 on the last
        // row, mirroring the top band.
        for (y = 0, kr1 = 0, kr2 = Convert.ToDouble(height) * kc2, i = 0; y < height; y++)
        {
            // Iterate through the columns
            for (x = 0; x < width; x++)
            {
                // Determine coefficient
                coeff1 = xc1 / (1 + kr1 * kr1);
                coeff2 = xc2 / (1 + kr2 * kr2);

                // Determine inclusion coefficient
                incoeff = Math.Max(coeff1, coeff2);

                // Change pixels values
                int c = srcbmp.GetPixelINT(x, y);
                int cr = Convert.ToByte( ((float)((c >> 16) & 255) * (1 - incoeff) + rd * incoeff).Bound(0, 255) );
                int cg = Convert.ToByte( ((float)((c >> 8) & 255) * (1 - incoeff) + gd * incoeff).Bound(0, 255));
                int cb = Convert.ToByte( ((float)((c) & 255) * (1 - incoeff) + bd * incoeff).Bound(0, 255));

                // Set the color using the current index increment
                this.SetPixelINT(i, (255 << 24) | (cr << 16) | (cg << 8) | cb);

                i += 1;
            }

            // Increment by coefficient
            kr1 += kc1;
            kr2 -= kc2;
        }
    }

    /// <summary>
    /// Adds a vertical color gradient across the image.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// /// <param name="t">Size of the top band ([0.0; 1.0])</param>
    /// <param name="b">Size of the bottom band ([0.0; 1.0])</param>
    /// <param name="d">Opacity scale of the band ([0.0; 1.0])</param>
    /// <param name="colorrgb">The RGB color to add ([0; 16777215])</param>
    private void PSOIAddHBandColorGradient_Optimized(PSBitmap srcbmp, bool uithread, double t, double b, double d, Color colorrgb)
    {
        if (uithread)
        {
            POIAddHBandColorGradient(this, srcbmp, t, b, d, colorrgb);
        }
        else
        {
            // The event is disposed only after WaitOne returns, so the lambda's Set always targets
            // a live handle.
            using (AutoResetEvent a = new AutoResetEvent(false))
            {
                // Silverlight UI elements such as Canvas and Rectangle may only be created and
                // rendered on the UI thread, so the work is queued to the dispatcher. This thread
                // then blocks until the lambda signals. Calling this branch from the UI thread
                // itself would block the dispatcher that must run the lambda, so callers already
                // on the UI thread must pass uithread = true.
                Deployment.Current.Dispatcher.BeginInvoke(() => { POIAddHBandColorGradient(this, srcbmp, t, b, d, colorrgb); a.Set(); });
                a.WaitOne();
            }
        }
    }

    /// <summary>
    /// Adds a vertical color gradient across the image.
    /// </summary>
    /// <param name="dstbmp">The destination bitmap</param>
    /// <param name="srcbmp">The source bitmap</param>
    /// /// <param name="t">Size of the top band ([0.0; 1.0])</param>
    /// <param name="b">Size of the bottom band ([0.0; 1.0])</param>
    /// <param name="d">Opacity scale of the band ([0.0; 1.0])</param>
    /// <param name="colorrgb">The RGB color to add ([0; 16777215])</param>
    private void POIAddHBandColorGradient(PSBitmap dstbmp, PSBitmap srcbmp, double t, double b, double d, Color colorrgb)
    {
        Canvas c = new Canvas();

        // Add the original image
        Image i = new Image();
        i.Source = srcbmp.wbmp;

        // If a top band exists, generate it and add it to the canvas
        Rectangle tr = new Rectangle();
        if (t > 0.0)
        {
            tr.Width = Convert.ToDouble(srcbmp.PixelWidth);
            tr.Height = Convert.ToDouble(srcbmp.PixelHeight) * t;

            LinearGradientBrush trbrush = new LinearGradientBrush();
            trbrush.StartPoint = new Point(0.5, 0.0);
            trbrush.EndPoint = new Point(0.5, 1.0);

            GradientStop trs = new GradientStop();
            // The top stop carries the band colour at opacity d and the end stop is fully
            // transparent, so the band fades out toward the image centre. d must stay within [0,
            // 1] or the byte conversion overflows.
            trs.Color = Color.FromArgb(Convert.ToByte(d * 255), colorrgb.R ,colorrgb.G , colorrgb.B);
            trs.Offset = 0.0;
            trbrush.GradientStops.Add(trs);

            GradientStop tre = new GradientStop();
            tre.Color = Color.FromArgb(0, colorrgb.R, colorrgb.G, colorrgb.B);
            tre.Offset = 1.0;
            trbrush.GradientStops.Add(tre);

            tr.Fill = trbrush;
        }

        // If a bottom band exists, generate it and add it to the canvas
        Rectangle br = new Rectangle();
        if (b > 0.0)
        {
            // The bottom band is positioned only through its top margin, which is height × (1 -
            // b), so it ends exactly at the bottom edge. Example: height 800 and b = 0.25 place a
            // 200-pixel band starting at y = 600.
            br.Margin = new Thickness(0.0, srcbmp.PixelHeight * (1.0 - b), 0.0, 0.0);
            br.Width = Convert.ToDouble(srcbmp.PixelWidth);
            br.Height = Convert.ToDouble(srcbmp.PixelHeight) * b;

            LinearGradientBrush brbrush = new LinearGradientBrush();
            brbrush.StartPoint = new Point(0.5, 0.0);
            brbrush.EndPoint = new Point(0.5, 1.0);

            GradientStop trs = new GradientStop();
            trs.Color = Color.FromArgb(0, colorrgb.R, colorrgb.G, colorrgb.B);
            trs.Offset = 0.0;
            brbrush.GradientStops.Add(trs);

            GradientStop tre = new GradientStop();
            // The bottom band is the mirror of the top one: transparent at its top edge, reaching
            // opacity d at the bottom of the image.
            tre.Color = Color.FromArgb(Convert.ToByte(d * 255), colorrgb.R, colorrgb.G, colorrgb.B);
            tre.Offset = 1.0;
            brbrush.GradientStops.Add(tre);

            br.Fill = brbrush;
        }

        // Children render in insertion order, so the source image must be added first for the
        // bands to be composited on top of it.
        c.Children.Add(i);

        if (t > 0.0)
        {
            c.Children.Add(tr);
        }

        if (b > 0.0)
        {
            c.Children.Add(br);
        }

        // Render draws the canvas into the bitmap's back buffer. The Invalidate that follows is
        // what publishes those changes to anything displaying the bitmap.
        dstbmp.wbmp.Render(c, null);

        // Without Invalidate the rendered pixels would not show in an Image bound to this bitmap.
        dstbmp.wbmp.Invalidate();
    }

    /// <summary>
    /// Transforms the RGB levels of the image using a lookup table per color plane.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="levelR">The red lookup table</param>
    /// <param name="levelG">The green lookup table</param>
    /// <param name="levelB">The blue lookup table</param>
    public void PSOITransformRGBLevels(PSBitmap srcbmp, byte[] levelR, byte[] levelG, byte[] levelB)
    {
        // The tables must have at least 256 entries. The level builders return null for
        // out-of-range arguments, and indexing a null table throws NullReferenceException.
        PSOITransformRGBLevels_Optimized(srcbmp, levelR, levelG, levelB);
    }

    /// <summary>
    /// Transforms the RGB levels of the image using a lookup table per color plane.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="levelR">The red lookup table</param>
    /// <param name="levelG">The green lookup table</param>
    /// <param name="levelB">The blue lookup table</param>
    private void PSOITransformRGBLevels_Standard(PSBitmap srcbmp, byte[] levelR, byte[] levelG, byte[] levelB)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        Color rgb;
        byte a, r, g, b;
        int x;
        for (int y = 0, i = 0; y < height; ++y)
            for (x = 0; x < width; ++x)
            {
                // get the pixel value
                rgb = srcbmp.GetPixelRGB(x, y);
                // Alpha is forced opaque, and the source is read through GetPixelRGB, which
                // un-premultiplies it.
                a = 255;
                r = levelR[rgb.R];
                g = levelG[rgb.G];
                b = levelB[rgb.B];
                this.SetPixelARGB(i, a, r, g, b);
                ++i;
            }
    }

    private void PSOITransformRGBLevels_Optimized(PSBitmap srcbmp, byte[] levelR, byte[] levelG, byte[] levelB)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        int x;
        for (int y = 0, i = 0; y < height; ++y)
            for (x = 0; x < width; ++x)
            {
                // get the pixel value
                int rgb = src[i];
                int r = (rgb >> 16) & 255;
                int g = (rgb >> 8) & 255;
                int b = (rgb) & 255;

                r = levelR[r];
                g = levelG[g];
                b = levelB[b];

                // set the pixel value
                dst[i] = (255 << 24) | (r << 16) | (g << 8) | b;


                ++i;
            }
    }

    /// <summary>
    /// Corrects an image using a sigma filter.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="sigma">The standard deviation of the Gaussian, in pixels.</param>
    public void PSOISigmaSharpen(PSBitmap srcbmp, double sigma)
    {
        double kr = GetOptimalSharpenKernelRadius(sigma);
        
        PSOIIdentity(srcbmp);
    }

    private double GetOptimalSharpenKernelRadius(double sigma)
    {
        double sigma_abs = Math.Abs(sigma);

        // A sigma at or near zero would make the exponent divide by zero, so the smallest radius,
        // 1, is returned.
        if (sigma_abs <= 1e-06)
            return (1);

        double coeff_exp = 1.0 / (2.0 * sigma_abs * sigma_abs);
        double coeff_factor = 1.0 / (Math.PI * sigma_abs * sigma_abs);

        int matrixsize = 0;
        int ks, x, y;
        double last_coeff;
        double sum = 0;

        matrixsize = 5;

        // The square kernel grows by 2 (5, 7, 9, ...) until its outermost centre-line coefficient,
        // relative to the whole 2-D sum, falls below 1/65535.
        while (true)
        {
            // Compute sum of all matrix values (in 2D, not the sum of the desired central column)
            sum = 0;
            ks = matrixsize / 2;
            for (y = -ks; y <= ks; y++)
                for (x = -ks; x <= ks; x++)
                    sum += Math.Exp(-(double)(x * x + y * y) * coeff_exp) * coeff_factor;

            // Compute last coefficient of the column of interest (not the sum of all matrix values)
            last_coeff = Math.Exp(-(double)(ks * ks) * coeff_exp) * coeff_factor / sum;

            // Test termination condition (quite arbitrary, by the way).
            if (last_coeff < (1.0 / 65535))
                break;

            // Increment matrix size and continue
            matrixsize += 2;
        }

        // The size that met the condition is reduced by one step before being halved with integer
        // division. Example: stopping at 9 returns (9 - 3) / 2 = 3.
        return ( (matrixsize - 2 - 1) / 2 );
    }

    /// <summary>
    /// Sets every pixel of the image to opaque black.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    public void PSOINull(PSBitmap srcbmp)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        // Every pixel becomes opaque black; the source pixels are not read.
        int p = ColorExtensions.ARGBtoINT(255, 0, 0, 0);
        int x;
        for (int y = 0, i = 0; y < height; ++y)
            for (x = 0; x < width; ++x)
            {
                this.SetPixelINT(i, p);
                ++i;
            }
    }

    /// <summary>
    /// Change the hue, saturation and lightness of an image using the HSL color system.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="sHue">The hue shift ([0,06; 5.94])</param>
    /// <param name="sSat">The saturation shift ([0,0; 1,0])</param>
    /// <param name="sLit">The lightness shift ([0,0; 1,0]). Middle is 0.5.</param>
    public void PSOIMatrixAddHSL(PSBitmap srcbmp, double sHue, double sSat, double sLit)
    {
        // Build the matrix !
        MatrixRotateHKeepL mc = new MatrixRotateHKeepL(sHue);

        // Satturation matrix
        double c;
        // Negative shifts scale saturation down (−0.5 gives 0.5). Values 0-0.5 scale it from 1 to
        // 2, and 0.5-1 scale it from 2 to 4.
        if (sSat < 0)
            c = sSat + 1;
        else if (sSat < 0.5)
            c = sSat * 2 + 1;
        else
            c = ((sSat - 0.5) * 4) + 2;

        MatrixAdjustSat cc = new MatrixAdjustSat(c);

        // Lightness matrix
        double l = sLit + 1;
        MatrixAdjustLit cl = new MatrixAdjustLit(l);

        // lightness matrix
        double fadd = 0;
        // Only the upper half of the lightness range also adds a constant to RGB. Example: sLit =
        // 0.75 adds 64 to each channel.
        if (sLit > 0.5)
            fadd = (((sLit - 0.5) * 256));

        MatrixAddRGB lm = new MatrixAddRGB(fadd, fadd, fadd); ;

        // build the matrix
        IdentityMatrix I = new IdentityMatrix();
        // The saturation and hue matrices are combined first, then lightness, then the RGB offset.
        // Reordering the multiplications changes the result.
        I.Multiply(cc, mc);
        I.Multiply(I, cl);
        I.Multiply(I, lm);

        // crunch
        I.Compute(this, srcbmp);
    }

    /// <summary>
    /// Changes the hue, saturation and lightness of an image using the HSL color system.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="hueshift">The hue shift ([0.0; 360.0])</param>
    /// <param name="saturationshift">The saturation shift ([0.0; 100.0])</param>
    /// <param name="lightnessshift">The lightness shift ([0.0; 100.0])</param>
    public void PSOIAddHSL(PSBitmap srcbmp, double hueshift, double saturationshift,
        double lightnessshift)
    {
        PSOIAddHSL_Optimized(srcbmp, hueshift, saturationshift, lightnessshift);
    }

    private void PSOIAddHSL_Optimized(PSBitmap srcbmp, double hueshift, double saturationshift,
        double lightnessshift)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        int x, w;
        double r, g, b, min, max, diff, xcomp;

        double fH = 0;
        double fS = 0;
        double fL = 0;

        // Dividing by 60 turns degrees into hue sextants 0-6, the unit the conversion below uses.
        hueshift /= 60;

        for (int y = 0, j = 0; y < height; ++y)
            for (x = 0; x < width; ++x, ++j)
            {
                // get the pixel value
                w = src[j];
                
                // get each HSL value
                r = Convert.ToDouble((w >> 16) & 255) / 255;
                g = Convert.ToDouble((w >> 8) & 255) / 255;
                b = Convert.ToDouble((w) & 255) / 255;

                max = Math.Max(Math.Max(r, g), b);
                min = Math.Min(Math.Min(r, g), b);
                diff = max - min;

                // get hue
                if (diff == 0)
                {
                    fH = 0;
                }
                else if (max == r)
                {
                    // Red-dominant hues can come out negative, so 6 is added to keep the sextant
                    // in [0, 6).
                    fH = (((g - b) / diff) % 6);
                    fH = (fH < 0) ? fH + 6 : fH;
                }
                else if (max == g)
                {
                    fH = ((b - r) / diff + 2);
                }
                else if (max == b)
                {
                    fH = ((r - g) / diff + 4);
                }

                // get lightness
                fL = 0.5 * (max + min);

                // get saturation
                if (diff == 0)
                {
                    fS = 0;
                }
                else if (fL <= 0.5)
                {
                    fS = (diff / (2 * fL));
                }
                else if (fL > 0.5)
                {
                    fS = (diff / (2 - 2 * fL));
                }

                // get each HSL shift values
                fH += hueshift;
                // The shifted hue is wrapped only once, so the hue shift must lie strictly between
                // -360 and 360 degrees to keep fH in [0, 6).
                if (fH < 0)
                    fH += 6.0;
                else if (fH >= 6)
                    fH -= 6.0;

                // The saturation and lightness shifts, in [0; 100], are divided by 200 before being
                // added. A shift of 100 therefore adds 0.5, and the bound keeps the result in [0, 1].
                fS += (saturationshift / 200.0);
                fS = fS.Bound(0, 1);

                fL += (lightnessshift / 200.0);
                fL = fL.Bound(0, 1);

                // convert the HSL space back to RGB
                if (fL <= 0.5)
                    diff = 2 * fL * fS;
                else
                    diff = (2 - 2 * fL) * fS;

                xcomp = diff * (1.0 - Math.Abs(fH % 2.0 - 1.0));
                min = fL - 0.5 * diff;

                byte rgbx = Convert.ToByte(255.0 * (min));
                byte rgbr = Convert.ToByte(255.0 * (diff + min));
                byte rgbg = Convert.ToByte(255.0 * (xcomp + min));

                // Each sextant assigns chroma + m, X + m and m to different channels. Example: fH
                // in [0, 1) gives R = C + m, G = X + m, B = m. Values at 6 or above fall to the
                // grey branch.
                if (fH < 1.0)
                    dst[j] = (255 << 24) | (rgbr << 16) | (rgbg << 8) | rgbx;
                else if (fH < 2.0)
                    dst[j] = (255 << 24) | (rgbg << 16) | (rgbr << 8) | rgbx;
                else if (fH < 3.0)
                    dst[j] = (255 << 24) | (rgbx << 16) | (rgbr << 8) | rgbg;
                else if (fH < 4.0)
                    dst[j] = (255 << 24) | (rgbx << 16) | (rgbg << 8) | rgbr;
                else if (fH < 5.0)
                    dst[j] = (255 << 24) | (rgbg << 16) | (rgbx << 8) | rgbr;
                else if (fH < 6.0)
                    dst[j] = (255 << 24) | (rgbr << 16) | (rgbx << 8) | rgbg;
                else
                    dst[j] = (255 << 24) | (rgbx << 16) | (rgbx << 8) | rgbx;
            }
    }


    private void PSOIAddHSL_Unoptimized(PSBitmap srcbmp, double hueshift, double saturationshift,
        double lightnessshift)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        ColorHSL hsl;
        ColorHSL sec = new ColorHSL();

        int x;
        for (int y = 0, i = 0; y < height; ++y)
            for (x = 0; x < width; ++x)
            {
                // get the pixel value
                hsl = srcbmp.GetPixelHSL(x, y);

                // get each HSL shift values
                sec.H = (hsl.H + hueshift);
                if (sec.H < 0)
                    sec.H += 360.0;
                if (sec.H >= 360.0)
                    sec.H -= 360.0;

                sec.S = ((hsl.S + (saturationshift / 200.0)));
                sec.S = sec.S.Bound(0, 1);

                sec.L = ((hsl.L + (lightnessshift / 200.0)));
                sec.L = sec.L.Bound(0, 1);

                SetPixelHSL(i, sec);

                ++i;
            }
    }

    /// <summary>
    /// Draws a monochrome circle with a certain limited density.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="uithread">A value indicating whether the command should be executed on the UI thread (or syncronously assuming the application is already calling this method from the UI thread)</param>
    /// <param name="d">The density of the centered pen opacity</param>
    /// <param name="c">The color of the pen</param>
    /// <param name="xt">The x coordinate of the position of the pen</param>
    /// <param name="yt">The y coordinate of the position of the pen</param>
    /// <param name="ir">The radius of the pen circle, in pixels</param>
    public void PSOIAddPenDrawing(PSBitmap srcbmp, bool uithread, double d, Color c, int xt, int yt, int ir)
    {
        PSOIAddPenDrawing_Optimized(srcbmp, uithread, d, c, xt, yt, ir);
    }

    /// <summary>
    /// Draws a monochrome circle with a certain limited density.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="uithread">A value indicating whether the command should be executed on the UI thread (or syncronously assuming the application is already calling this method from the UI thread)</param>
    /// <param name="d">The density of the centered pen opacity</param>
    /// <param name="c">The color of the pen</param>
    /// <param name="xt">The x coordinate of the position of the pen</param>
    /// <param name="yt">The y coordinate of the position of the pen</param>
    /// <param name="ir">The radius of the pen circle, in pixels</param>
    public void PSOIAddPenDrawing_Unoptimized(PSBitmap srcbmp, bool uithread, double d, Color c, int xt, int yt, int ir)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;
        double sqr = Convert.ToDouble(ir * ir);

        // Determine start & stop coordinates
        int x, i;
        int startx = Math.Max(0, xt - ir);
        // The stop coordinates are exclusive, so the circle's rightmost column and bottom row
        // (offset ir) are never touched. The clamps keep a circle near an edge inside the bitmap.
        int stopx = Math.Min(width, xt + ir);
        int starty = Math.Max(0, yt - ir);
        int stopy = Math.Min(height, yt + ir);

        // Determine if the current pixel lies in the stroke
        double di2;
        int i32 = ColorExtensions.RGBtoINT(c);
        double r = d * Convert.ToDouble(((i32 >> 16) & 255));
        double g = d * Convert.ToDouble(((i32 >> 8) & 255));
        double b = d * Convert.ToDouble((i32 & 255));

        // Iterate through the rows
        for (i = starty; i < stopy; ++i)
        {
            // Iterate through the columns
            for (x = startx; x < stopx; x++)
            {
                // Determine distance
                di2 = Convert.ToDouble(((x - xt) * (x - xt) + (i - yt) * (i - yt)));

                // Determine if the current pixel lies in the stroke
                if (di2 <= sqr)
                {
                    int w = src[i * width + x];

                    double sr = Convert.ToDouble((w >> 16) & 255);
                    double sg = Convert.ToDouble((w >> 8) & 255);
                    double sb = Convert.ToDouble((w) & 255);

                    double nr = r + (1 - d) * sr;
                    double ng = g + (1 - d) * sg;
                    double nb = b + (1 - d) * sb;

                    // Determine new color
                    int wres;
                    byte wr = Convert.ToByte(nr);
                    byte wg = Convert.ToByte(ng);
                    byte wb = Convert.ToByte(nb);

                    wres = (255 << 24) | (wr << 16) | (wg << 8) | wb;

                    // Set the color
                    dst[i * width + x] = wres;
                }
            }
        }
    }

    /// <summary>
    /// Draws a monochrome circle with a certain limited density.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="uithread">A value indicating whether the command should be executed on the UI thread (or syncronously assuming the application is already calling this method from the UI thread)</param>
    /// <param name="d">The density of the centered pen opacity</param>
    /// <param name="c">The color of the pen</param>
    /// <param name="xt">The x coordinate of the position of the pen</param>
    /// <param name="yt">The y coordinate of the position of the pen</param>
    /// <param name="ir">The radius of the pen circle, in pixels</param>
    public void PSOIAddPenDrawing_Optimized(PSBitmap srcbmp, bool uithread, double d, Color c, int xt, int yt, int ir)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;
        double sqr = Convert.ToDouble(ir * ir);

        // Determine start & stop coordinates
        int x, i;
        int startx = Math.Max(0, xt - ir);
        int stopx = Math.Min(width, xt + ir);
        int starty = Math.Max(0, yt - ir);
        int stopy = Math.Min(height, yt + ir);

        // Determine if the current pixel lies in the stroke
        double di2;
        int i32 = ColorExtensions.RGBtoINT(c);
        // 256 instead of 255 -> For faster computing, shifts is faster than division by 255
        int r = Convert.ToInt32(d * 256) * ((i32 >> 16) & 255);
        int g = Convert.ToInt32(d * 256) * ((i32 >> 8) & 255);
        int b = Convert.ToInt32(d * 256) * (i32 & 255);
        // f is the weight of the existing pixel in the same 8.8 scale. f plus the pen weight
        // should come to about 256, so a channel never exceeds 255 × 256 before the shift.
        int f = Convert.ToInt32((1 - d) * 256);

        // Iterate through the rows
        for (i = starty; i < stopy; ++i)
        {
            // Iterate through the columns
            for (x = startx; x < stopx; x++)
            {
                // Determine distance
                di2 = Convert.ToDouble(((x - xt) * (x - xt) + (i - yt) * (i - yt)));

                // Determine if the current pixel lies in the stroke
                if (di2 <= sqr)
                {
                    int w = src[i * width + x];

                    int wr = ((w >> 16) & 255) * f + r;
                    int wg = ((w >> 8) & 255) * f + g;
                    int wb = ((w) & 255) * f + b;

                    // Determine new color
                    int wres;
                    // Shifting right by 8 removes the fixed-point scale. The & 255 keeps only the
                    // channel byte, so a rounding total slightly above 65535 would wrap instead of
                    // saturating.
                    int nr = ((wr >> 8) & 255);
                    int ng = ((wg >> 8) & 255);
                    int nb = ((wb >> 8) & 255);

                    wres = (255 << 24) | (nr << 16) | (ng << 8) | nb;

                    // Set the color
                    dst[i * width + x] = wres;
                }
            }
        }
    }

    public void PSOIAddPenDrawing_Optimized2(PSBitmap srcbmp, bool uithread, double d, Color c, int xt, int yt, int ir)
    {
        if (uithread)
        {
            POIAddPenDrawing(this, srcbmp, d, c, xt, yt, ir);
        }
        else
        {
            using (AutoResetEvent a = new AutoResetEvent(false))
            {
                // Same dispatcher hand-off as the gradient methods. WaitOne blocks until the
                // drawing has finished, so calling with uithread = false from the UI thread would
                // never return.
                Deployment.Current.Dispatcher.BeginInvoke(() => { POIAddPenDrawing(this, srcbmp, d, c, xt, yt, ir); a.Set(); });
                a.WaitOne();
            }
        }
    }

    private void POIAddPenDrawing(PSBitmap dstbmp, PSBitmap srcbmp, double d, Color c, int xt, int yt, int ir)
    {
        Canvas canvas = new Canvas();

        // Add the original image
        Image i = new Image();
        // The image source is dstbmp itself, so the circle is drawn over the destination's current
        // pixels. The fill is the solid pen colour.
        i.Source = dstbmp.wbmp;

        // Add the pen circle
        Ellipse e = new Ellipse();
        e.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        e.VerticalAlignment = System.Windows.VerticalAlignment.Top;
        // An ellipse sized 2ir × 2ir with its top-left corner at (xt - ir, yt - ir) is centred on
        // (xt, yt).
        e.Margin = new Thickness(Convert.ToDouble(xt - ir), Convert.ToDouble(yt - ir), 0, 0);
        e.Width = 2 * Convert.ToDouble(ir);
        e.Height = 2 * Convert.ToDouble(ir);
        e.Fill = new SolidColorBrush(c);
        e.StrokeThickness = 0.0;

        canvas.Children.Add(i);
        canvas.Children.Add(e);

        dstbmp.wbmp.Render(canvas, null);
        dstbmp.wbmp.Invalidate();
    }


    /// <summary>
    /// Mirrors the image from left to right.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    public void PSOIHorizontalMirror(PSBitmap srcbmp)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int newwidth = width;
        int newheight = height;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        int x;
        for (int y = 0, i = 0; y < newheight; ++y)
            for (x = 0; x < newwidth; ++x)
            {
                // The source column is reversed within each row. This bitmap must have the same
                // size as the source.
                int c = srcbmp.GetPixelINT(newwidth - x - 1, y);
                this.SetPixelINT(i, c);
                ++i;
            }
    }

    /// <summary>
    /// Rotate the image by 180 degrees.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    public void PSOIRotation180(PSBitmap srcbmp)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int newwidth = width;
        int newheight = height;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        // Rotate the image by 180 degrees
        int x;
        for (int y = 0, i = 0; y < newheight; ++y)
            for (x = 0; x < newwidth; ++x)
            {
                // Both axes are reversed, so source (0, 0) lands in the last pixel.
                int c = srcbmp.GetPixelINT(newwidth - x - 1, newheight - y - 1);

                this.SetPixelINT(i, c);
                ++i;
            }
    }

    /// <summary>
    /// Vignette the image with an ovale effect.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="r">The extension of the area to clear (at least 0; max is the entire image). Try 0.66.</param>
    /// <param name="q">The dropdown exponential coefficient (fastly decay -> 1.0; slow decay -> 25.0). Values from 10.0 to 20.0 are interresting.</param>
    /// <param name="color">A value indicating whether the output image should be in color (or grayscale)</param>
    public void PSOIOvaleVignette(PSBitmap srcbmp, double r, double q, bool color)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = wbmp.Pixels;

        // Determine image center
        int xc = width / 2;
        int yc = height / 2;

        // Determine function-specific parameters
        double x;
        double y, xx, d, f;
        // Coordinates are normalised so that the middle of each edge is at distance 1 and the
        // corners at about 1.41. The oval therefore follows the image's aspect ratio.
        double u = 1.0 / Convert.ToDouble(xc);
        double v = 1.0 / Convert.ToDouble(yc);
        double radius = r / 1.0;
        double radius2 = Math.Pow(radius, 2);

        // Interate through the columns
        int xi, i, j;
        for (y = -yc, i = 0, j = 0; i < height; ++i)
        {
            for (x = -xc, xi = 0; xi < width; ++xi)
            {
                // Get normalized values for each axis
                xx = x * u;
                double yy = y * v;

                // Determine radial distance
                d = xx * xx + yy * yy;

                // Determine exponential filter coeff.
                if (d < radius2) // within zero zone
                    f = 1;
                else // compute exponential coeff.
                {
                    double dx = Math.Sqrt(d) - radius;
                    f = Math.Exp(-dx * dx / q);
                }

                // Grayscale mode darkens toward black. Colour mode fades toward white instead.
                if (!color)
                    // Apply f to every pixel of the destination image
                    this.SetPixelINT(j, applyALPHA(srcbmp.GetPixelINT(xi, i), f));
                else
                    this.SetPixelINT(j, applyALPHAWhite(srcbmp.GetPixelINT(xi, i), f));

                ++j;

                // next x axis value
                x += 1.0;
            }

            // next y axis value
            y += 1.0;
        }
    }

    /// <summary>
    /// Applies an alpha value to an existing ARGB pixel
    /// </summary>
    /// <param name="srcargb">An integer that represents the input ARGB pixel</param>
    /// <param name="alpha">The alpha portion of the input ARGB pixel</param>
    /// <returns></returns>
    private int applyALPHA(int srcargb, double alpha)
    {
        // alpha must stay within [0, 1], or the product can leave the byte range and
        // Convert.ToByte throws. The vignettes only pass values in (0, 1].
        int r = Convert.ToByte((Convert.ToDouble((srcargb >> 16) & 255) * alpha));
        int g = Convert.ToByte((Convert.ToDouble((srcargb >> 8) & 255) * alpha));
        int b = Convert.ToByte((Convert.ToDouble((srcargb) & 255) * alpha));

        return (255 << 24) | (r << 16) | (g << 8) | b;
    }

    /// <summary>
    /// Applies an alpha value to an existing ARGB pixel
    /// </summary>
    /// <param name="srcargb">An integer that represents the input ARGB pixel</param>
    /// <param name="alpha">The alpha portion of the input ARGB pixel</param>
    /// <returns></returns>
    private int applyALPHAWhite(int srcargb, double alpha)
    {
        // This blends the pixel toward white by 1 - alpha. The bound protects the byte conversion
        // from small rounding excursions.
        int r = Convert.ToByte(((Convert.ToDouble((srcargb >> 16) & 255) * alpha) + 255 * (1 - alpha)).Bound(0, 255));
        int g = Convert.ToByte(((Convert.ToDouble((srcargb >> 8) & 255) * alpha) + 255 * (1 - alpha)).Bound(0, 255));
        int b = Convert.ToByte(((Convert.ToDouble((srcargb) & 255) * alpha) + 255 * (1 - alpha)).Bound(0, 255));

        return (255 << 24) | (r << 16) | (g << 8) | b;
    }

    /// <summary>
    /// Vignette the image with radial colored halo effect.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="uithread">A value indicating whether the command should be executed on the UI thread (or syncronously assuming the application is already calling this method from the UI thread)</param>
    /// <param name="r">The extend of the erased area</param>
    /// <param name="d">Density function exponential reductor</param>
    /// <param name="colorrgb">The color of the halo</param>
    public void PSOIAddPolarColorGradient(PSBitmap srcbmp, bool uithread, double r, double d, Color colorrgb)
    {
        PSOIAddPolarColorGradient_Optimized(srcbmp, uithread, r, d, colorrgb);
    }

    /// <summary>
    /// Vignette the image with radial colored halo effect.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="r">The extend of the erased area</param>
    /// <param name="d">Density function exponential reductor</param>
    /// <param name="colorrgb">The color of the halo</param>
    private void PSOIAddPolarColorGradient_Unoptimized(PSBitmap srcbmp, bool uithread, double r, double d, Color colorrgb)
    {
        // If distance is null, no change
        if (r == 0)
        {
            PSOIIdentity(srcbmp);
            return;
        }

        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        // Determine image center
        int xc = width / 2;
        int yc = height / 2;

        // Determine float values
        double x;
        double y, xx, d2, f;
        double u = 1.0 / Convert.ToDouble(xc);
        double v = 1.0 / Convert.ToDouble(yc);
        // radius = 2r, and f = d × exp(-dist² / radius²) is strongest at the centre. Example: r =
        // 0.5 gives radius 1, so an edge midpoint (dist 1) gets d × e⁻¹ ≈ 0.37 d.
        double radius = r / 0.5;
        double radius2 = Math.Pow(radius, 2);

        int xi, i, j;
        double rd = Convert.ToDouble(colorrgb.R);
        double gd = Convert.ToDouble(colorrgb.G);
        double bd = Convert.ToDouble(colorrgb.B);
        // Interate through the columns
        for (y = -yc, i = 0, j = 0; i < height; ++i)
        {
            // Iterate through the rows
            for (x = -xc, xi = 0; xi < width; ++xi)
            {
                // Get normalized values for each axis
                xx = x * u;
                double yy = y * v;

                // Determine radial distance
                d2 = xx * xx + yy * yy;
                double d22 = Math.Sqrt(d2);

                // Determine exponential filter coeff.
                f = d * Math.Exp(-d2 / radius2);

                // Read the pixels values
                int c = srcbmp.GetPixelINT(xi, i);
                int cr = Convert.ToByte(((float)((c >> 16) & 255) * (1 - f) + rd * f).Bound(0, 255));
                int cg = Convert.ToByte(((float)((c >> 8) & 255) * (1 - f) + gd * f).Bound(0, 255));
                int cb = Convert.ToByte(((float)((c) & 255) * (1 - f) + bd * f).Bound(0, 255));

                // Set the color using the current index increment
                this.SetPixelINT(j, (255 << 24) | (cr << 16) | (cg << 8) | cb);

                ++j;

                // Modify the x axis value
                x += 1.0;
            }

            // Modify the y axis value
            y += 1.0;
        }
    }

    /// <summary>
    /// Vignette the image with radial colored halo effect.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="uithread">A value indicating whether the command should be executed on the UI thread (or syncronously assuming the application is already calling this method from the UI thread)</param>
    /// <param name="r">The extend of the erased area</param>
    /// <param name="d">Density function exponential reductor</param>
    /// <param name="colorrgb">The RGB color to add ([0; 16777215])</param>
    private void PSOIAddPolarColorGradient_Optimized(PSBitmap srcbmp, bool uithread, double r, double d, Color colorrgb)
    {
        if (uithread)
        {
            POIAddPolarColorGradient(this, srcbmp, r, d, colorrgb);
        }
        else
        {
            using (AutoResetEvent a = new AutoResetEvent(false))
            {
                // The rendering must run on the UI thread. This thread waits on the event, so the
                // non-UI path must never be taken from the UI thread itself.
                Deployment.Current.Dispatcher.BeginInvoke(() => { POIAddPolarColorGradient(this, srcbmp, r, d, colorrgb); a.Set(); });
                a.WaitOne();
            }
        }
    }

    /// <summary>
    /// Vignette the image with radial colored halo effect.
    /// </summary>
    /// <param name="dstbmp">The destination bitmap</param>
    /// <param name="srcbmp">The source bitmap</param>
    /// <param name="r">The extend of the erased area</param>
    /// <param name="d">Density function exponential reductor</param>
    /// <param name="colorrgb">The RGB color to add ([0; 16777215])</param>
    private void POIAddPolarColorGradient(PSBitmap dstbmp, PSBitmap srcbmp, double r, double d, Color colorrgb)
    {
        Canvas c = new Canvas();

        // Add the original image
        Image i = new Image();
        i.Source = srcbmp.wbmp;

        Rectangle tr = new Rectangle();
        if (r > 0.0)
        {
            // Doubling r makes r = 0.5 cover the whole image. The rectangle is then r × width by r
            // × height, centred by the margins on the next line. Example: r = 0.25 becomes 0.5, so
            // a 480 × 800 image gets a 240 × 400 halo starting at (120, 200).
            r *= 2.0;

            tr.Margin = new Thickness((srcbmp.PixelWidth * (1.0 - r) / 2), (srcbmp.PixelHeight * (1.0 - r) / 2), 0.0, 0.0);
            tr.Width = Convert.ToDouble(srcbmp.PixelWidth) * r;
            tr.Height = Convert.ToDouble(srcbmp.PixelHeight) * r;

            RadialGradientBrush trbrush = new RadialGradientBrush();
            trbrush.Center = new Point(0.5, 0.5);
            trbrush.GradientOrigin = new Point(0.5, 0.5);
            trbrush.RadiusX = 0.5;
            trbrush.RadiusY = 0.5;

            GradientStop trs = new GradientStop();
            // The halo is opaque d at the centre and transparent at the rectangle's edge, so the
            // colour is added in the middle rather than the corners.
            trs.Color = Color.FromArgb(Convert.ToByte(d * 255), colorrgb.R, colorrgb.G, colorrgb.B);
            trs.Offset = 0.0;
            trbrush.GradientStops.Add(trs);

            GradientStop tre = new GradientStop();
            tre.Color = Color.FromArgb(0, colorrgb.R, colorrgb.G, colorrgb.B);
            tre.Offset = 1.0;
            trbrush.GradientStops.Add(tre);

            tr.Fill = trbrush;
        }

        c.Children.Add(i);

        if (r > 0.0)
        {
            c.Children.Add(tr);
        }

        dstbmp.wbmp.Render(c, null);

        dstbmp.wbmp.Invalidate();
    }

    /// <summary>
    /// Adds noise to the image.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="amplitude">The normalized amplitude of the noise to add to the filter ([0.0;1.0])</param>
    /// <param name="colored">A value indicating whether the noise should contain color components</param>
    public void PSOIAddNoise(PSBitmap srcbmp, double amplitude, bool colored)
    {
        PSOIAddNoise_Optimized(srcbmp, amplitude, colored);
    }

    /// <summary>
    /// Adds noise to the image.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="amplitude">The normalized amplitude of the noise to add to the filter ([0.0;1.0])</param>
    /// <param name="colored">A value indicating whether the noise should contain color components</param>
    public void PSOIAddNoise_Unoptimized(PSBitmap srcbmp, double amplitude, bool colored)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        // Determine integer-scale amplitude
        int iamp = Convert.ToInt32(256 * amplitude);
        MathExtensions.InitNoise();

        Color rgb;
        int a, r, g, b, rnd;
        int x;
        for (int y = 0, i = 0; y < height; ++y)
            for (x = 0; x < width; ++x)
            {
                rgb = srcbmp.GetPixelRGB(x, y);

                a = rgb.A;
                r = rgb.R;
                g = rgb.G;
                b = rgb.B;

                if (!colored)
                {
                    rnd = MathExtensions.GetNoiseINT(MathExtensions.NoiseType.WhiteLinearNoise, iamp);
                    r += rnd;
                    g += rnd;
                    b += rnd;
                }
                else
                {
                    rnd = MathExtensions.GetNoiseINT(MathExtensions.NoiseType.WhiteLinearNoise, iamp);
                    r += rnd;
                    rnd = MathExtensions.GetNoiseINT(MathExtensions.NoiseType.WhiteLinearNoise, iamp);
                    g += rnd;
                    rnd = MathExtensions.GetNoiseINT(MathExtensions.NoiseType.WhiteLinearNoise, iamp);
                    b += rnd;
                }

                this.SetPixelARGB(i, a, r, g, b);

                ++i;
            }
    }

    /// <summary>
    /// Adds noise to the image.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="amplitude">The normalized amplitude of the noise to add to the filter ([0.0;1.0])</param>
    /// <param name="colored">A value indicating whether the noise should contain color components</param>
    public void PSOIAddNoise_Optimized(PSBitmap srcbmp, double amplitude, bool colored)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        // Determine integer-scale amplitude
        int iamp = Convert.ToInt32(256 * amplitude);

        int r, g, b, rnd, x = 0, i = 0;
        int sv;
        int dv;
        // A new time-seeded Random is created per call, so two calls made in quick succession can
        // produce the same noise pattern.
        Random ro = new Random();

        // Iterate through every pixels
        for (int y = 0; y < height; ++y)
            for (x = 0; x < width; ++x)
            {
                // Get source pixel value
                sv = src[i];
                r = (sv >> 16) & 255;
                g = (sv >> 8) & 255;
                b = (sv) & 255;

                if (!colored)
                {
                    // Random.Next(iamp) returns values in [0, iamp), so this noise only ever
                    // brightens. An amplitude of 0 gives Next(0), which returns 0 and leaves the
                    // image unchanged.
                    rnd = ro.Next(iamp);
                    r += rnd;
                    g += rnd;
                    b += rnd;
                }
                else
                {
                    r += ro.Next(iamp);
                    g += ro.Next(iamp);
                    b += ro.Next(iamp);
                }

                r = r.Bound(0, 255);
                g = g.Bound(0, 255);
                b = b.Bound(0, 255);

                dst[i] = (255 << 24) | (r << 16) | (g << 8) | b;

                ++i;
            }
    }

    /// <summary>
    /// Transforms the input image into a nicely rendering sepia image
    /// </summary>
    /// <param name="srcbmp"></param>
    public void PSOISepia(PSBitmap srcbmp)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;

        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        Color argb;
        double a;   // a value
        double r;   // input r value
        double g;   // input g value
        double b;   // input b value
        double nr;  // output r value
        double ng;  // output g value
        double nb;  // output b value
        int x;      // loop increment
        for (int y = 0, i = 0; y < height; ++y)
            for (x = 0; x < width; ++x)
            {
                // get the pixel value
                argb = srcbmp.GetPixelRGB(x, y);
                a = argb.A;
                r = argb.R;
                g = argb.G;
                b = argb.B;

                // The sepia weights in each row sum to more than 1 (1.351 for red), so bright
                // pixels are clamped. Example: white gives red 344, which is clamped to 255.
                nr = Math.Min((0.393 * r) + (0.769 * g) + (0.189 * b), 255);
                ng = Math.Min((0.349 * r) + (0.686 * g) + (0.168 * b), 255);
                nb = Math.Min((0.272 * r) + (0.534 * g) + (0.131 * b), 255);

                this.SetPixelARGB(i, (byte)a, (byte)nr, (byte)ng, (byte)nb);

                ++i;
            }
    }

    /// <summary>
    /// Blurs the image
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    public void PSOIBlur(PSBitmap srcbmp)
    {
        // Build the kernel
        Blur5x6 b = new Blur5x6();

        // The kernel writes into this bitmap from srcbmp; the two should have the same size.
        b.Compute(this, srcbmp);
    }

    /// <summary>
    /// Compute and get the simple histogram of the RGB color space of the image.
    /// </summary>
    public double[] HistoSHRGB
    {
        get
        {
            // Histograms are computed lazily from this bitmap and cached. After its pixels change,
            // ResetHistograms must be called or stale counts are returned.
            if (this.wbmp != null && this.shr == null)
                this.GenerateSimpleHistogramRGB(out this.shrgb, out this.shr, out this.shg, out this.shb, this.wbmp);
            return this.shrgb;
        }
    }

    /// <summary>
    /// Compute and get the simple histogram of the RGB RED color plane of the image.
    /// </summary>
    public double[] HistoSHR
    {
        get
        {
            if (this.wbmp != null && this.shr == null)
                this.GenerateSimpleHistogramRGB(out this.shrgb, out this.shr, out this.shg, out this.shb, this.wbmp);
            return this.shr;
        }
    }

    /// <summary>
    /// Compute and get the simple histogram of the RGB GREEN color plane of the image.
    /// </summary>
    public double[] HistoSHG
    {
        get
        {
            if (this.wbmp != null && this.shg == null)
                this.GenerateSimpleHistogramRGB(out this.shrgb, out this.shr, out this.shg, out this.shb, this.wbmp);
            return this.shg;
        }
    }

    /// <summary>
    /// Compute and get the simple histogram of the RGB BLUE color plane of the image.
    /// </summary>
    public double[] HistoSHB
    {
        get
        {
            if (this.wbmp != null && this.shb == null)
                this.GenerateSimpleHistogramRGB(out this.shrgb, out this.shr, out this.shg, out this.shb, this.wbmp);
            return this.shb;
        }
    }

    /// <summary>
    /// Compute and get the cumulated histogram of the RGB RED color plane of the image.
    /// </summary>
    public double[] HistoCHR
    {
        get
        {
            if (this.wbmp != null && this.chr == null && this.shr == null)
                this.GenerateSimpleHistogramRGB(out this.shrgb, out this.shr, out this.shg, out this.shb, this.wbmp);
            // The cumulative table is rebuilt on every access; only the simple histogram is
            // cached.
            this.CumulateHistogram(ref this.chr, ref this.shr);
            return chr;
        }
    }

    /// <summary>
    /// Compute and get the cumulated histogram of the RGB GREEN color plane of the image.
    /// </summary>
    public double[] HistoCHG
    {
        get
        {
            if (this.wbmp != null && this.chg == null && this.shg == null)
                this.GenerateSimpleHistogramRGB(out this.shrgb, out this.shr, out this.shg, out this.shb, this.wbmp);
            this.CumulateHistogram(ref this.chg, ref this.shg);
            return this.chg;
        }
    }

    /// <summary>
    /// Compute and get the cumulated histogram of the RGB BLUE color plane of the image.
    /// </summary>
    public double[] HistoCHB
    {
        get
        {
            if (this.wbmp != null && this.chb == null && this.shb == null)
                this.GenerateSimpleHistogramRGB(out this.shrgb, out this.shr, out this.shg, out this.shb, this.wbmp);
            this.CumulateHistogram(ref this.chb, ref this.shb);
            return this.chb;
        }
    }

    /// <summary>
    /// Resets all histograms
    /// </summary>
    public void ResetHistograms()
    {
        this.shr = null;
        this.shg = null;
        this.shb = null;

        this.chr = null;
        this.chg = null;
        this.chb = null;

        this.shh = null;
        this.shs = null;
        this.shl = null;

        this.chh = null;
        this.chs = null;
        this.chl = null;
    }

    /// <summary>
    /// Compute and get the simple histogram of the HSL H (Hue) color plane of the image.
    /// </summary>
    public double[] HistoSHH
    {
        get
        {
            if (this.wbmp != null && this.shh == null)
                this.GenerateSimpleHistogramHSL(out this.shh, out _, out this.shl, this.wbmp);
            return this.shh;
        }
    }

    /// <summary>
    /// Compute and get the simple histogram of the HSL S (Saturation) color plane of the image.
    /// </summary>
    public double[] HistoSHS
    {
        get
        {
            // Saturation uses the 512-bin integer histogram, not the one from
            // GenerateSimpleHistogramHSL.
            if (this.wbmp != null && this.shs == null)
                GenerateSimpleHistogramS(out this.shs, this.wbmp);
            return this.shs;
        }
    }

    /// <summary>
    /// Compute and get the simple histogram of the HSL L (Lightness) color plane of the image.
    /// </summary>
    public double[] HistoSHL
    {
        get
        {
            if (this.wbmp != null && this.shl == null)
                this.GenerateSimpleHistogramHSL(out this.shh, out _, out this.shl, this.wbmp);
            return this.shl;
        }
    }

    /// <summary>
    /// Compute and get the cumulated histogram of the HSL H (Hue) color plane of the image.
    /// </summary>
    public double[] HistoCHH
    {
        get
        {
            if (this.wbmp != null && this.chh == null && this.shh == null)
                this.GenerateSimpleHistogramHSL(out this.shh, out _, out this.shl, this.wbmp);
            this.CumulateHistogram(ref this.chh, ref this.shh);
            return this.chh;
        }
    }

    /// <summary>
    /// Compute and get the cumulated histogram of the HSL S (Saturation) color plane of the image.
    /// </summary>
    public double[] HistoCHS
    {
        get
        {
            if (this.wbmp != null && this.chs == null && this.shs == null)
                GenerateSimpleHistogramS(out this.shs, this.wbmp);
            this.CumulateHistogram(ref this.chs, ref this.shs);
            return this.chs;
        }
    }

    /// <summary>
    /// Compute and get the cumulated histogram of the HSL L (Lightness) color plane of the image.
    /// </summary>
    public double[] HistoCHL
    {
        get
        {
            if (this.wbmp != null && this.chl == null && this.shl == null)
                this.GenerateSimpleHistogramHSL(out this.shh, out _, out this.shl, this.wbmp);
            this.CumulateHistogram(ref this.chl, ref this.shl);
            return this.chl;
        }
    }

    /// <summary>
    /// Generates a simple RGB histogram of a source bitmap.
    /// </summary>
    /// <param name="hrgb">Global RGB histogram</param>
    /// <param name="hr">Out R histogram</param>
    /// <param name="hg">Out G histogram</param>
    /// <param name="hb">Out B histogram</param>
    /// <param name="srcbmp">The source bitmap</param>
    private void GenerateSimpleHistogramRGB(out double[] hrgb, out double[] hr, out double[] hg,
    out double[] hb, WriteableBitmap srcbmp)
    {
        int width = srcbmp.PixelWidth;
        int height = srcbmp.PixelHeight;
        int[] src = srcbmp.Pixels;

        hrgb = new double[256];
        hr = new double[256];
        hg = new double[256];
        hb = new double[256];

        int i;
        for (i = 0; i < 256; ++i)
        {
            hr[i] = 0;
            hg[i] = 0;
            hb[i] = 0;
        }

        int x;
        int w;
        int wr;
        int wg;
        int wb;
        for (int y = 0, j = 0; y < height; ++y)
            for (x = 0; x < width; ++x, ++j)
            {
                w = src[j];

                wr = ((w >> 16) & 255);
                wg = ((w >> 8) & 255);
                wb = ((w) & 255);

                // The channel bytes index the 256-bin arrays directly, so no bound check is
                // needed.
                ++hr[wr];
                ++hg[wg];
                ++hb[wb];
            }

        // The combined histogram counts each pixel three times, once per channel.
        for (i = 0; i < 256; ++i)
            hrgb[i] = hr[i] + hg[i] + hb[i];
    }

    /// <summary>
    /// Generates the simple H, S and L histograms of a source bitmap.
    /// </summary>
    /// <param name="hh">Out H histogram</param>
    /// <param name="hs">Out S histogram</param>
    /// <param name="hl">Out L histogram</param>
    /// <param name="srcbmp">The source bitmap</param>
    private void GenerateSimpleHistogramHSL(out double[] hh, out double[] hs, out double[] hl,
    WriteableBitmap srcbmp)
    {
        int width = srcbmp.PixelWidth;
        int height = srcbmp.PixelHeight;
        int[] src = srcbmp.Pixels;

        hh = new double[360];
        hs = new double[500];
        hl = new double[500];

        for (int i = 0; i < 360; ++i)
            hh[i] = 0;

        for (int i = 0; i < 500; ++i)
            hs[i] = 0;

        for (int i = 0; i < 500; ++i)
            hl[i] = 0;

        ColorHSL hsl;
        int x;
        int j;
        for (int y = 0, i = 0; y < height; ++y)
            for (x = 0; x < width; ++x, ++i)
            {
                hsl = ColorExtensions.INTtoHSL(src[i]);

                // A hue that rounds to 360 is folded back into bin 0.
                j = (Convert.ToInt32(Math.Round(hsl.H)));
                if (j >= 360) j -= 360;
                ++hh[j];

                j = (Convert.ToInt32(Math.Round(hsl.S * 500.0)));
                if (j >= 500) j = 499;
                ++hs[j];

                j = (Convert.ToInt32(Math.Round(hsl.L * 500.0)));
                if (j >= 500) j = 499;
                ++hl[j];
            }
    }

    /// <summary>
    /// Generates the simple saturation histogram (512 levels) of a source bitmap.
    /// </summary>
    /// <param name="hs">Out S histogram</param>
    /// <param name="srcbmp">The source bitmap</param>
    private static void GenerateSimpleHistogramS(out double[] hs, WriteableBitmap srcbmp)
    {
        int width = srcbmp.PixelWidth;
        int height = srcbmp.PixelHeight;
        int[] src = srcbmp.Pixels;

        // The saturation histogram built here has 512 bins, unlike the 500-bin tables of
        // GenerateSimpleHistogramHSL. Callers that map a bin back to a saturation divide by 512.
        hs = new double[512];

        for (int i = 0; i < 512; ++i)
            hs[i] = 0;

        int w, wr, wg, wb;
        int max;
        int min;
        int diff;
        int sum;
        int sat = 0;
        int x;
        for (int y = 0, i = 0; y < height; ++y)
            for (x = 0; x < width; ++x, ++i)
            {
                w = src[i];

                wr = ((w >> 16) & 255);
                wg = ((w >> 8) & 255);
                wb = ((w) & 255);

                max = Math.Max(Math.Max(wr, wg), wb);
                min = Math.Min(Math.Min(wr, wg), wb);
                diff = max - min;
                sum = max + min;

                // This is the HSL saturation diff / (1 - |2L - 1|) computed on a 0-511 scale with
                // integers only. For sum ≤ 256 the divisor is sum; above that it is 510 - sum.
                // Example: RGB (200, 100, 100) has diff 100 and sum 300, so sat = 51200 / 210 =
                // 243.
                if (diff == 0)
                    sat = 0;
                else if (sum <= 256)
                    sat = (512 * diff) / sum;
                else
                    sat = (512 * diff) / (510 - sum);

                // A pixel with a zero minimum component (min = 0, diff = sum) gives 512 × diff /
                // diff = 512, which would overflow the table. It is folded into the top bin 511.
                if (sat >= 512)
                    sat = 511;

                ++hs[sat];
            }
    }

    private static void GenerateSimpleHistogramS_Unoptimized(out double[] hs, WriteableBitmap srcbmp)
    {
        int width = srcbmp.PixelWidth;
        int height = srcbmp.PixelHeight;
        int[] src = srcbmp.Pixels;

        hs = new double[512];

        for (int i = 0; i < 512; ++i)
            hs[i] = 0;

        int w, j;
        double r, g, b;
        double min;
        double max;
        double diff;
        double sum;
        double sat;
        int x;
        for (int y = 0, i = 0; y < height; ++y)
            for (x = 0; x < width; ++x, ++i)
            {
                w = src[i];

                r = Convert.ToDouble((w >> 16) & 255) / 255;
                g = Convert.ToDouble((w >> 8) & 255) / 255;
                b = Convert.ToDouble((w) & 255) / 255;

                max = Math.Max(Math.Max(r, g), b);
                min = Math.Min(Math.Min(r, g), b);
                diff = max - min;

                sum = 0.5 * (max + min);
                if (diff == 0)
                    sat = 0;
                else if (sum <= 0.5)
                    sat = diff / (2.0 * sum);
                else if (sum > 0.5)
                    sat = diff / (2.0 - 2.0 * sum);
                else
                    sat = 0.0;

                j = (Convert.ToInt32(Math.Round(sat * 512)));
                if (j >= 512) j = 511;
                ++hs[j];
            }
    }

    /// <summary>
    /// Computes a normalization (flatten) transform on a RGB image.
    /// </summary>
    /// <param name="nr">The transform to apply to the R color channel of the image</param>
    /// <param name="ng">The transform to apply to the G color channel of the image</param>
    /// <param name="nb">The transform to apply to the B color channel of the image</param>
    /// <param name="hr">The RGB red histogram of the source image</param>
    /// <param name="hg">The RGB green histogram of the source image</param>
    /// <param name="hb">The RGB blue histogram of the source image</param>
    public void NormalizeHistogramFullRangeRGB(out byte[] nr, out byte[] ng, out byte[] nb, double[] hr, double[] hg,
    double[] hb)
    {
        int i;
        
        // Determine 2% start index
        int startindex = 0;
        for (i = 0; i < 256; i++)
        {
            // The histograms passed in are cumulative, so hr[255] is the total pixel count of the
            // red plane. The start index is the first level at which any one channel has passed 2%
            // of its pixels.
            if ((hr[i] > 0.02 * hr[255]) || (hg[i] > 0.02 * hg[255]) || (hb[i] > 0.02 * hb[255]))
            {
                startindex = i;
                break;
            }
        }

        // Determine 99% stop index
        int stopindex = 0;
        // The search resumes from the start index rather than from 0, so the stop index is never
        // below the start. All three channels must exceed 99% of their totals here, whereas one
        // channel is enough for the start.
        for (; i < 256; i++)
        {
            if ((hr[i] > 0.99 * hr[255]) && (hg[i] > 0.99 * hg[255]) && (hb[i] > 0.99 * hb[255]))
            {
                stopindex = i;
                break;
            }
        }

        // If indexes are correct
        if (startindex < stopindex)
        {
            // Compute normalization factor
            double division = Convert.ToDouble(256) / Convert.ToDouble(stopindex - startindex);

            // Create normalization lookup tables
            double comp;
            nr = new byte[256];
            ng = new byte[256];
            nb = new byte[256];
            double si = Convert.ToDouble(startindex);
            double sj = 0;
            for (i = 0; i < 256; i++)
            {
                comp = (sj - si) * division;
                comp = comp.Bound(0, 255);
                nr[i] = Convert.ToByte(comp);
                ng[i] = Convert.ToByte(comp);
                nb[i] = Convert.ToByte(comp);

                sj++;
            }
        }
        else  // No transformations, the histogram seems to be normalized here
        {
            nr = GetIdentityNormalizationByteTable(256);
            ng = GetIdentityNormalizationByteTable(256);
            nb = GetIdentityNormalizationByteTable(256);
        }
    }

    /// <summary>
    /// Normalizes the specified histogram between two specified levels.
    /// </summary>
    /// <param name="norm">The resulting normalization lookup table.</param>
    /// <param name="histo">The cumulated histogram to normalize.</param>
    /// <param name="min">The minimum output level.</param>
    /// <param name="max">The maximum output level.</param>
    public void NormalizeSingleHistogram(out int[] norm, double[] histo, int min, int max)
    {
        int i;
        int wn = Enumerable.Count(histo);
        int last_histo_index = wn - 1;

        // Determine 2% start index
        int startindex = 0;
        for (i = 0; i < wn; i++)
        {
            // histo must be cumulative, because its last entry is used as the total. The start is
            // the first bin above 2% of that total.
            if (histo[i] > 0.02 * histo[last_histo_index])
            {
                startindex = i;
                break;
            }
        }

        // Determine 99% stop index
        int stopindex = 0;
        for (; i < wn; i++)
        {
            if ((histo[i] > 0.99 * histo[last_histo_index]))
            {
                stopindex = i;
                break;
            }
        }

        // If indexes are correct
        if (startindex < stopindex)
        {
            // Compute normalization factor
            double division = Convert.ToDouble(max - min) / Convert.ToDouble(stopindex - startindex);

            // Create normalization lookup tables
            double comp;
            norm = new int[wn];
            double si = Convert.ToDouble(startindex);
            double sj = 0;

            for (i = 0; i < wn; i++)
            {
                comp = (sj - si) * division + min;
                comp = comp.Bound(min, max);
                norm[i] = Convert.ToInt32(comp);

                ++sj;
            }
        }
        else  // No transformations, the histogram seems to be normalized here
        {
            norm = GetIdentityNormalizationInt32Table(wn);
        }
    }
    /// <summary>
    /// Cumulates a given RGB histogram
    /// </summary>
    /// <param name="ch">Pointer on the cumulated histogram</param>
    /// <param name="sh">Pointer on the simple histogram to cumulate</param>
    private void CumulateHistogram(ref double[] ch, ref double[] sh)
    {
        int i;
        int wn = Enumerable.Count(sh);

        // Create the cumulated histogram
        ch = new double[wn];

        // Set first value
        ch[0] = sh[0];

        // Iterate from the next value to the end of the buffer
        for (i = 1; i < wn; ++i) ch[i] = ch[i - 1] + sh[i];
    }

    /// <summary>
    /// Makes a cumulation of the given histogram, in place
    /// </summary>
    /// <param name="h">Histogram to cumulate</param>
    private void CumulateHistogram_InPlace(ref double[] h)
    {
        // Make the histogram cumulation
        {
            int i;
            int wn = Enumerable.Count(h);

            // Iterate from the next value to the end of the buffer
            for (i = 1; i < wn; ++i) h[i] = h[i - 1] + h[i];
        }
    }

    /// <summary>
    /// Gets an full range lookup table witch will not transform any tone.
    /// </summary>
    /// <param name="n"></param>
    /// <returns></returns>
    public byte[] GetIdentityNormalizationByteTable(int n)
    {
        int i;
        byte[] norm = new byte[n];

        for (i = 0; i < n; i++)
            norm[i] = Convert.ToByte(i);

        return norm;
    }

    /// <summary>
    /// Gets an full range lookup table witch will not transform any tone.
    /// </summary>
    /// <param name="n"></param>
    /// <returns></returns>
    public int[] GetIdentityNormalizationInt32Table(int n)
    {
        int i;
        int[] norm = new int[n];

        for (i = 0; i < n; i++)
            norm[i] = i;

        return norm;
    }

    /// <summary>
    /// Gets the int pixel of a bitmap.
    /// </summary>
    /// <param name="x">The x coordinate of the pixel to modify</param>
    /// <param name="y">The y coordinate of the pixel to modify</param>
    public int GetPixelINT(int x, int y)
    {
        return this.wbmp.Pixels[y * this.wbmp.PixelWidth + x];
    }

    public int GetInterpolatedPixelINT(double x, double y)
    {
        int mw = this.wbmp.PixelWidth;
        // This is bilinear sampling between the four surrounding pixels. On an exact integer
        // coordinate floor equals ceiling, so all four samples are the same pixel. x must lie in
        // [0, width - 1] and y in [0, height - 1] or the reads leave the array.
        int p1x = Convert.ToInt32(Math.Floor(x));
        int p1y = Convert.ToInt32(Math.Floor(y));
        int p2x = Convert.ToInt32(Math.Ceiling(x));
        int p2y = Convert.ToInt32(Math.Ceiling(y));

        // Determine distances
        double dx = x - Convert.ToDouble(p1x);
        double dy = y - Convert.ToDouble(p1y);

        // Determine coefficient 1 & 2 & 3 & 4
        double c1 = (1.0 - dx) * (1.0 - dy);
        double c2 = (dx) * (1.0 - dy);
        double c3 = (1.0 - dx) * (dy);
        double c4 = (dx) * (dy);

        // Make sure sum of all coefficients == 1
        double cs = c1 + c2 + c3 + c4;
        // The four weights already sum to 1 in exact arithmetic. This rescale only absorbs
        // floating-point drift so the result cannot exceed 255.
        if (cs != 1)
        {
            c1 /= cs;
            c2 /= cs;
            c3 /= cs;
            c4 /= cs;
        }

        // Get the data of pixels p1-p2-p3-p4
        int p1 = this.wbmp.Pixels[p1y * mw + p1x];
        int p2 = this.wbmp.Pixels[p1y * mw + p2x];
        int p3 = this.wbmp.Pixels[p2y * mw + p1x];
        int p4 = this.wbmp.Pixels[p2y * mw + p2x];

        // Decode each ARGB pixel color
        double p1r = Convert.ToDouble((p1 >> 16) & 255);
        double p1g = Convert.ToDouble((p1 >> 8) & 255);
        double p1b = Convert.ToDouble((p1) & 255);

        double p2r = Convert.ToDouble((p2 >> 16) & 255);
        double p2g = Convert.ToDouble((p2 >> 8) & 255);
        double p2b = Convert.ToDouble((p2) & 255);

        double p3r = Convert.ToDouble((p3 >> 16) & 255);
        double p3g = Convert.ToDouble((p3 >> 8) & 255);
        double p3b = Convert.ToDouble((p3) & 255);

        double p4r = Convert.ToDouble((p4 >> 16) & 255);
        double p4g = Convert.ToDouble((p4 >> 8) & 255);
        double p4b = Convert.ToDouble((p4) & 255);

        // Determine interpolated values in RGB
        double vr = ((p1r * c1) + (p2r * c2) + (p3r * c3) + (p4r * c4));
        double vg = ((p1g * c1) + (p2g * c2) + (p3g * c3) + (p4g * c4));
        double vb = ((p1b * c1) + (p2b * c2) + (p3b * c3) + (p4b * c4));

        // Combine color and return
        return (255 << 24) | (Convert.ToByte(vr) << 16) | (Convert.ToByte(vg) << 8) | (Convert.ToByte(vb));
    }

    /// <summary>
    /// Gets the luminance of a pixel of a bitmap.
    /// </summary>
    /// <param name="x">The x coordinate of the pixel to modify</param>
    /// <param name="y">The y coordinate of the pixel to modify</param>
    public double GetPixelL(int x, int y)
    {
        return ColorExtensions.INTtoL(this.wbmp.Pixels[y * this.wbmp.PixelWidth + x]);
    }

    /// <summary>
    /// Gets the luminance of a pixel of a bitmap.
    /// </summary>
    /// <param name="x">The x coordinate of the pixel to modify</param>
    /// <param name="y">The y coordinate of the pixel to modify</param>
    public double GetPixelY(int x, int y)
    {
        return ColorExtensions.INTtoY(this.wbmp.Pixels[y * this.wbmp.PixelWidth + x]);
    }

    /// <summary>
    /// Gets the color of a pixel of a bitmap.
    /// </summary>
    /// <param name="x">The x coordinate of the pixel to modify</param>
    /// <param name="y">The y coordinate of the pixel to modify</param>
    public Color GetPixelRGB(int x, int y)
    {
        int pixel = this.wbmp.Pixels[y * this.wbmp.PixelWidth + x];
        byte A = (byte)((pixel >> 24));
        int amulti = A;
        // A zero alpha would divide by zero on the next line. Clamping it to 1 keeps the division
        // defined and still yields 0 for the 0-valued channels of a transparent premultiplied
        // pixel.
        if (amulti == 0) amulti = 1;
        // 65280 is 255 × 256, so multiplying a channel by 65280 / A and shifting right by 8 gives
        // about channel × 255 / A. This undoes the alpha premultiplication of the stored pixel.
        // Example: A = 128 gives amulti = 510, and a stored channel of 64 becomes 64 × 510 >> 8 =
        // 127. An A of 0 is raised to 1 only to avoid a division by zero. Fully transparent
        // premultiplied channels are 0, so they stay 0.
        amulti = 65280 / amulti;

        return Color.FromArgb(
            A,
            (byte)(((pixel >> 16) & 255) * amulti >> 8),
            (byte)(((pixel >> 8) & 255) * amulti >> 8),
            (byte)(((pixel) & 255) * amulti >> 8));

    }

    /// <summary>
    /// Gets the HSL color of a pixel of a bitmap.
    /// </summary>
    /// <param name="x">The x coordinate of the pixel to set</param>
    /// <param name="y">The y coordinate of the pixel to set</param>
    public ColorHSL GetPixelHSL(int x, int y)
    {
        return ColorExtensions.INTtoHSL(this.wbmp.Pixels[y * this.wbmp.PixelWidth + x]);
    }

    /// <summary>
    /// Sets the color of a pixel of a bitmap.
    /// </summary>
    /// <param name="x">The x coordinate of the pixel to set</param>
    /// <param name="y">The y coordinate of the pixel to set</param>
    /// <param name="argb">The color of the pixel to set</param>
    public void SetPixelINT(int x, int y, int argb)
    {
        this.wbmp.Pixels[y * this.wbmp.PixelWidth + x] = argb;
    }

    /// <summary>
    /// Sets the color of a pixel of a bitmap.
    /// </summary>
    /// <param name="index">The index of the pixel to set of the color-array</param>
    /// <param name="argb">The color of the pixel to set</param>
    public void SetPixelINT(int index, int argb)
    {
        this.wbmp.Pixels[index] = argb;
    }

    /// <summary>
    /// Sets the color of a pixel of a bitmap.
    /// </summary>
    /// <param name="x">The x coordinate of the pixel to set</param>
    /// <param name="y">The y coordinate of the pixel to set</param>
    /// <param name="color">The color of the pixel to set</param>
    public void SetPixelRGB(int x, int y, Color color)
    {
        // This premultiplies the straight colour by alpha with a shift instead of a division by
        // 255. A + 1 runs from 1 to 256, so A = 255 leaves each channel unchanged (c × 256 >> 8 =
        // c). A = 0 gives c >> 8 = 0. This is the inverse of the scaling done in GetPixelRGB.
        int am = (Convert.ToInt32(color.A) + 1);
        this.wbmp.Pixels[y * this.wbmp.PixelWidth + x] = (color.A << 24) |
        ((byte)(color.R * am >> 8) << 16) | ((byte)(color.G * am >> 8) << 8) | (byte)(color.B * am >> 8);
    }

    /// <summary>
    /// Sets the color of a pixel of a bitmap.
    /// </summary>
    /// <param name="index">The index of the pixel to set of the color-array </param>
    /// <param name="color">The color of the pixel to set</param>
    public void SetPixelRGB(int index, Color color)
    {
        // Same premultiplication as the coordinate overload: channel × (A + 1) >> 8, so an opaque
        // colour is stored unchanged and a transparent one becomes black.
        int am = (Convert.ToInt32(color.A) + 1);
        this.wbmp.Pixels[index] = (color.A << 24) |
        ((byte)(color.R * am >> 8) << 16) | ((byte)(color.G * am >> 8) << 8) | (byte)(color.B * am >> 8);
    }
    /// <summary>
    /// Sets the color of a pixel of a bitmap.
    /// </summary>
    /// <param name="x">The x coordinate of the pixel to set</param>
    /// <param name="y">The y coordinate of the pixel to set</param>
    /// <param name="a">The alpha portion of the color of the pixel to set</param>
    /// <param name="r">The red portion of the color of the pixel to set</param>
    /// <param name="g">The green portion of the color of the pixel to set</param>
    /// <param name="b">The blue portion of the color of the pixel to set</param>
    public void SetPixelARGB(int x, int y, int a, int r, int g, int b)
    {
        a = a.Bound(0, 255);
        r = r.Bound(0, 255);
        g = g.Bound(0, 255);
        b = b.Bound(0, 255);

        this.wbmp.Pixels[y * this.wbmp.PixelWidth + x] = (a << 24) | (r << 16) | (g << 8) | b;
    }

    /// <summary>
    /// Sets the color of a pixel of a bitmap.
    /// </summary>
    /// <param name="index">The index of the pixel to set</param>
    /// <param name="a">The alpha portion of the color of the pixel to set</param>
    /// <param name="r">The red portion of the color of the pixel to set</param>
    /// <param name="g">The green portion of the color of the pixel to set</param>
    /// <param name="b">The blue portion of the color of the pixel to set</param>
    public void SetPixelARGB(int index, int a, int r, int g, int b)
    {
        a = a.Bound(0, 255);
        r = r.Bound(0, 255);
        g = g.Bound(0, 255);
        b = b.Bound(0, 255);

        this.wbmp.Pixels[index] = (a << 24) | (r << 16) | (g << 8) | b;
    }

    /// <summary>
    /// Sets the HSL color of a pixel of a bitmap.
    /// </summary>
    /// <param name="x">The x coordinate of the pixel to set</param>
    /// <param name="y">The y coordinate of the pixel to set</param>
    public void SetPixelHSL(int x, int y, ColorHSL hsl)
    {
        this.wbmp.Pixels[y * this.wbmp.PixelWidth + x] = ColorExtensions.HSLtoINT(hsl);
    }

    /// <summary>
    /// Sets the HSL color of a pixel of a bitmap.
    /// </summary>
    /// <param name="index">The index of the pixel to set</param>
    public void SetPixelHSL(int index, ColorHSL hsl)
    {
        this.wbmp.Pixels[index] = ColorExtensions.HSLtoINT(hsl);
    }

    /// <summary>
    /// Changes a RGB picture into a Grayscale one.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    public void PSOIGrayscale(PSBitmap srcbmp)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        int y1;
        int x;
        for (int y = 0, i = 0; y < height; ++y)
            for (x = 0; x < width; ++x)
            {
                // get the pixel value
                y1 = Convert.ToInt32(srcbmp.GetPixelY(x, y) * 255);
                dst[i] = (255 << 24) | (y1 << 16) | (y1 << 8) | (y1);

                ++i;
            }
    }

    /// <summary>
    /// Changes a circle into a Grayscale one.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// /// <param name="colored">A value indicating whether the output image should be colored (or grayscale)</param>
    /// <param name="xt">The x coordinate of the position of the pen</param>
    /// <param name="yt">The y coordinate of the position of the pen</param>
    /// <param name="ir">The radius of the pen circle, in pixels</param>
    public void PSOIColorPop(PSBitmap srcbmp, bool colored, int xt, int yt, int ir)
    {
        PSOIColorPop_Optimized(srcbmp, colored, xt, yt, ir);
    }

    /// <summary>
    /// Changes a circle into a Grayscale one.
    /// </summary>
    /// /// <param name="colored">A value indicating whether the output image should be colored (or grayscale)</param>
    /// <param name="xt">The x coordinate of the position of the pen</param>
    /// <param name="yt">The y coordinate of the position of the pen</param>
    /// <param name="ir">The radius of the pen circle, in pixels</param>
    public void PSOIColorPop_Optimized(PSBitmap srcbmp, bool colored, int xt, int yt, int ir)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;
        double sqr = Convert.ToDouble(ir * ir);

        // Determine start & stop coordinates
        int x, i;
        // The loops touch only the clipped bounding box. Pixels outside the circle keep whatever
        // this bitmap already held, so this bitmap should start as a copy of the source.
        int startx = Math.Max(0, xt - ir);
        int stopx = Math.Min(width, xt + ir);
        int starty = Math.Max(0, yt - ir);
        int stopy = Math.Min(height, yt + ir);

        // Determine if the current pixel lies in the stroke
        double di2;
        // Iterate through the rows
        for (i = starty; i < stopy; ++i)
        {
            // Iterate through the columns
            for (x = startx; x < stopx; x++)
            {
                // Determine distance
                di2 = Convert.ToDouble(((x - xt) * (x - xt) + (i - yt) * (i - yt)));

                // Determine if the current pixel lies in the stroke
                if (di2 <= sqr)
                {
                    if (!colored)
                    {
                        int w = src[i * width + x];
                        int wr = ((w >> 16) & 255);
                        int wg = ((w >> 8) & 255);
                        int wb = ((w) & 255);

                        // The grey weights 0.3, 0.59 and 0.11 sum to 1, so the result never
                        // exceeds 255.
                        byte wx = Convert.ToByte(0.3 * Convert.ToDouble(wr) + 0.59 * Convert.ToDouble(wg) + 0.11 * Convert.ToDouble(wb));

                        dst[i * width + x] = (255 << 24) | (wx << 16) | (wx << 8) | (wx);
                    }
                    else
                    {
                        dst[i * width + x] = src[i * width + x];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Changes a circle into a Grayscale one.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="colored">A value indicating whether the output image should be colored (or grayscale)</param>
    /// <param name="xt">The x coordinate of the position of the pen</param>
    /// <param name="yt">The y coordinate of the position of the pen</param>
    /// <param name="ir">The radius of the pen circle, in pixels</param>
    public void PSOIColorPop_Unoptimized(PSBitmap srcbmp, bool colored, int xt, int yt, int ir)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;
        double sqr = Convert.ToDouble(ir * ir);

        // Determine start & stop coordinates
        int x, i;
        int startx = Math.Max(0, xt - ir);
        int stopx = Math.Min(width, xt + ir);
        int starty = Math.Max(0, yt - ir);
        int stopy = Math.Min(height, yt + ir);

        // Determine if the current pixel lies in the stroke
        double di2;
        int w;

        // Iterate through the rows
        for (i = starty; i < stopy; ++i)
        {
            // Iterate through the columns
            for (x = startx; x < stopx; x++)
            {
                // Determine distance
                di2 = Convert.ToDouble(((x - xt) * (x - xt) + (i - yt) * (i - yt)));

                // Determine if the current pixel lies in the stroke
                if (di2 <= sqr)
                {
                    if (!colored)
                    {
                        w = srcbmp.GetPixelINT(x, i);
                        int y = Convert.ToInt32(ColorExtensions.INTtoY(w) * 255);
                        SetPixelINT(x, i, ColorExtensions.ARGBtoINT(255, (byte)y, (byte)y, (byte)y));
                    }
                    else
                    {
                        w = srcbmp.GetPixelINT(x, i);
                        SetPixelINT(x, i, w);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds color to image using a 3x3 matrix.
    /// The optimzed matrix multiplication works for HSL and YUV spaces because of the nature of the tranform.
    /// Instead of a 3x3 multiplication, you can just do an addition of each RGB color canal.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="oRed">An offset in of the red color plane ([-127;127])</param>
    /// <param name="oGreen">An offset in of the green color plane ([-127;127])</param>
    /// <param name="oBlue">An offset in of the blue color plane ([-127;127])</param>
    public void PSOIMatrixAddRGB(PSBitmap srcbmp, double oRed, double oGreen, double oBlue)
    {
        MatrixAddRGB m = new MatrixAddRGB(oRed, oGreen, oBlue);
        // A single pass adds the three offsets to every pixel.
        m.Compute(this, srcbmp);
    }

    /// <summary>
    /// Rotate the image at a 90° degree angle to the right.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    public void PSOIRotationMinus90(PSBitmap srcbmp)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int newwidth = height;
        int newheight = width;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        // Rotation algorithm
        int x;
        for (int y = 0, i = 0; y < newheight; ++y)
            for (x = 0; x < newwidth; ++x)
            {
                // Output pixel (x, y) takes source pixel (y, newwidth - x - 1). This bitmap must
                // be height × width, with the dimensions swapped relative to the source. Example:
                // on a 4 × 3 source, output (0, 0) reads source (0, 2).
                int c = srcbmp.GetPixelINT(y, newwidth - x - 1);
                this.SetPixelINT(i, c);
                ++i;
            }
    }

    /// <summary>
    /// Vignete the image with a rectangular effect.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="r">The extension of the area to clear (at least 0; max is the entire image). Try 0.66.</param>
    /// <param name="q">The dropdown exponential coefficient (fastly decay -> 1.0; slow decay -> 25.0). Values from 10.0 to 20.0 are interresting.</param>
    public void PSOISquareVignette(PSBitmap srcbmp, double r, double q)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int newwidth = width;
        int newheight = height;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        // Determine center of the image
        int xc = width / 2;
        int yc = height / 2;
        double p = Math.Min(width, height) / 2;
        double d, d2;

        int x;
        int w;
        for (int y = 0, i = 0; y < newheight; ++y)
            for (x = 0; x < newwidth; ++x)
            {
                // Determine distance from center pixel
                d = Math.Sqrt(Math.Pow(Convert.ToDouble(x - xc), 2.0) + Math.Pow(Convert.ToDouble(y - yc), 2.0));

                // Determine distance from borders
                d2 = distanceborder(x, y, xc, yc, width, height);

                // Determine new pixel weight
                double f;
                // d / (d + d2) is 0 at the centre and 1 on the border, so r is the fraction of
                // that path that stays visible. The result is binary: a pixel is either kept or
                // set to black.
                if ((d / (d + d2)) > r)
                    f = 0;
                else
                    f = 1;

                // Determine returned image coefficient
                f = f.Bound(0.0, 1.0);

                // Set the destination pixe
                SetPixelINT(i, applyALPHA(srcbmp.GetPixelINT(x, y), f));

                ++i;
            }
    }
    /// <summary>
    /// Determine minimum distance from point P1 (x0,y0) and one of the four sides of a square.
    /// </summary>
    /// <param name="x0"></param>
    /// <param name="y0"></param>
    /// <param name="xc"></param>
    /// <param name="yc"></param>
    /// <param name="w"></param>
    /// <param name="h"></param>
    /// <returns></returns>
    private double distanceborder(double x0, double y0, double xc, double yc, double w, double h)
    {
        // Top border
        if (x0 == xc)
        {
            double t1 = y0;
            double t2 = h - y0;
            return Math.Min(t1, t2);
        }
        // Left border
        if (y0 == yc)
        {
            double l1 = x0;
            double l2 = w - x0;
            return Math.Min(l1, l2);
        }

        // y=ax+b line equation which goes through P1
        double a = (y0 - yc) / (x0 - xc);
        double b = yc - a * xc;

        // Determine P1 projection on line: p2 = P2(x,y) = P2(x, ax + b)
        // We have also x2 = -b / a, and then x, because x = (y - b) / a : x2 = -b / a => (ax2 + b) / a = (y - b) / a => y = ax2 + b and x = x2.
        double x2 = -b / a;
        double y2 = 0;
        double dtop = Math.Sqrt(Math.Pow(x0 - x2, 2) + Math.Pow(y0 - y2, 2));

        // Determine y when x=0, ie projected left point
        double x3 = 0;
        double y3 = b;
        double dleft = Math.Sqrt(Math.Pow(x0 - x3, 2) + Math.Pow(y0 - y3, 2));

        // Determine x when y=h-1, ie projected bottom point
        double x4 = (Convert.ToDouble(h - 1) - b) / a;
        double y4 = Convert.ToDouble(h - 1);
        double dbottom = Math.Sqrt(Math.Pow(x0 - x4, 2) + Math.Pow(y0 - y4, 2));

        double x5 = Convert.ToDouble(w - 1);
        double y5 = a * Convert.ToDouble(w - 1) + b;
        double dright = Math.Sqrt(Math.Pow(x0 - x5, 2) + Math.Pow(y0 - y5, 2));

        // Return minimum distance
        return Math.Min(dtop, Math.Min(dleft, Math.Min(dbottom, dright)));
    }

    /// <summary>
    /// Sharpens the image
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    public void PSOISharpen(PSBitmap srcbmp)
    {
        // Build the kernel
        Sharpen3x12 b = new Sharpen3x12();
        // As with PSOIBlur, this bitmap receives the filtered source.
        b.Compute(this, srcbmp);
    }

    /// <summary>
    /// Vignette the image with ovale colored halo effect.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="uithread">A value indicating whether the command should be executed on the UI thread (or syncronously assuming the application is already calling this method from the UI thread)</param>
    /// <param name="r">The extend of the erased area</param>
    /// <param name="q">Density function exponential reductor</param>
    /// <param name="colorrgb">The color of the halo</param>
    public void PSOIOvaleVignetteEx(PSBitmap srcbmp, bool uithread, double r, double q, Color colorrgb)
    {
        PSOIOvaleVignetteEx_Optimized(srcbmp, uithread, r, q, colorrgb);
    }

    /// <summary>
    /// Vignette the image with ovale colored halo effect.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="r">The extend of the erased area</param>
    /// <param name="q">Density function exponential reductor</param>
    /// <param name="colorrgb">The color of the halo</param>
    private void PSOIOvaleVignetteEx_Unoptimized(PSBitmap srcbmp, bool uithread, double r, double q, Color colorrgb)
    {
        // Optimize comparison
        q = 1.1 - q;

        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        // Determine image center
        int xc = width / 2;
        int yc = height / 2;

        // Determine float values
        double x;
        double y, xx, d2;
        double u = 1.0 / Convert.ToDouble(xc);
        double v = 1.0 / Convert.ToDouble(yc);
        double radius = r / 1.0;

        // Precompute the exponential filter coeff. for each radial distance
        double dx;
        // The falloff is precomputed per pixel distance along x. The lookup below converts a
        // normalised distance back to x units. That index must stay below width, which holds
        // because sqrt(d2) / u is at most about 1.41 × xc.
        int k;
        double[] coeffs = new double[width];
        for (k = 0; k < width; k++)
        {
            if (Convert.ToDouble(k) * u < radius) // within zero zone
                coeffs[k] = 1;
            else
            {
                dx = Convert.ToDouble(k) * u - radius;
                coeffs[k] = Math.Exp(-dx * dx / q);
            }
        }

        double f;
        int xi, i, j;
        double rd = Convert.ToDouble(colorrgb.R);
        double gd = Convert.ToDouble(colorrgb.G);
        double bd = Convert.ToDouble(colorrgb.B);
        // Interate through the rows
        for (y = -yc, i = 0, j = 0; i < height; ++i)
        {
            // Iterate through the columns
            for (x = -xc, xi = 0; xi < width; ++xi)
            {
                // Get normalized values for each axis
                xx = x * u;
                double yy = y * v;

                // Determine radial distance
                d2 = xx * xx + yy * yy;

                // Get exponential filter coeff.
                f = coeffs[Convert.ToInt32(Math.Sqrt(d2) / u)];

                // Read the pixels values
                int c = src[j];
                int cr = Convert.ToByte((Convert.ToDouble((c >> 16) & 255) * f + rd * (1 - f)).Bound(0, 255));
                int cg = Convert.ToByte((Convert.ToDouble((c >> 8) & 255) * f + gd * (1 - f)).Bound(0, 255));
                int cb = Convert.ToByte((Convert.ToDouble((c) & 255) * f + bd * (1 - f)).Bound(0, 255));

                // Set the color using the current index increment
                dst[j] = (255 << 24) | (cr << 16) | (cg << 8) | cb;

                ++j;

                // Modify the x axis value
                x += 1.0;
            }

            // Modify the y axis value
            y += 1.0;
        }
    }

    /// <summary>
    /// Vignette the image with ovale colored halo effect.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="uithread">A value indicating whether the command should be executed on the UI thread (or syncronously assuming the application is already calling this method from the UI thread)</param>
    /// <param name="r">The extend of the erased area</param>
    /// <param name="q">Density function exponential reductor</param>
    /// <param name="colorrgb">The color of the halo</param>
    private void PSOIOvaleVignetteEx_Optimized(PSBitmap srcbmp, bool uithread, double r, double q, Color colorrgb)
    {
        if (uithread)
        {
            POIOvaleVignetteEx(this, srcbmp, r, q, colorrgb);
        }
        else
        {
            using (AutoResetEvent a = new AutoResetEvent(false))
            {
                // The Canvas-based rendering only works on the UI thread. The wait makes the call
                // synchronous for a background caller, and it would hang a caller that is already
                // on the UI thread.
                Deployment.Current.Dispatcher.BeginInvoke(() => { POIOvaleVignetteEx(this, srcbmp, r, q, colorrgb); a.Set(); });
                a.WaitOne();
            }
        }
    }

    /// <summary>
    /// Vignette the image with ovale colored halo effect.
    /// </summary>
    /// <param name="dstbmp">The destination bitmap</param>
    /// <param name="srcbmp">The source bitmap</param>
    /// <param name="r">The extend of the erased area</param>
    /// <param name="d">Density of the halo</param>
    /// <param name="colorrgb">The color of the halo</param>
    private void POIOvaleVignetteEx(PSBitmap dstbmp, PSBitmap srcbmp, double r, double d, Color colorrgb)
    {
        Canvas c = new Canvas();

        // Add the original image
        Image i = new Image();
        i.Source = srcbmp.wbmp;

        Rectangle tr = new Rectangle();
        // The square's side is the image diagonal and it is centred on the image, so the radial
        // gradient's outer stop reaches the corners. Example: 480 × 800 gives h ≈ 933 and a margin
        // of (-226.5, -66.5).
        double h = Math.Sqrt((double)(srcbmp.PixelWidth * srcbmp.PixelWidth + srcbmp.PixelHeight * srcbmp.PixelHeight));
        tr.Margin = new Thickness((srcbmp.PixelWidth - h) / 2.0, (srcbmp.PixelHeight - h) / 2.0, 0.0, 0.0);
        tr.Width = h;
        tr.Height = h;

        RadialGradientBrush trbrush = new RadialGradientBrush();
        trbrush.Center = new Point(0.5, 0.5);
        trbrush.GradientOrigin = new Point(0.5, 0.5);
        trbrush.RadiusX = 0.5;
        trbrush.RadiusY = 0.5;

        GradientStop trs = new GradientStop();
        trs.Color = Color.FromArgb(0, colorrgb.R, colorrgb.G, colorrgb.B);
        trs.Offset = 0.0;
        trbrush.GradientStops.Add(trs);

        // The stops keep the centre transparent up to 0.9 r, then ramp the colour to d × 25 at r,
        // d × 240 at (5 + r) / 6 and d × 255 at the edge. Example: r = 0.6 puts the stops at 0.54,
        // 0.6 and about 0.933. r must stay within [0, 1] to keep the offsets in order, and d
        // within [0, 1] to fit the alpha byte.
        GradientStop trman = new GradientStop();
        trman.Color = Color.FromArgb(0, colorrgb.R, colorrgb.G, colorrgb.B);
        trman.Offset = r * 0.9;
        trbrush.GradientStops.Add(trman);

        GradientStop trmani = new GradientStop();
        trmani.Color = Color.FromArgb(Convert.ToByte(d * 25), colorrgb.R, colorrgb.G, colorrgb.B);
        trmani.Offset = r;
        trbrush.GradientStops.Add(trmani);

        GradientStop tranext = new GradientStop();
        tranext.Color = Color.FromArgb(Convert.ToByte(d * 240), colorrgb.R, colorrgb.G, colorrgb.B);
        tranext.Offset = (5.0 + (1.0 * r)) / 6.0;
        trbrush.GradientStops.Add(tranext);

        GradientStop tre = new GradientStop();
        tre.Color = Color.FromArgb(Convert.ToByte(d * 255), colorrgb.R, colorrgb.G, colorrgb.B);
        tre.Offset = 1.0;
        trbrush.GradientStops.Add(tre);

        tr.Fill = trbrush;

        c.Children.Add(i);
        c.Children.Add(tr);

        dstbmp.wbmp.Render(c, null);

        dstbmp.wbmp.Invalidate();
    }

    /// <summary>
    /// Optimized saturation normalization using the HSV saturation plane
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="minSat">The minimum saturation level after the normalization ([0.0; 1.0])</param>
    /// <param name="maxSat">The maximum saturation level after the normalization ([0.0; 1.0])</param>
    public void PSOINormSaturation(PSBitmap srcbmp, double minSat, double maxSat)
    {
        PSOINormSaturation_Optimized2(srcbmp, minSat, maxSat);
    }

    public void PSOINormSaturation_WithMatrix(PSBitmap srcbmp, double minSat, double maxSat)
    {
        int s = 1;
        int msat = Convert.ToInt32(maxSat * 512.0);
        int wn = Enumerable.Count(srcbmp.HistoCHS);
        int last = wn - 1;
        int i;
        int satt = wn;
        // satt is the first saturation bin whose cumulative count reaches 99% of all pixels. It
        // starts at wn so that an empty search still leaves a non-zero value.
        for (i = 0; i < wn; i++)
            if (srcbmp.HistoCHS[i] >= 0.99 * srcbmp.HistoCHS[last])
            {
                satt = i;
                break;
            }

        s = satt;

        // Normalize pseudo-saturation
        double satdivider;
        if (s <= 0)
            satdivider = 1;
        else
            satdivider = Convert.ToDouble(msat) / Convert.ToDouble(s) / 0.99;
        MatrixAdjustSat m = new MatrixAdjustSat(satdivider);
        m.Compute(this, srcbmp);
    }

    public void PSOINormSaturation_Optimized2(PSBitmap srcbmp, double minSat, double maxSat)
    {
        int[] normt;
        int minsat = Convert.ToInt32(minSat * 512.0);
        int maxsat = Convert.ToInt32(maxSat * 512.0);
        // HistoCHS belongs to the source, so the source's histograms must be current. The returned
        // table maps a 0-511 saturation bin to a value in minsat-maxsat.
        NormalizeSingleHistogram(out normt, srcbmp.HistoCHS, minsat, maxsat);
        // One extra entry is appended so that a saturation of exactly 1.0, which becomes index 512
        // below, still has a value. That entry copies the last real entry.
        double[] norm = new double[Enumerable.Count(normt) + 1];
        int i;
        for (i = 0; i < Enumerable.Count(normt); i++)
            norm[i] = normt[i] / 512.0;
        // The duplicated tail entry makes norm[512] equal norm[511], so S * 512 with S = 1.0 stays
        // inside the array.
        norm[Enumerable.Count(normt)] = norm[Enumerable.Count(normt) - 1];

        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        int w, h, j, r, g, b;
        int max, min, v;
        double delta = 0.0;
        double S = 0.0;
        double H = 0.0;
        double L = 0.0;
        double p, q, t;
        double fr, fg, fb;
        byte br, bg, bb;
        int rgb = 0;
        for (h = 0, j = 0; h < height; ++h)
            for (w = 0; w < width; ++w, ++j)
            {
                // get the pixel value
                v = src[j];
                r = (v >> 16) & 255;
                g = (v >> 8) & 255;
                b = (v) & 255;

                max = Math.Max(Math.Max(r, g), b);
                min = Math.Min(Math.Min(r, g), b);
                delta = Convert.ToDouble(max - min);

                if (max == min)
                {
                    H = 0d;
                    L = 0.5 * Convert.ToDouble(max + min) / 255.0;
                    S = 0d;
                    S = norm[Convert.ToInt32(S * 512.0)];

                    if (L <= 0.5)
                    {
                        delta = 2.0 * L * S;
                    }
                    else
                    {
                        delta = (2.0 - 2.0 * L) * S;
                    }

                    q = L - 0.5 * delta;

                    br = Convert.ToByte(255 * q);
                    rgb = (255 << 24) | (br << 16) | (br << 8) | br;
                }
                else if (max == r)
                {
                    if (g >= b)
                    {
                        H = Convert.ToDouble(g - b) / delta;
                        L = 0.5 * Convert.ToDouble(max + min) / 255.0;

                        if (L <= 0.5)
                        {
                            S = (Convert.ToDouble(max - min) / 255) / (2 * L);
                        }
                        else if (L > 0.5)
                        {
                            S = (Convert.ToDouble(max - min) / 255) / (2 - 2 * L);
                        }

                        S = norm[Convert.ToInt32(S * 512.0)];

                        if (L <= 0.5)
                        {
                            delta = 2.0 * L * S;
                        }
                        else
                        {
                            delta = (2.0 - 2.0 * L) * S;
                        }

                        p = delta * H;
                        q = L - 0.5 * delta;

                        br = Convert.ToByte(255 * (q));
                        bg = Convert.ToByte(255 * (delta + q));
                        bb = Convert.ToByte(255 * (p + q));

                        rgb = (255 << 24) | (bg << 16) | (bb << 8) | br;
                    }
                    else
                    {
                        H = Convert.ToDouble(b - g) / delta;
                        L = 0.5 * Convert.ToDouble(max + min) / 255.0;
                        if (L <= 0.5)
                        {
                            S = (Convert.ToDouble(max - min) / 255) / (2 * L);
                        }
                        else if (L > 0.5)
                        {
                            S = (Convert.ToDouble(max - min) / 255) / (2 - 2 * L);
                        }

                        S = norm[Convert.ToInt32(S * 512.0)];

                        if (L <= 0.5)
                        {
                            delta = 2.0 * L * S;
                        }
                        else
                        {
                            delta = (2.0 - 2.0 * L) * S;
                        }

                        p = delta * H;
                        q = L - 0.5 * delta;

                        br = Convert.ToByte(255 * (q));
                        bg = Convert.ToByte(255 * (delta + q));
                        bb = Convert.ToByte(255 * (p + q));

                        rgb = (255 << 24) | (bg << 16) | (br << 8) | bb;
                    }
                }
                else if (max == g)
                {
                    if (r >= b)
                    {
                        H = Convert.ToDouble(r - b) / delta;
                        L = 0.5 * Convert.ToDouble(max + min) / 255.0;
                        if (L <= 0.5)
                        {
                            S = (Convert.ToDouble(max - min) / 255) / (2 * L);
                        }
                        else if (L > 0.5)
                        {
                            S = (Convert.ToDouble(max - min) / 255) / (2 - 2 * L);
                        }

                        S = norm[Convert.ToInt32(S * 512.0)];
                        if (L <= 0.5)
                        {
                            delta = 2.0 * L * S;
                        }
                        else
                        {
                            delta = (2.0 - 2.0 * L) * S;
                        }

                        p = delta * H;
                        q = L - 0.5 * delta;

                        br = Convert.ToByte(255 * (q));
                        bg = Convert.ToByte(255 * (delta + q));
                        bb = Convert.ToByte(255 * (p + q));

                        rgb = (255 << 24) | (bb << 16) | (bg << 8) | br;
                    }
                    else
                    {
                        H = Convert.ToDouble(b - r) / delta;
                        L = 0.5 * Convert.ToDouble(max + min) / 255.0;
                        if (L <= 0.5)
                        {
                            S = (Convert.ToDouble(max - min) / 255) / (2 * L);
                        }
                        else if (L > 0.5)
                        {
                            S = (Convert.ToDouble(max - min) / 255) / (2 - 2 * L);
                        }

                        S = norm[Convert.ToInt32(S * 512.0)];
                        if (L <= 0.5)
                        {
                            delta = 2.0 * L * S;
                        }
                        else
                        {
                            delta = (2.0 - 2.0 * L) * S;
                        }

                        p = delta * H;
                        q = L - 0.5 * delta;

                        br = Convert.ToByte(255 * (q));
                        bg = Convert.ToByte(255 * (delta + q));
                        bb = Convert.ToByte(255 * (p + q));

                        rgb = (255 << 24) | (br << 16) | (bg << 8) | bb;
                    }
                }
                else if (max == b)
                {
                    if (g >= r)
                    {
                        H = Convert.ToDouble(g - r) / delta;
                        L = 0.5 * Convert.ToDouble(max + min) / 255.0;
                        if (L <= 0.5)
                        {
                            S = (Convert.ToDouble(max - min) / 255) / (2 * L);
                        }
                        else if (L > 0.5)
                        {
                            S = (Convert.ToDouble(max - min) / 255) / (2 - 2 * L);
                        }

                        S = norm[Convert.ToInt32(S * 512.0)];

                        if (L <= 0.5)
                        {
                            delta = 2.0 * L * S;
                        }
                        else
                        {
                            delta = (2.0 - 2.0 * L) * S;
                        }

                        p = delta * H;
                        q = L - 0.5 * delta;

                        br = Convert.ToByte(255 * (q));
                        bg = Convert.ToByte(255 * (delta + q));
                        bb = Convert.ToByte(255 * (p + q));

                        rgb = (255 << 24) | (br << 16) | (bb << 8) | bg;
                    }
                    else
                    {
                        H = Convert.ToDouble(r - g) / delta;
                        L = 0.5 * Convert.ToDouble(max + min) / 255.0;
                        if (L <= 0.5)
                        {
                            S = (Convert.ToDouble(max - min) / 255) / (2 * L);
                        }
                        else if (L > 0.5)
                        {
                            S = (Convert.ToDouble(max - min) / 255) / (2 - 2 * L);
                        }

                        S = norm[Convert.ToInt32(S * 512.0)];
                        if (L <= 0.5)
                        {
                            delta = 2.0 * L * S;
                        }
                        else
                        {
                            delta = (2.0 - 2.0 * L) * S;
                        }

                        p = delta * H;
                        q = L - 0.5 * delta;

                        br = Convert.ToByte(255 * (q));
                        bg = Convert.ToByte(255 * (delta + q));
                        bb = Convert.ToByte(255 * (p + q));

                        rgb = (255 << 24) | (bb << 16) | (br << 8) | bg;
                    }
                }

                dst[j] = rgb;
            }
    }

    public void PSOINormSaturation_Optimized1(PSBitmap srcbmp, double minSat, double maxSat)
    {
        int[] normt;
        int minsat = Convert.ToInt32(minSat * 512.0);
        int maxsat = Convert.ToInt32(maxSat * 512.0);
        NormalizeSingleHistogram(out normt, srcbmp.HistoCHS, minsat, maxsat);
        double[] norm = new double[Enumerable.Count(normt) + 1];
        int i;
        for (i = 0; i < Enumerable.Count(normt); i++)
            norm[i] = normt[i] / 512.0;
        norm[Enumerable.Count(normt)] = norm[Enumerable.Count(normt) - 1];

        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        int w, h, j, r, g, b;
        int max, min, v;
        double delta = 0.0;
        double S = 0.0;
        double H = 0.0;
        double L = 0.0;
        double fp, fq, ft;
        double fr, fg, fb;
        byte br, bg, bb;
        int rgb = 0;
        for (h = 0, j = 0; h < height; ++h)
            for (w = 0; w < width; ++w, ++j)
            {
                // get the pixel value
                v = src[j];
                r = (v >> 16) & 255;
                g = (v >> 8) & 255;
                b = (v) & 255;

                max = Math.Max(Math.Max(r, g), b);
                min = Math.Min(Math.Min(r, g), b);
                delta = Convert.ToDouble(max - min);

                if (delta == 0.0)
                {
                    H = 0.0;
                    L = 0.5 * Convert.ToDouble(max + min) / 255.0;
                    S = 0.0;
                    S = norm[Convert.ToInt32(S * 512.0)];

                    if (L <= 0.5)
                    {
                        delta = 2.0 * L * S;
                    }
                    else
                    {
                        delta = (2.0 - 2.0 * L) * S;
                    }

                    double q = L - 0.5 * delta;

                    br = Convert.ToByte(255 * q);
                    rgb = (255 << 24) | (br << 16) | (br << 8) | br;
                }
                else if (max == r)
                {
                    if (g >= b)
                    {
                        H = Convert.ToDouble(g - b) / delta;
                        L = 0.5 * Convert.ToDouble(max + min) / 255.0;
                        if (L <= 0.5)
                        {
                            S = (Convert.ToDouble(max - min) / 255) / (2 * L);
                        }
                        else if (L > 0.5)
                        {
                            S = (Convert.ToDouble(max - min) / 255) / (2 - 2 * L);
                        }

                        S = norm[Convert.ToInt32(S * 512.0)];

                        if (L <= 0.5)
                        {
                            delta = 2.0 * L * S;
                        }
                        else
                        {
                            delta = (2.0 - 2.0 * L) * S;
                        }

                        double T = delta * (1.0 - Math.Abs(H % 2.0 - 1.0));
                        double q = L - 0.5 * delta;

                        br = Convert.ToByte(255 * (q));

                        bg = Convert.ToByte(255 * (delta + q));
                        bb = Convert.ToByte(255 * (T + q));

                        rgb = (255 << 24) | (bg << 16) | (bb << 8) | br;
                    }
                    else
                    {
                        H = 6.0 - Convert.ToDouble(b - g) / delta;
                        L = 0.5 * Convert.ToDouble(max + min) / 255.0;
                        if (L <= 0.5)
                        {
                            S = (Convert.ToDouble(max - min) / 255) / (2 * L);
                        }
                        else if (L > 0.5)
                        {
                            S = (Convert.ToDouble(max - min) / 255) / (2 - 2 * L);
                        }

                        S = norm[Convert.ToInt32(S * 512.0)];

                        if (L <= 0.5)
                        {
                            delta = 2.0 * L * S;
                        }
                        else
                        {
                            delta = (2.0 - 2.0 * L) * S;
                        }

                        double T = delta * (1.0 - Math.Abs(H % 2.0 - 1.0));
                        double q = L - 0.5 * delta;

                        br = Convert.ToByte(255 * (q));

                        bg = Convert.ToByte(255 * (delta + q));
                        bb = Convert.ToByte(255 * (T + q));

                        rgb = (255 << 24) | (bg << 16) | (br << 8) | bb;
                    }
                }
                else if (max == g)
                {
                    if (r >= b)
                    {
                        H = Convert.ToDouble(b - r) / delta + 2.0;
                        L = 0.5 * Convert.ToDouble(max + min) / 255.0;
                        if (L <= 0.5)
                        {
                            S = (Convert.ToDouble(max - min) / 255) / (2 * L);
                        }
                        else if (L > 0.5)
                        {
                            S = (Convert.ToDouble(max - min) / 255) / (2 - 2 * L);
                        }

                        S = norm[Convert.ToInt32(S * 512.0)];
                        if (L <= 0.5)
                        {
                            delta = 2.0 * L * S;
                        }
                        else
                        {
                            delta = (2.0 - 2.0 * L) * S;
                        }

                        double T = delta * (1.0 - Math.Abs(H % 2.0 - 1.0));
                        double q = L - 0.5 * delta;

                        br = Convert.ToByte(255 * (q));

                        bg = Convert.ToByte(255 * (delta + q));
                        bb = Convert.ToByte(255 * (T + q));

                        rgb = (255 << 24) | (bb << 16) | (bg << 8) | br;
                    }
                    else
                    {
                        H = Convert.ToDouble(b - r) / delta + 2.0;
                        L = 0.5 * Convert.ToDouble(max + min) / 255.0;
                        if (L <= 0.5)
                        {
                            S = (Convert.ToDouble(max - min) / 255) / (2 * L);
                        }
                        else if (L > 0.5)
                        {
                            S = (Convert.ToDouble(max - min) / 255) / (2 - 2 * L);
                        }

                        S = norm[Convert.ToInt32(S * 512.0)];
                        if (L <= 0.5)
                        {
                            delta = 2.0 * L * S;
                        }
                        else
                        {
                            delta = (2.0 - 2.0 * L) * S;
                        }

                        double T = delta * (1.0 - Math.Abs(H % 2.0 - 1.0));
                        double q = L - 0.5 * delta;

                        br = Convert.ToByte(255 * (q));

                        bb = Convert.ToByte(255 * (delta + q));
                        bg = Convert.ToByte(255 * (T + q));

                        rgb = (255 << 24) | (br << 16) | (bb << 8) | bg;
                    }
                }
                else if (max == b)
                {
                    if (g >= r)
                    {
                        H = Convert.ToDouble(r - g) / delta + 4.0;
                        L = 0.5 * Convert.ToDouble(max + min) / 255.0;
                        if (L <= 0.5)
                        {
                            S = (Convert.ToDouble(max - min) / 255) / (2 * L);
                        }
                        else if (L > 0.5)
                        {
                            S = (Convert.ToDouble(max - min) / 255) / (2 - 2 * L);
                        }

                        S = norm[Convert.ToInt32(S * 512.0)];
                        if (L <= 0.5)
                        {
                            delta = 2.0 * L * S;
                        }
                        else
                        {
                            delta = (2.0 - 2.0 * L) * S;
                        }

                        double T = delta * (1.0 - Math.Abs(H % 2.0 - 1.0));
                        double q = L - 0.5 * delta;

                        br = Convert.ToByte(255 * (q));

                        bb = Convert.ToByte(255 * (delta + q));
                        bg = Convert.ToByte(255 * (T + q));

                        rgb = (255 << 24) | (br << 16) | (bg << 8) | bb;
                    }
                    else
                    {
                        H = Convert.ToDouble(r - g) / delta + 4.0;
                        L = 0.5 * Convert.ToDouble(max + min) / 255.0;
                        if (L <= 0.5)
                        {
                            S = (Convert.ToDouble(max - min) / 255) / (2 * L);
                        }
                        else if (L > 0.5)
                        {
                            S = (Convert.ToDouble(max - min) / 255) / (2 - 2 * L);
                        }

                        S = norm[Convert.ToInt32(S * 512.0)];
                        if (L <= 0.5)
                        {
                            delta = 2.0 * L * S;
                        }
                        else
                        {
                            delta = (2.0 - 2.0 * L) * S;
                        }

                        double T = delta * (1.0 - Math.Abs(H % 2.0 - 1.0));
                        double q = L - 0.5 * delta;

                        br = Convert.ToByte(255 * (q));

                        bb = Convert.ToByte(255 * (delta + q));
                        bg = Convert.ToByte(255 * (T + q));

                        rgb = (255 << 24) | (bg << 16) | (br << 8) | bb;
                    }
                }

                dst[j] = rgb;
            }
    }

    /// <summary>
    /// Original reversible saturation normalization using the HSL saturation plane
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="minSat">The minimum saturation level after the normalization ([0.0; 1.0])</param>
    /// <param name="maxSat">The maximum saturation level after the normalization ([0.0; 1.0])</param>
    public void PSOINormSaturation_Unoptimized(PSBitmap srcbmp, double minSat, double maxSat)
    {
        // Generate minimum maximum histogram depending on requirement
        int[] normt;
        int minsat = Convert.ToInt32(minSat * 512.0);
        int maxsat = Convert.ToInt32(maxSat * 512.0);
        NormalizeSingleHistogram(out normt, srcbmp.HistoCHS, minsat, maxsat);

        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        ColorHSL cc;
        int w;
        for (int h = 0, j = 0; h < height; ++h)
            for (w = 0; w < width; ++w, ++j)
            {
                cc = ColorExtensions.INTtoHSL(src[j]);
                // The saturation is mapped through the stretch table. The Math.Min keeps a
                // saturation of 1.0 (index 512) inside the 512-entry table.
                cc.S = normt[Math.Min(511, Convert.ToInt32(cc.S * 512.0))] / 512.0;
                dst[j] = ColorExtensions.HSLtoINT(cc);
            }
    }

    public void PSOIDrawPointer(PSBitmap srcbmp, int xt, int yt, int iz)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;

        // Determine start & stop coordinates
        int x, i;
        int startx = Math.Max(0, xt - iz);
        int stopx = Math.Min(width, xt + iz);
        int starty = Math.Max(0, yt - iz);
        int stopy = Math.Min(height, yt + iz);

        // Determine pointer color
        int color = ColorExtensions.ARGBtoINT(255, 255, 255, 255);

        for (i = starty; i < stopy; ++i)
            SetPixelINT(xt, i, color);

        for (x = startx; x < stopx; ++x)
            SetPixelINT(x, yt, color);
    }

    /// <summary>
    /// Rotate the image at a 90° degree angle to the left.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    public void PSOIRotationPlus90(PSBitmap srcbmp)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int newheight = width;
        int newwidth = height;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        // Rotation algorithm
        int x;
        for (int y = 0, i = 0; y < newheight; ++y)
            for (x = 0; x < newwidth; ++x)
            {
                // Output pixel (x, y) takes source column newheight - y - 1 on row x. This bitmap
                // must have its width and height swapped relative to the source.
                int c = srcbmp.GetPixelINT(newheight - y - 1, x);
                this.SetPixelINT(i, c);
                ++i;
            }
    }

    /// <summary>
    /// No change to the image.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    public void PSOIIdentity(PSBitmap srcbmp)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;

        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        int w;
        int x;
        // Copy the data into the bitmap
        for (int y = 0, i = 0; y < height; ++y)
            for (x = 0; x < width; ++x)
            {
                // This is a plain per-pixel copy, so both bitmaps must have the same size.
                w = srcbmp.GetPixelINT(x, y);
                SetPixelINT(i, w);
                ++i;
            }
    }

    /// <summary>
    /// Advanced Shifting RGB.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="colortype">The color plane(s) for the effect: 0 = All; 1 = Red; 2 = Green; 3 = Blue</param>
    /// <param name="inputlevel1">The range input threshold point ([0.0; 1.0])</param>
    /// <param name="inputlevel2">The range input threshold point ([0.0; 1.0])</param>
    /// <param name="outputlevel1">The range output threshold point ([0.0; 1.0])</param>
    /// <param name="outputlevel2">The range output threshold point ([0.0; 1.0])</param>
    public void PSOIAdvShiftRGB(PSBitmap srcbmp, int colortype, double inputlevel1, double inputlevel2, double outputlevel1, double outputlevel2)
    {
        byte[] rt;
        if (colortype == 0 || colortype == 1)
        {
            // Only the planes selected by colortype get the contrast table; the others get the
            // identity table. Any colortype other than 0-3 leaves all planes unchanged.
            rt = GetLinearLevelsType3(inputlevel1, inputlevel2, outputlevel1, outputlevel2);
        }
        else
        {
            rt = GetLinearLevelsIdentity();
        }

        byte[] gt;
        if (colortype == 0 || colortype == 2)
        {
            gt = GetLinearLevelsType3(inputlevel1, inputlevel2, outputlevel1, outputlevel2);
        }
        else
        {
            gt = GetLinearLevelsIdentity();
        }

        byte[] bt;
        if (colortype == 0 || colortype == 3)
        {
            bt = GetLinearLevelsType3(inputlevel1, inputlevel2, outputlevel1, outputlevel2);
        }
        else
        {
            bt = GetLinearLevelsIdentity();
        }

        PSOITransformRGBLevels(srcbmp, rt, gt, bt);
    }

    public void PSOILinearBrightnessContrast(PSBitmap srcbmp, double contrastshift, double brightnessshift)
    {
        byte[] c = new byte[256];
        c = GetLinearContrastLevels(contrastshift, contrastshift, brightnessshift);
        PSOITransformRGBLevels(srcbmp, c, c, c);
    }

    public byte[] GetLinearContrastLevels(double l1, double l2, double br)
    {
        // If values are illegal, return null
        if ((l1 < -1.0) || (l1 > 1.0)) return null;
        if ((l2 < -1.0) || (l2 > 1.0)) return null;

        // build contrast points
        Point P1;
        Point P2;

        if (l1 >= 0.0) P1 = new Point(l1, 0.0);
        else P1 = new Point(0.0, -l1);

        if (l2 >= 0.0) P2 = new Point(1.0 - l2, 1.0);
        else P2 = new Point(1.0, 1.0 + l2);

        // check for illegal values
        if (P1.X >= P2.X) return null;

        // build line function
        double a = (P2.Y - P1.Y) / (P2.X - P1.X);

        byte[] tm = new byte[256];

        // build the transform
        int i;
        double ii, xx;
        double step = 1 / 256.0;

        for (i = 0, ii = 0; i < 256; i++, ii += step)
        {
            // Unlike Type4 there are no flat segments. The whole 0-255 range follows one line
            // shifted by br, and the bound does the clipping. Example: l1 = l2 = 0.1 and br = 0.1
            // make input 128 give ((0.5 - 0.1) × 1.25 + 0.1) × 255 ≈ 153.
            xx = (ii - P1.X) * a + P1.Y + br;
            tm[i] = Convert.ToByte((xx * 255).Bound(0, 255));
        }

        return tm;
    }

    public void PSOISigmoidalContrast(PSBitmap srcbmp, double contrastshift, double brightnessshift)
    {
        double a;
        
        a = 1.0 - brightnessshift / 100.0;

        double b;
        b = contrastshift / 5.0;
        // Brightness maps to a midpoint a in [0, 1] and contrast to a steepness b in [0, 20].
        // Example: brightnessshift 25 gives a = 0.75; contrastshift 50 gives b = 10.
        a = a.Bound(0.0, 1.0);
        b = b.Bound(0.0, 20.0);
        byte[] c = new byte[256];
        int i;

        for (i = 0; i < 256; ++i) 
        { 
            double j = Convert.ToDouble(i) / 255.0;
            // The sigmoid through a, scaled so that 0 and 1 map to 0 and 1; no steepness leaves the
            // levels as they are.
            double k = (b == 0.0) ? j : (1.0 / (1.0 + Math.Exp(b * (a - j))) - 1.0 / (1.0 + Math.Exp(b * a))) / (1.0 / (1.0 + Math.Exp(b * (a - 1.0))) - 1.0 / (1.0 + Math.Exp(b * a)));
            c[i] = Convert.ToByte(k * 255.0);
        }
        PSOITransformRGBLevels(srcbmp, c, c, c);
    }

    /// <summary>
    /// Boxblurs the image
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="radius">The blur radius.</param>
    public void PSOIBoxblur(PSBitmap srcbmp, int radius)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        // A zero radius means no blur, so the source is copied unchanged.
        if (radius == 0)
        {
            PSOIIdentity(srcbmp);
            return;
        }

        // Call horizontal method
        TransformImage_BoxblurHorizontal(srcbmp, radius);

        // Call vertical method
        TransformImage_BoxblurVertical(this, radius);
    }

    /// <summary>
    /// Performs the horizontal transform operation of the boxblur process.
    /// </summary>
    /// <param name="radius">Input blur radius</param>
    private void TransformImage_BoxblurHorizontal(PSBitmap srcbmp, int radius)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        int index;              // circular write index value
        int sri;                // circular read index value
        int x;                  // source column
        int y;                  // destination row
        int i;                  // source row
        int j;                  // destination column
        
        int d = radius * 2 + 1;
        int scale = d;
        int sumlength = d + 1;
        // The ring buffer holds d + 1 entries. index writes the newest pixel and sri trails it,
        // pointing at the pixel that leaves the window.
        Color[] sum = new Color[sumlength];
        index = 0;
        sri = 0;
        y = 0;
        i = 0;
        while (i < height)
        {
            Color argb;
            Color output;
            // The running sum starts as d copies of the first pixel of the row. Pixels left of
            // column 0 are therefore treated as repeats of that pixel, which keeps the left edge
            // from darkening.
            argb = output = srcbmp.GetPixelRGB(0, i);
            int wr = d * argb.R;
            int wg = d * argb.G;
            int wb = d * argb.B;
            index = sri = 0;
            // This pre-loads the first radius pixels. Each one replaces a seeded copy of the first
            // pixel, and nothing is written yet because the window's centre is still left of
            // column 0.
            for (x = 0, j = -radius; j < 0; ++x, ++j)
            {
                argb = srcbmp.GetPixelRGB(x, i);
                sum[index] = argb;
                index = (index + 1) % sumlength;
                wr += argb.R - output.R;
                wg += argb.G - output.G;
                wb += argb.B - output.B;
            }
            // From here each step writes output column j = x - radius. This loop still removes
            // seeded copies, not buffered pixels, until x reaches d. It reads columns up to d - 1
            // = 2 × radius, so the width must exceed 2 × radius.
            for (; x < d; ++x, ++j)
            {
                argb = srcbmp.GetPixelRGB(x, i);
                sum[index] = argb;
                index = (index + 1) % sumlength;
                wr += argb.R - output.R;
                wg += argb.G - output.G;
                wb += argb.B - output.B;
                // The sum is divided by the window size d with integer division, so averages are
                // truncated. Example: radius 1 and window values 10, 11, 11 give 32 / 3 = 10.
                byte xr = Convert.ToByte((wr / scale).Bound(0, 255));
                byte xg = Convert.ToByte((wg / scale).Bound(0, 255));
                byte xb = Convert.ToByte((wb / scale).Bound(0, 255));

                SetPixelARGB(j, y, 255, xr, xg, xb);
            }
            // Steady state: the pixel leaving the window is read back from the ring buffer rather
            // than from the source. Reads at column x are always ahead of the write at column x -
            // radius, so the pass also works when source and destination are the same bitmap.
            for (; x < width; ++x, ++j)
            {
                argb = srcbmp.GetPixelRGB(x, i);
                sum[index] = argb;
                index = (index + 1) % sumlength;
                output = sum[sri];
                sri = (sri + 1) % sumlength;
                wr += argb.R - output.R;
                wg += argb.G - output.G;
                wb += argb.B - output.B;
                byte xr = Convert.ToByte((wr / scale).Bound(0, 255));
                byte xg = Convert.ToByte((wg / scale).Bound(0, 255));
                byte xb = Convert.ToByte((wb / scale).Bound(0, 255));

                SetPixelARGB(j, y, 255, xr, xg, xb);
            }
            // Past the right edge, argb still holds the last pixel of the row, so the window is
            // padded with repeats of it while the oldest entries drain out.
            for (; j < width; ++x, ++j)
            {
                output = sum[sri];
                sri = (sri + 1) % sumlength;
                wr += argb.R - output.R;
                wg += argb.G - output.G;
                wb += argb.B - output.B;
                byte xr = Convert.ToByte((wr / scale).Bound(0, 255));
                byte xg = Convert.ToByte((wg / scale).Bound(0, 255));
                byte xb = Convert.ToByte((wb / scale).Bound(0, 255));

                SetPixelARGB(j, y, 255, xr, xg, xb);
            }
            ++i;
            ++y;
        }
    }

    /// <summary>
    /// Performs the vertical transform operation of the boxblur process.
    /// </summary>
    /// <param name="radius">Input blur radius</param>
    private void TransformImage_BoxblurVertical(PSBitmap srcbmp, int radius)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;
        
        int c;  // x source column value
        int d;  // y source row value
        int f;  // x destination column value
        int h;  // y destination row value

        // The vertical pass mirrors the horizontal one column by column. The first pixel of a
        // column seeds diameter copies, and the last pixel pads the bottom.
        int diameter = radius * 2 + 1;
        int scale = diameter;
        int sumlength = diameter + 1;
        Color[] iBuffer = new Color[sumlength];
        int index = 0;
        int sri = 0;
        c = 0;
        f = 0;
        while (c < width)
        {
            Color argb;
            Color input;
            input = argb = srcbmp.GetPixelRGB(c, 0);
            int wr = diameter * argb.R;
            int wg = diameter * argb.G;
            int wb = diameter * argb.B;
            index = sri = 0;
            d = 0;
            h = -radius;
            while (h < 0)
            {
                argb = srcbmp.GetPixelRGB(c, d);
                iBuffer[index] = argb;
                index = (index + 1) % sumlength;
                wr += argb.R - input.R;
                wg += argb.G - input.G;
                wb += argb.B - input.B;
                d++;
                h++;
            }
            // Reading row d while writing row h = d - radius keeps every read below every write.
            // The rows removed from the sum come from iBuffer, not from the bitmap, so running in
            // place on this bitmap is consistent.
            while (d < diameter)
            {
                argb = srcbmp.GetPixelRGB(c, d);
                iBuffer[index] = argb;
                index = (index + 1) % sumlength;
                wr += argb.R - input.R;
                wg += argb.G - input.G;
                wb += argb.B - input.B;
                byte xr = Convert.ToByte((wr / scale).Bound(0, 255));
                byte xg = Convert.ToByte((wg / scale).Bound(0, 255));
                byte xb = Convert.ToByte((wb / scale).Bound(0, 255));

                // The alpha of the blurred result is always 255.
                SetPixelARGB(f, h, 255, xr, xg, xb);
                d++;
                h++;
            }
            while (d < height)
            {
                argb = srcbmp.GetPixelRGB(c, d);
                iBuffer[index] = argb;
                index = (index + 1) % sumlength;
                input = iBuffer[sri];
                sri = (sri + 1) % sumlength;
                wr += argb.R - input.R;
                wg += argb.G - input.G;
                wb += argb.B - input.B;
                byte xr = Convert.ToByte((wr / scale).Bound(0, 255));
                byte xg = Convert.ToByte((wg / scale).Bound(0, 255));
                byte xb = Convert.ToByte((wb / scale).Bound(0, 255));

                SetPixelARGB(f, h, 255, xr, xg, xb);
                d++;
                h++;
            }
            // argb still holds the bottom pixel of the column, which is repeated while the oldest
            // buffered rows drain.
            while (h < height)
            {
                input = iBuffer[sri];
                sri = (sri + 1) % sumlength;
                wr += argb.R - input.R;
                wg += argb.G - input.G;
                wb += argb.B - input.B;
                byte xr = Convert.ToByte((wr / scale).Bound(0, 255));
                byte xg = Convert.ToByte((wg / scale).Bound(0, 255));
                byte xb = Convert.ToByte((wb / scale).Bound(0, 255));

                SetPixelARGB(f, h, 255, xr, xg, xb);
                d++;
                h++;
            }
            ++c;
            ++f;
        }
    }

    /// <summary>
    /// Mirrors the image from top to bottom.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    public void PSOIVerticalMirror(PSBitmap srcbmp)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int newwidth = width;
        int newheight = height;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        int x;
        for (int y = 0, i = 0; y < newheight; ++y)
            for (x = 0; x < newwidth; ++x)
            {
                // The row order is reversed while each row stays unchanged.
                int c = srcbmp.GetPixelINT(x, newheight - y - 1);

                this.SetPixelINT(i, c);
                ++i;
            }
    }

    /// <summary>
    /// CDr2 RedEyes Fix.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="xt">The x coordinate of the center of the effect</param>
    /// <param name="yt">The y coordinate of the center of the effect</param>
    /// <param name="ir">The radius of the effect, in pixels</param>
    public void PSOIFixRedEyes(PSBitmap srcbmp, int xt, int yt, int ir)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;
        double sqr = Convert.ToDouble(ir * ir);

        // Determine start & stop coordinates
        int x, i;
        // Only the circle's bounding box is processed, and pixels outside the circle are not
        // written.
        int startx = Math.Max(0, xt - ir);
        int stopx = Math.Min(width, xt + ir);
        int starty = Math.Max(0, yt - ir);
        int stopy = Math.Min(height, yt + ir);

        double di2;
        int w;
        // Iterate through the rows
        for (i = starty; i < stopy; ++i)
        {
            // Iterate through the columns
            for (x = startx; x < stopx; x++)
            {
                // Determine distance
                di2 = Convert.ToDouble(((x - xt) * (x - xt) + (i - yt) * (i - yt)));

                // Determine if the current pixel lies in the stroke
                if (di2 <= sqr)
                {
                    w = srcbmp.GetPixelINT(x, i);

                    Color c = ColorExtensions.INTtoRGB(w);
                    ColorHSV chsv = ColorExtensions.INTtoHSV(w);
                    // A pixel is treated as red-eye only if its hue is near red (below 20 or above
                    // 330), it is fairly saturated (S > 0.5) and it is bright enough (V > 0.4).
                    // Only its red channel is cleared.
                    if ((chsv.H < 20) || (chsv.H > 330))
                        if ((chsv.S > 0.5) && (chsv.V > 0.4))
                            c.R = 0;

                    SetPixelINT(x, i, ColorExtensions.RGBtoINT(c));
                }
            }
        }
    }

    public void PSOIThreshold(PSBitmap srcbmp, double level)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        int lower = ColorExtensions.ARGBtoINT(255, 0, 0, 0);
        int upper = ColorExtensions.ARGBtoINT(255, 255, 255, 255);

        int x;
        for (int y = 0, i = 0; y < height; ++y)
            for (x = 0; x < width; ++x)
            {
                // level is compared on the same scale as GetPixelL. Pixels below it become black
                // and all others white.
                if (srcbmp.GetPixelL(x, y) < level)
                    SetPixelINT(i, lower);
                else
                    SetPixelINT(i, upper);

                ++i;
            }
    }

    public void PSOIPosterizeUniform(PSBitmap srcbmp, double level)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        // Build posterization function
        int[] t = new int[256];
        double t1 = level;
        // The step size is bounded to 1-128, and each input is replaced by the centre of its step.
        // Example: level 64 maps 100 to 64 + 32 = 96. A step of 1 leaves every value unchanged.
        t1 = t1.Bound(1, 128);
        double t2 = t1 / 2.0;
        for (int i = 0; i < 256; ++i)
        {
            double index = Math.Floor(Convert.ToDouble(i) / t1);
            t[i] = Convert.ToInt32(Math.Floor(index * t1 + t2));
        }

        // Apply posterization for each pixel
        Color di;
        int xi;
        for (int y = 0, i = 0; y < height; ++y)
            for (xi = 0; xi < width; ++xi)
            {
                di = srcbmp.GetPixelRGB(xi, y);
                // Alpha is kept: only the colour channels are posterized.
                SetPixelARGB(i, di.A, t[di.R], t[di.G], t[di.B]);
                ++i;
            }
    }

    /// <summary>
    /// Shift the color planes of the image until the mid-level of rgb (127, 127, 127)
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="redv1">The lower red level</param>
    /// <param name="redv2">The upper red level</param>
    /// <param name="greenv1">The lower green level</param>
    /// <param name="greenv2">The upper green level</param>
    /// <param name="bluev1">The lower blue level</param>
    /// <param name="bluev2">The upper blue level</param>
    public void PSOIShiftRGB(PSBitmap srcbmp, double redv1, double redv2, double greenv1, double greenv2, double bluev1, double bluev2)
    {
        // Determine the 3 color level transforms
        byte[] rt = GetLinearLevelsType2(redv1, redv2);
        // Each lower level must be below its upper level and both must lie in [0, 1], or the table
        // is null.
        byte[] gt = GetLinearLevelsType2(greenv1, greenv2);
        byte[] bt = GetLinearLevelsType2(bluev1, bluev2);

        // Transform the RGB values of each channel
        PSOITransformRGBLevels(srcbmp, rt, gt, bt);
    }

    /// <summary>
    /// Auto level.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    public void PSOIAutoLevel(PSBitmap srcbmp)
    {
        // Get source size
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        // Find normalized histograms
        byte[] nr;
        byte[] ng;
        byte[] nb;
        // The normalization uses the source's cumulative histograms, which are cached, so they
        // must reflect the source's current pixels.
        this.NormalizeHistogramFullRangeRGB(out nr, out ng, out nb, srcbmp.HistoCHR, srcbmp.HistoCHG, srcbmp.HistoCHB);

        // Interate throw the rows
        int x;
        int r, g, b, w;
        for (int y = 0, i = 0; y < height; ++y)
            for (x = 0; x < width; ++x)
            {
                // Get each canal value
                w = src[i];
                r = (w >> 16) & 255;
                g = (w >> 8) & 255;
                b = (w) & 255;

                r = nr[r];
                g = ng[g];
                b = nb[b];

                // Apply normalizations and set values
                dst[i] = (255 << 24) | (r << 16) | (g << 8) | b;

                ++i;
            }
    }

    /// <summary>
    /// Add a certain color to the bitmap, with a certain density
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="colorrgb">The color to add</param>
    /// <param name="density">The density factor ([0.0; 1.0])</param>
    public void PSOIAddPlainColor(PSBitmap srcbmp, Color colorrgb, double density)
    {
        // Test bounds
        if (density <= 0.0 || density > 1.0)
        {
            PSOIIdentity(srcbmp);
            return;
        }

        // Only half of the density is used, so density 1 adds half of the colour's value before
        // the brightness rescale.
        double k = density * 0.5;

        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        int x;
        double sr = Convert.ToDouble(colorrgb.R) * k;
        double sg = Convert.ToDouble(colorrgb.G) * k;
        double sb = Convert.ToDouble(colorrgb.B) * k;

        // Iterate throw every image pixels
        for (int y = 0, j = 0; y < height; ++y)
            for (x = 0; x < width; ++x, ++j)
            {
                // Read the pixels values
                int c = src[j];
                double cr = Convert.ToDouble((c >> 16) & 255);
                double cg = Convert.ToDouble((c >> 8) & 255);
                double cb = Convert.ToDouble((c) & 255);

                double pr = cr + sr;
                double pg = cg + sg;
                double pb = cb + sb;

                // The weights 8.2353, 28.235 and 2.7451 are in the ratio 0.21 : 0.72 : 0.07, a
                // luma weighting. sum is the pixel's weighted brightness before the colour is
                // added.
                double sum = 8.2353 * cr + 28.235 * cg + 2.7451 * cb;
                double divider;
                int dest;

                // A black pixel has no brightness to preserve, so it stays opaque black.
                if (sum == 0)
                {
                    dest = (255 << 24);
                }
                else
                {
                    double sum_2 = 8.2353 * pr + 28.235 * pg + 2.7451 * pb;
                    // Rescaling by sum / sum_2 restores the original weighted brightness, so the
                    // added colour changes hue but not lightness.
                    divider = sum / sum_2;
                    int di = Convert.ToInt32(pr * divider).Bound(0, 255);
                    int dg = Convert.ToInt32(pg * divider).Bound(0, 255);
                    int db = Convert.ToInt32(pb * divider).Bound(0, 255);
                    dest = (255 << 24) | (di << 16) | (dg << 8) | (db);
                }

                dst[j] = dest;
            }
    }

    /// <summary>
    /// Adjust the image hue, saturation between a minimum and maximum level
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="shiftHue">The hue shift.</param>
    /// <param name="minSat">The minimum saturation level after the normalization ([0.0; 1.0])</param>
    /// <param name="maxSat">The maximum saturation level after the normalization ([0.0; 1.0])</param>
    public void PSOIPolaroidHSL(PSBitmap srcbmp, double shiftHue, double minSat, double maxSat)
    {
        PSOIPolaroidHSL_WithMatrix(srcbmp, shiftHue, minSat, maxSat);
    }

    public void PSOIPolaroidHSL_WithMatrix(PSBitmap srcbmp, double shiftHue, double minSat, double maxSat)
    {
        int s1 = 1;
        int msat = Convert.ToInt32(maxSat * 512.0);

        double[] chs = srcbmp.HistoCHS;
        int wn = Enumerable.Count(chs);
        int last = wn - 1;
        double wf = chs[last];
        int i;
        int satt = wn;
        // The same 99% search as in PSOINormSaturation_WithMatrix. An empty image leaves satt at 0
        // through the zero-total case, and the divisor then becomes 1.
        for (i = 0; i < wn; i++)
            if (chs[i] >= 0.99 * wf)
            {
                satt = i;
                break;
            }

        s1 = satt;

        MatrixRotateHKeepL m1 = new MatrixRotateHKeepL(shiftHue);

        // Normalize pseudo-saturation
        double satdivider;
        if (s1 <= 0)
            satdivider = 1;
        else
            satdivider = Convert.ToDouble(msat) / Convert.ToDouble(s1) / 0.99;
        MatrixAdjustSat m = new MatrixAdjustSat(satdivider);
        IdentityMatrix I = new IdentityMatrix();
        // The saturation matrix and the hue rotation are combined once into I, so each pixel is
        // transformed by a single matrix pass instead of two.
        I.Multiply(m, m1);
        I.Compute(this, srcbmp);
    }

    public void PSOIPolaroidHSL_Unoptimized(PSBitmap srcbmp, double shiftHue, double minSat, double maxSat)
    {
        int[] normt;
        int minsat = Convert.ToInt32(minSat * 512.0);
        int maxsat = Convert.ToInt32(maxSat * 512.0);
        NormalizeSingleHistogram(out normt, srcbmp.HistoCHS, minsat, maxsat);

        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        ColorHSL cc;
        int w;
        for (int h = 0, j = 0; h < height; ++h)
            for (w = 0; w < width; ++w, ++j)
            {
                cc = ColorExtensions.INTtoHSL(src[j]);
                cc.S = normt[Math.Min(511, Convert.ToInt32(cc.S * 512.0))] / 512.0;
                cc.H += shiftHue;
                // Only a single wrap is applied, so shiftHue must be below 360.
                if (cc.H >= 360.0) cc.H -= 360.0;
                dst[j] = ColorExtensions.HSLtoINT(cc);
            }
    }

    /// <summary>
    /// Negates all image colors (creates the counter-example of the image).
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    public void PSOINegateColors(PSBitmap srcbmp)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        Color rgb;
        int r, g, b;
        int x;
        for (int y = 0, i = 0; y < height; ++y)
            for (x = 0; x < width; ++x)
            {
                rgb = srcbmp.GetPixelRGB(x, y);
                r = 255 - rgb.R;
                g = 255 - rgb.G;
                b = 255 - rgb.B;
                SetPixelARGB(i, 255, r, g, b);

                ++i;
            }
    }

    /// <summary>
    /// Shift the color planes of the image to add light
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="redshift">The red shift ([-1.0; 1.0])</param>
    /// <param name="greenshift">The green shift ([-1.0; 1.0])</param>
    /// <param name="blueshift">The blue shift ([-1.0; 1.0])</param>
    public void PSOIAddRGB(PSBitmap srcbmp, double redshift, double greenshift, double blueshift)
    {
        PSOIAddRGB_VB(srcbmp, redshift, greenshift, blueshift);
    }

    /// <summary>
    /// Shift the color planes of the image to add light
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="redshift">The red shift ([-1.0; 1.0])</param>
    /// <param name="greenshift">The green shift ([-1.0; 1.0])</param>
    /// <param name="blueshift">The blue shift ([-1.0; 1.0])</param>
    public void PSOIAddRGB_VA(PSBitmap srcbmp, double redshift, double greenshift, double blueshift)
    {
        // Determine the 3 color level transforms
        byte[] rt;
        // A negative shift raises the black point and a positive one lowers the white point.
        // Example: -0.3 uses Type2(0.3, 1.0). A shift of exactly ±1 makes both levels equal, and
        // Type2 returns null.
        if (redshift < 0.0) rt = GetLinearLevelsType2(-redshift, 1.0);
        else rt = GetLinearLevelsType2(0.0, 1.0 - redshift);

        byte[] gt;
        if (greenshift < 0.0) gt = GetLinearLevelsType2(-greenshift, 1.0);
        else gt = GetLinearLevelsType2(0.0, 1.0 - greenshift);

        byte[] bt;
        if (blueshift < 0.0) bt = GetLinearLevelsType2(-blueshift, 1.0);
        else bt = GetLinearLevelsType2(0.0, 1.0 - blueshift);

        // Transform the RGB values of each channel
        PSOITransformRGBLevels(srcbmp, rt, gt, bt);
    }

    /// <summary>
    /// Shift the color planes of the image to add light
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="redshift">The red shift ([-1.0; 1.0])</param>
    /// <param name="greenshift">The green shift ([-1.0; 1.0])</param>
    /// <param name="blueshift">The blue shift ([-1.0; 1.0])</param>
    public void PSOIAddRGB_VB(PSBitmap srcbmp, double redshift, double greenshift, double blueshift)
    {
        // Determine the 3 color level transforms
        byte[] rt = GetLinearLevelsType1(redshift);
        // Each level must lie in [-1, 1]. Outside that range Type1 returns null.
        byte[] gt = GetLinearLevelsType1(greenshift);
        byte[] bt = GetLinearLevelsType1(blueshift);

        // Transform the RGB values of each channel
        PSOITransformRGBLevels(srcbmp, rt, gt, bt);
    }

    /// <summary>
    /// Colorize the source image with the given hue and saturation.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="hue">The colorization hue ([0; 360])</param>
    /// <param name="saturation">The colorization saturation</param>
    public void PSOIColorize(PSBitmap srcbmp, double hue, double saturation)
    {
        PSOIColorize_Optimized2(srcbmp, hue, saturation);
    }

    /// <summary>
    /// Colorize the source image with the given hue and saturation.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="hue">The colorization hue ([0; 360])</param>
    /// <param name="saturation">The colorization saturation ([0; 100])</param>
    private void PSOIColorize_Unoptimized(PSBitmap srcbmp, double hue, double saturation)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        if (hue >= 360) hue -= 360;
        ColorHSL inter = new ColorHSL(hue, saturation / 100, 1);

        int x;
        for (int y = 0, j = 0; y < height; ++y)
            for (x = 0; x < width; ++x)
            {
                inter.L = srcbmp.GetPixelL(x, y);
                // Each pixel keeps the target hue and saturation. Only its lightness comes from
                // the source, with saturation given as a percentage.
                SetPixelRGB(j, ColorExtensions.HSLtoRGB(inter));

                ++j;
            }
    }

    /// <summary>
    /// Colorize the source image with the given hue and saturation.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="hue">The colorization hue ([0; 360])</param>
    /// <param name="saturation">The colorization saturation ([0.0; 1.0])</param>
    private void PSOIColorize_Optimized1(PSBitmap srcbmp, double hue, double saturation)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        int j;

        // Intermediate colors
        double fH = hue;
        double fS = saturation;
        double fL = 1;
        double hue360 = fH / 60;

        double c, x;
        double xcoeff = (1.0 - Math.Abs(hue360 % 2.0 - 1.0));

        // Iterate throw every pixel
        j = 0;
        for (int y = 0; y < height; ++y)
            for (int xi = 0; xi < width; ++xi)
            {
                fL = srcbmp.GetPixelL(xi, y);
                if (fL <= 0.5)
                {
                    c = 2.0 * fL * fS;
                }
                else
                {
                    c = (2.0 - 2.0 * fL) * fS;
                }
                x = c * xcoeff;

                double fD = fL - 0.5 * c;

                byte rgbb = Convert.ToByte(255.0 * (fD));
                byte rgbr = Convert.ToByte(255.0 * (c + fD));
                byte rgbg = Convert.ToByte(255.0 * (x + fD));

                if (hue360 < 1.0)
                    dst[j] = (255 << 24) | (rgbr << 16) | (rgbg << 8) | rgbb;
                else if (hue360 < 2.0)
                    dst[j] = (255 << 24) | (rgbg << 16) | (rgbr << 8) | rgbb;
                else if (hue360 < 3.0)
                    dst[j] = (255 << 24) | (rgbb << 16) | (rgbr << 8) | rgbg;
                else if (hue360 < 4.0)
                    dst[j] = (255 << 24) | (rgbb << 16) | (rgbg << 8) | rgbr;
                else if (hue360 < 5.0)
                    dst[j] = (255 << 24) | (rgbg << 16) | (rgbb << 8) | rgbr;
                else if (hue360 < 6.0)
                    dst[j] = (255 << 24) | (rgbr << 16) | (rgbb << 8) | rgbg;
                else
                    dst[j] = (255 << 24) | (rgbb << 16) | (rgbb << 8) | rgbb;

                ++j;
            }
    }

    /// <summary>
    /// Colorize the source image with the given hue and saturation, using a lookup table
    /// indexed by the sum of the maximum and minimum color components of each pixel.
    /// </summary>
    /// <param name="srcbmp">The source bitmap PSBitmap object</param>
    /// <param name="hue">The colorization hue ([0; 360])</param>
    /// <param name="saturation">The colorization saturation ([0.0; 1.0])</param>
    private void PSOIColorize_Optimized2(PSBitmap srcbmp, double hue, double saturation)
    {
        int width = srcbmp.wbmp.PixelWidth;
        int height = srcbmp.wbmp.PixelHeight;
        int[] src = srcbmp.wbmp.Pixels;
        int[] dst = this.wbmp.Pixels;

        int i, j, k;

        // Intermediate colors
        double fH = hue;
        double fS = saturation;
        double fL = 1;
        double hue360 = fH / 60;

        double c, x;
        // xcoeff is the standard HSL-to-RGB factor 1 - |(H/60) mod 2 - 1|. The hue is fixed for
        // the whole call, so it is computed once and only chroma varies per entry.
        double xcoeff = (1.0 - Math.Abs(hue360 % 2.0 - 1.0));

        // The table is indexed by max + min of a pixel's RGB components, which runs from 0 to 510.
        // That sum is twice the HSL lightness in 0-255 units, so each entry holds the colour for
        // one lightness step. Index 511 is never read; the Math.Min below only keeps its lightness
        // at 1.
        int[] interpolator = new int[512];
        for (i = 0; i < 512; ++i)
        {
            // i / 510 is the HSL lightness (max + min) / 2 / 255. Example: a pixel with max 200
            // and min 100 reads entry 300, whose lightness is 300 / 510 ≈ 0.588.
            fL = Math.Min(Convert.ToDouble(i) / 510.0, 1.0);
            if (fL <= 0.5)
            {
                c = 2.0 * fL * fS;
            }
            else
            {
                c = (2.0 - 2.0 * fL) * fS;
            }
            x = c * xcoeff;

            double fD = fL - 0.5 * c;

            byte rgbb = Convert.ToByte(255.0 * (fD));
            byte rgbr = Convert.ToByte(255.0 * (c + fD));
            byte rgbg = Convert.ToByte(255.0 * (x + fD));

            // Each 60-degree sextant of the hue puts chroma + m, X + m and m into a different
            // channel order. This chain reproduces that permutation, and a hue of 360 or more
            // falls through to the grey entry.
            if (hue360 < 1.0)
                interpolator[i] = (255 << 24) | (rgbr << 16) | (rgbg << 8) | rgbb;
            else if (hue360 < 2.0)
                interpolator[i] = (255 << 24) | (rgbg << 16) | (rgbr << 8) | rgbb;
            else if (hue360 < 3.0)
                interpolator[i] = (255 << 24) | (rgbb << 16) | (rgbr << 8) | rgbg;
            else if (hue360 < 4.0)
                interpolator[i] = (255 << 24) | (rgbb << 16) | (rgbg << 8) | rgbr;
            else if (hue360 < 5.0)
                interpolator[i] = (255 << 24) | (rgbg << 16) | (rgbb << 8) | rgbr;
            else if (hue360 < 6.0)
                interpolator[i] = (255 << 24) | (rgbr << 16) | (rgbb << 8) | rgbg;
            else
                interpolator[i] = (255 << 24) | (rgbb << 16) | (rgbb << 8) | rgbb;
        }

        // Iterate throw every pixel
        j = 0;
        k = 0;
        for (int y = 0; y < height; ++y)
            for (int xi = 0; xi < width; ++xi)
            {
                int pixel = src[k];
                int pr = (pixel >> 16) & 255;
                int pg = (pixel >> 8) & 255;
                int pb = (pixel) & 255;

                int maxp = Math.Max(Math.Max(pr, pg), pb);
                int minp = Math.Min(Math.Min(pr, pg), pb);
                int sump = maxp + minp;

                // sump is at most 255 + 255 = 510, so it always indexes inside the 512-entry
                // table.
                dst[j] = interpolator[sump];

                ++j;
                ++k;
            }
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public PSBitmap()
    {
        // With no bitmap, PixelWidth and PixelHeight return 0 and the histogram getters skip their
        // computation.
        this.wbmp = null;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="source">A BitmapSource that is used to generate the WriteableBitmap</param>
    public PSBitmap(BitmapSource source)
    {
        // Pixels are copied from the source, so later edits do not affect it.
        this.wbmp = new WriteableBitmap(source);
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public PSBitmap(int pixelWidth, int pixelHeight)
    {
        this.wbmp = new WriteableBitmap(pixelWidth, pixelHeight);
    }

    /// <summary>
    /// Gets the width of the bitmap in pixels.
    /// </summary>
    public int PixelWidth
    {
        get
        {
            if (this.wbmp == null) return 0;
            return this.wbmp.PixelWidth;
        }
    }

    /// <summary>
    /// Gets the height of the bitmap in pixels.
    /// </summary>
    public int PixelHeight
    {
        get
        {
            if (this.wbmp == null) return 0;
            return this.wbmp.PixelHeight;
        }
    }
}
