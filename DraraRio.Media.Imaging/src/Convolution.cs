/*
 * Applies a square integer kernel to a source bitmap and writes the weighted, normalised result
 * into a destination bitmap as packed pixels. Assigning Kernel validates the matrix and derives
 * the diameter, radius and divisor that every compute method reads, so a kernel has to be set,
 * normally through the constructor taking one, before Compute runs. Compute picks a hand-unrolled
 * sliding-window path for 3x3 and 5x5 kernels and a general nested-loop path for other sizes. Each
 * channel sum is divided by the kernel total and converted to a byte, and convolved pixels get
 * alpha 255.
 */
using System;

using System.Windows;

using DraraRio.Math;

namespace DraraRio.Media.Imaging
{
    #region Convolution

    /// <summary>
    /// Declares no abstract members; a subclass only has to pass a kernel to the base constructor.
    /// </summary>
    public abstract class Convolution
    {

        /// <summary>
        /// Holds the matrix that was assigned, not a copy. It is indexed as kernel[kx, ky], with
        /// the first index stepping along x, so a non-symmetric literal is applied transposed
        /// relative to how its rows read.
        /// </summary>
        private int[,] kernel;
        /// <summary>
        /// Side length. It is 0 until a kernel is assigned, and that value sends Compute to the NxN
        /// path.
        /// </summary>
        private int diameter;
        /// <summary>
        /// Half the diameter rounded down, e.g. 5 &gt;&gt; 1 = 2. It is also the width of the
        /// border that the general paths leave unwritten.
        /// </summary>
        private int radius;
        /// <summary>
        /// Setting the kernel recomputes diameter, radius and norm together, so those fields always
        /// match the stored matrix.
        /// </summary>
        public int[,] Kernel
        {
            get { return this.kernel; }
            set {
                int sz = value.GetLength(0);
                // Rejects non-square, even or out-of-range sizes. A 4x4 or 3x5 matrix throws
                // before any field is touched, so the previous kernel stays in effect.
                if ((sz != value.GetLength(1)) || (sz < 3) || (sz > 99) || ((sz % 2) == 0))
                    throw new ArgumentException("Invalid kernel size");

                this.kernel = value;
                this.diameter = sz;
                this.radius = this.diameter >> 1;

                // The divisor is the sum of all weights, e.g. 8 for the 0/1/4 cross. A uniform
                // channel of 200 then gives 1600 / 8 = 200, unchanged.
                this.norm = 0;
                for (int i=0; i<sz; i++)
                    for (int j=0; j<sz; j++)
                        this.norm += this.kernel[i, j];
                // norm is an integer, so this test is simply norm == 0. A zero-sum kernel then
                // divides by 1 and keeps its raw weighted sums. A negative total stays negative
                // and flips the sign of every quotient.
                if (System.Math.Abs(this.norm) <= 0.000001) this.norm = 1;
            }
        }

        /// <summary>
        /// Starts at 1, so the divisor is non-zero even before any kernel is assigned.
        /// </summary>
        private int norm = 1;

        /// <summary>
        /// Leaves no kernel. With diameter 0, Compute takes the NxN path, whose loops then visit
        /// every pixel with an empty window, so every sum is zero.
        /// </summary>
        public Convolution()
        {
            this.kernel = null;
            this.diameter = 0;
            this.radius = 0;
            this.norm = 1;
        }

        /// <summary>
        /// Goes through the Kernel setter, so the same validation and normalisation apply.
        /// </summary>
        public Convolution(int[,] kernel)
        {
            this.Kernel = kernel;
        }

        /// <summary>
        /// Chooses by diameter alone. The 3x3 and 5x5 paths end by copying every unconvolved pixel
        /// from src, while the NxN path leaves a radius-wide border of dst as it was.
        /// </summary>
        public void Compute(PSBitmap dstbmp, PSBitmap srcbmp)
        {
            if (this.diameter == 3)
                Compute_Optimized_3x3(dstbmp, srcbmp);
            else if (this.diameter == 5)
                Compute_Optimized_5x5(dstbmp, srcbmp);
            else
                Compute_Optimized_NxN(dstbmp, srcbmp);
        }

        /// <summary>
        /// Reference implementation through the bitmap's per-pixel accessors rather than the raw
        /// Pixels array; Compute never calls it. Centres run from radius to h-radius-1 and
        /// w-radius-1, so every window lies inside the image.
        /// </summary>
        public void Compute_Unoptimized_NxN(PSBitmap dstbmp, PSBitmap srcbmp)
        {
            var w = srcbmp.wbmp.PixelWidth;
            var h = srcbmp.wbmp.PixelHeight;

            for (var y = this.radius; y < (h - this.radius); y++)
            {
                for (var x = this.radius; x < (w - this.radius); x++)
                {
                    int ar = 0, ag = 0, ab = 0;

                    // cx and cy walk the window from its top-left corner. cy restarts for each
                    // kernel column, so the inner loop runs down one column at a time.
                    int cx = (x - radius);
                    for (int kx = 0; kx < this.diameter; kx++)
                    {
                        int cy = (y - radius);
                        for (int ky = 0; ky < this.diameter; ky++)
                        {
                            // kx is the horizontal offset, matching the first kernel index.
                            var kcur = this.kernel[kx, ky];
                            var srccol = srcbmp.GetPixelRGB(cx, cy);

                            ar += kcur * srccol.R;
                            ag += kcur * srccol.G;
                            ab += kcur * srccol.B;

                            cy++;
                        }
                        cx++;
                    }

                    // Integer division truncates toward zero, e.g. 1003 / 8 = 125. Convert.ToByte
                    // throws outside 0..255, so Bound with those limits has to keep the quotient
                    // in range, including negative sums from kernels with negative weights.
                    byte xr = Convert.ToByte(MathExtensions.Bound((ar / this.norm), 0, 255));
                    byte xg = Convert.ToByte(MathExtensions.Bound((ag / this.norm), 0, 255));
                    byte xb = Convert.ToByte(MathExtensions.Bound((ab / this.norm), 0, 255));

                    // Alpha is written as 255 whatever the source alpha was.
                    dstbmp.SetPixelARGB(x, y, 255, xr, xg, xb);
                }
            }
        }

        /// <summary>
        /// Uses the same traversal as the unoptimized version but reads and writes the packed int
        /// arrays directly. Both arrays are indexed with the source width, so dst must have the
        /// same width as src and at least as many pixels. Pixels within radius of an edge are not
        /// written.
        /// </summary>
        public void Compute_Optimized_NxN(PSBitmap dstbmp, PSBitmap srcbmp)
        {
            var w = srcbmp.wbmp.PixelWidth;
            var h = srcbmp.wbmp.PixelHeight;
            var src = srcbmp.wbmp.Pixels;
            // If src and dst were the same array, each window would read neighbours above and to
            // the left that this pass had already overwritten.
            var dst = dstbmp.wbmp.Pixels;

            for (var y = this.radius; y < (h - this.radius); y++)
            {
                for (var x = this.radius; x < (w - this.radius); x++)                
                {
                    int ar = 0, ag = 0, ab = 0;

                    int cx = (x - radius);
                    for (int kx = 0; kx < this.diameter; kx++)
                    {
                        int cy = (y - radius);
                        for (int ky = 0; ky < this.diameter; ky++)
                        {
                            var kcur = this.kernel[kx, ky];

                            // Row-major packed pixel: the masks take bits 16-23, 8-15 and 0-7 as
                            // red, green and blue, and alpha is ignored. Masking before the shift
                            // keeps a negative int, with alpha of 128 or more, from sign-extending
                            // into the channel.
                            var color = src[cy * w + cx];
                            var r = (color & 0x00ff0000) >> 16;
                            var g = (color & 0x0000ff00) >> 8;
                            var b = (color & 0x000000ff);

                            ar += kcur * r;
                            ag += kcur * g;
                            ab += kcur * b;

                            cy++;
                        }
                        cx++;
                    }

                    // Same truncating division and byte conversion as the unoptimized path.
                    byte xr = Convert.ToByte(MathExtensions.Bound((ar / this.norm), 0, 255));
                    byte xg = Convert.ToByte(MathExtensions.Bound((ag / this.norm), 0, 255));
                    byte xb = Convert.ToByte(MathExtensions.Bound((ab / this.norm), 0, 255));

                    // Channels are repacked with alpha forced to 0xff.
                    dst[y * w + x] = (int)(0xff000000 + (xr << 16) + (xg << 8) + xb);
                }
            }
        }

        /// <summary>
        /// Specialised 3x3 path. The nine weights are hoisted into locals, and a 3x3 window of
        /// channel values slides rightward along each row, so each step reads three new pixels
        /// instead of nine. As in the NxN path, dst is indexed with the source width.
        /// </summary>
        public void Compute_Optimized_3x3(PSBitmap dstbmp, PSBitmap srcbmp)
        {
            var w = srcbmp.wbmp.PixelWidth;
            var h = srcbmp.wbmp.PixelHeight;
            var src = srcbmp.wbmp.Pixels;
            var dst = dstbmp.wbmp.Pixels;

            // kNM holds kernel[N, M], with N the column offset and M the row offset. This matches
            // cNM, the sample at column x + N and row y + M.
            var k00 = this.kernel[0, 0];
            var k10 = this.kernel[1, 0];
            var k20 = this.kernel[2, 0];
            var k01 = this.kernel[0, 1];
            var k11 = this.kernel[1, 1];
            var k21 = this.kernel[2, 1];
            var k02 = this.kernel[0, 2];
            var k12 = this.kernel[1, 2];
            var k22 = this.kernel[2, 2];

            // y is the window's top row, not its centre. With y < h - 3, the last window spans
            // rows h-4..h-2, so row h - 1 is never sampled.
            for (var y = 0; y < (h - this.diameter); y++)
            {
                // Each row's first window covers columns 0..2. It is split into per-channel locals
                // so the inner loop only multiplies and adds.
                int c00r = (src[y * w + 0] & 0x00ff0000) >> 16, 
                    c10r = (src[y * w + 1] & 0x00ff0000) >> 16,
                    c20r = (src[y * w + 2] & 0x00ff0000) >> 16,
                    c01r = (src[(y + 1) * w + 0] & 0x00ff0000) >> 16, 
                    c11r = (src[(y + 1) * w + 1] & 0x00ff0000) >> 16,
                    c21r = (src[(y + 1) * w + 2] & 0x00ff0000) >> 16, 
                    c02r = (src[(y + 2) * w + 0] & 0x00ff0000) >> 16, 
                    c12r = (src[(y + 2) * w + 1] & 0x00ff0000) >> 16, 
                    c22r = (src[(y + 2) * w + 2] & 0x00ff0000) >> 16;

                int c00g = (src[y * w + 0] & 0x0000ff00) >> 8,
                    c10g = (src[y * w + 1] & 0x0000ff00) >> 8,
                    c20g = (src[y * w + 2] & 0x0000ff00) >> 8,
                    c01g = (src[(y + 1) * w + 0] & 0x0000ff00) >> 8,
                    c11g = (src[(y + 1) * w + 1] & 0x0000ff00) >> 8,
                    c21g = (src[(y + 1) * w + 2] & 0x0000ff00) >> 8,
                    c02g = (src[(y + 2) * w + 0] & 0x0000ff00) >> 8,
                    c12g = (src[(y + 2) * w + 1] & 0x0000ff00) >> 8,
                    c22g = (src[(y + 2) * w + 2] & 0x0000ff00) >> 8;

                int c00b = (src[y * w + 0] & 0x000000ff),
                    c10b = (src[y * w + 1] & 0x000000ff),
                    c20b = (src[y * w + 2] & 0x000000ff),
                    c01b = (src[(y + 1) * w + 0] & 0x000000ff),
                    c11b = (src[(y + 1) * w + 1] & 0x000000ff),
                    c21b = (src[(y + 1) * w + 2] & 0x000000ff),
                    c02b = (src[(y + 2) * w + 0] & 0x000000ff),
                    c12b = (src[(y + 2) * w + 1] & 0x000000ff),
                    c22b = (src[(y + 2) * w + 2] & 0x000000ff);

                // x is the window's left column. The last window, at x = w - 4, spans columns
                // w-4..w-2, and its slide step reads column w - 1, the last in the row.
                for (var x = 0; x < (w - this.diameter); x++)
                {
                    // Nine multiply-adds per channel; each sample pairs with the weight of the
                    // same column and row offsets.
                    int acr = c00r * k00 + c10r * k10 + c20r * k20
                              + c01r * k01 + c11r * k11 + c21r * k21
                              + c02r * k02 + c12r * k12 + c22r * k22;

                    int acg = c00g * k00 + c10g * k10 + c20g * k20
                              + c01g * k01 + c11g * k11 + c21g * k21
                              + c02g * k02 + c12g * k12 + c22g * k22;

                    int acb = c00b * k00 + c10b * k10 + c20b * k20
                              + c01b * k01 + c11b * k11 + c21b * k21
                              + c02b * k02 + c12b * k12 + c22b * k22;

                    // Same truncating division and byte conversion as the general paths.
                    byte xr = Convert.ToByte(MathExtensions.Bound((acr / this.norm), 0, 255));
                    byte xg = Convert.ToByte(MathExtensions.Bound((acg / this.norm), 0, 255));
                    byte xb = Convert.ToByte(MathExtensions.Bound((acb / this.norm), 0, 255));
                    // Written one row down and one column right of the window's corner, i.e. at
                    // its centre.
                    dst[(y + 1) * w + x + 1] = (int)(0xff000000 | (((int)xr) << 16) | (((int)xg) << 8) | ((int)xb));
                    
                    // Slide the window: each row's values move one place left, and only the
                    // new right-hand sample (column x + 3) is read from src.
                    c00r = c10r;
                    c10r = c20r;
                    c20r = (src[y * w + x + 3] & 0x00ff0000) >> 16;
                    c01r = c11r;
                    c11r = c21r;
                    c21r = (src[(y + 1) * w + x + 3] & 0x00ff0000) >> 16;
                    c02r = c12r;
                    c12r = c22r;
                    c22r = (src[(y + 2) * w + x + 3] & 0x00ff0000) >> 16;

                    c00g = c10g;
                    c10g = c20g;
                    c20g = (src[y * w + x + 3] & 0x0000ff00) >> 8;
                    c01g = c11g;
                    c11g = c21g;
                    c21g = (src[(y + 1) * w + x + 3] & 0x0000ff00) >> 8;
                    c02g = c12g;
                    c12g = c22g;
                    c22g = (src[(y + 2) * w + x + 3] & 0x0000ff00) >> 8;

                    c00b = c10b;
                    c10b = c20b;
                    c20b = (src[y * w + x + 3] & 0x000000ff);
                    c01b = c11b;
                    c11b = c21b;
                    c21b = (src[(y + 1) * w + x + 3] & 0x000000ff);
                    c02b = c12b;
                    c12b = c22b;
                    c22b = (src[(y + 2) * w + x + 3] & 0x000000ff);                    
                }
            }

            // The loop above writes only rows 1..h-3 and columns 1..w-3 (the window's centre).
            // Rows 0, h-2 and h-1 and columns 0, w-2 and w-1 are copied from src, so afterwards
            // every dst pixel has been set.
            for (var x = 0; x < w; x++)
            {
                // Border rows keep their source alpha, unlike convolved pixels, which get 255.
                dst[0 * w + x] = src[0 * w + x];
                dst[(h - 2) * w + x] = src[(h - 2) * w + x];
                dst[(h - 1) * w + x] = src[(h - 1) * w + x];
            }

            for (var y = 0; y < h; y++)
            {
                // Columns are copied after rows, so corner pixels are written twice with the same
                // value.
                dst[y * w + 0] = src[y * w + 0];
                dst[y * w + (w - 2)] = src[y * w + (w - 2)];
                dst[y * w + (w - 1)] = src[y * w + (w - 1)];
            }
        }

        /// <summary>
        /// 5x5 version of the 3x3 path. It hoists 25 weights and slides a 5x5 window one column per
        /// step, reading five new pixels each time. dst is again indexed with the source width.
        /// </summary>
        public void Compute_Optimized_5x5(PSBitmap dstbmp, PSBitmap srcbmp)
        {
            var w = srcbmp.wbmp.PixelWidth;
            var h = srcbmp.wbmp.PixelHeight;
            var src = srcbmp.wbmp.Pixels;
            var dst = dstbmp.wbmp.Pixels;

            // Same kNM naming as the 3x3 path: N is the column offset and M the row offset.
            var k00 = this.kernel[0, 0];
            var k10 = this.kernel[1, 0];
            var k20 = this.kernel[2, 0];
            var k30 = this.kernel[3, 0];
            var k40 = this.kernel[4, 0];

            var k01 = this.kernel[0, 1];
            var k11 = this.kernel[1, 1];
            var k21 = this.kernel[2, 1];
            var k31 = this.kernel[3, 1];
            var k41 = this.kernel[4, 1];

            var k02 = this.kernel[0, 2];
            var k12 = this.kernel[1, 2];
            var k22 = this.kernel[2, 2];
            var k32 = this.kernel[3, 2];
            var k42 = this.kernel[4, 2];

            var k03 = this.kernel[0, 3];
            var k13 = this.kernel[1, 3];
            var k23 = this.kernel[2, 3];
            var k33 = this.kernel[3, 3];
            var k43 = this.kernel[4, 3];

            var k04 = this.kernel[0, 4];
            var k14 = this.kernel[1, 4];
            var k24 = this.kernel[2, 4];
            var k34 = this.kernel[3, 4];
            var k44 = this.kernel[4, 4];

            // Top row of the window. With y < h - 5, the last window spans rows h-6..h-2, so row h
            // - 1 is never sampled.
            for (var y = 0; y < (h - this.diameter); y++)
            {
                // The packed pixels of each row's first window, columns 0..4, are read once and
                // then split into channels below.
                var c00 = src[y * w + 0];
                var c10 = src[y * w + 1];
                var c20 = src[y * w + 2];
                var c30 = src[y * w + 3];
                var c40 = src[y * w + 4];

                var c01 = src[(y+1) * w + 0];
                var c11 = src[(y+1) * w + 1];
                var c21 = src[(y+1) * w + 2];
                var c31 = src[(y+1) * w + 3];
                var c41 = src[(y+1) * w + 4];

                var c02 = src[(y+2) * w + 0];
                var c12 = src[(y+2) * w + 1];
                var c22 = src[(y+2) * w + 2];
                var c32 = src[(y+2) * w + 3];
                var c42 = src[(y+2) * w + 4];

                var c03 = src[(y + 3) * w + 0];
                var c13 = src[(y + 3) * w + 1];
                var c23 = src[(y + 3) * w + 2];
                var c33 = src[(y + 3) * w + 3];
                var c43 = src[(y + 3) * w + 4];

                var c04 = src[(y + 4) * w + 0];
                var c14 = src[(y + 4) * w + 1];
                var c24 = src[(y + 4) * w + 2];
                var c34 = src[(y + 4) * w + 3];
                var c44 = src[(y + 4) * w + 4];

                // Masking before shifting keeps a set alpha sign bit out of the red value.
                int c00r = (c00 & 0x00ff0000) >> 16, 
                    c10r = (c10 & 0x00ff0000) >> 16,
                    c20r = (c20 & 0x00ff0000) >> 16,
                    c30r = (c30 & 0x00ff0000) >> 16,
                    c40r = (c40 & 0x00ff0000) >> 16,

                    c01r = (c01 & 0x00ff0000) >> 16, 
                    c11r = (c11 & 0x00ff0000) >> 16,
                    c21r = (c21 & 0x00ff0000) >> 16, 
                    c31r = (c31 & 0x00ff0000) >> 16,
                    c41r = (c41 & 0x00ff0000) >> 16,
                    
                    c02r = (c02 & 0x00ff0000) >> 16, 
                    c12r = (c12 & 0x00ff0000) >> 16, 
                    c22r = (c22 & 0x00ff0000) >> 16, 
                    c32r = (c32 & 0x00ff0000) >> 16,
                    c42r = (c42 & 0x00ff0000) >> 16,
                    
                    c03r = (c03 & 0x00ff0000) >> 16, 
                    c13r = (c13 & 0x00ff0000) >> 16, 
                    c23r = (c23 & 0x00ff0000) >> 16, 
                    c33r = (c33 & 0x00ff0000) >> 16,
                    c43r = (c43 & 0x00ff0000) >> 16,

                    c04r = (c04 & 0x00ff0000) >> 16, 
                    c14r = (c14 & 0x00ff0000) >> 16, 
                    c24r = (c24 & 0x00ff0000) >> 16, 
                    c34r = (c34 & 0x00ff0000) >> 16,
                    c44r = (c44 & 0x00ff0000) >> 16;

                int c00g = (c00 & 0x0000ff00) >> 8,
                    c10g = (c10 & 0x0000ff00) >> 8,
                    c20g = (c20 & 0x0000ff00) >> 8,
                    c30g = (c30 & 0x0000ff00) >> 8,
                    c40g = (c40 & 0x0000ff00) >> 8,

                    c01g = (c01 & 0x0000ff00) >> 8,
                    c11g = (c11 & 0x0000ff00) >> 8,
                    c21g = (c21 & 0x0000ff00) >> 8,
                    c31g = (c31 & 0x0000ff00) >> 8,
                    c41g = (c41 & 0x0000ff00) >> 8,

                    c02g = (c02 & 0x0000ff00) >> 8,
                    c12g = (c12 & 0x0000ff00) >> 8,
                    c22g = (c22 & 0x0000ff00) >> 8,
                    c32g = (c32 & 0x0000ff00) >> 8,
                    c42g = (c42 & 0x0000ff00) >> 8,

                    c03g = (c03 & 0x0000ff00) >> 8,
                    c13g = (c13 & 0x0000ff00) >> 8,
                    c23g = (c23 & 0x0000ff00) >> 8,
                    c33g = (c33 & 0x0000ff00) >> 8,
                    c43g = (c43 & 0x0000ff00) >> 8,

                    c04g = (c04 & 0x0000ff00) >> 8,
                    c14g = (c14 & 0x0000ff00) >> 8,
                    c24g = (c24 & 0x0000ff00) >> 8,
                    c34g = (c34 & 0x0000ff00) >> 8,
                    c44g = (c44 & 0x0000ff00) >> 8;

                int c00b = (c00 & 0x000000ff),
                    c10b = (c10 & 0x000000ff),
                    c20b = (c20 & 0x000000ff),
                    c30b = (c30 & 0x000000ff),
                    c40b = (c40 & 0x000000ff),

                    c01b = (c01 & 0x000000ff),
                    c11b = (c11 & 0x000000ff),
                    c21b = (c21 & 0x000000ff),
                    c31b = (c31 & 0x000000ff),
                    c41b = (c41 & 0x000000ff),

                    c02b = (c02 & 0x000000ff),
                    c12b = (c12 & 0x000000ff),
                    c22b = (c22 & 0x000000ff),
                    c32b = (c32 & 0x000000ff),
                    c42b = (c42 & 0x000000ff),

                    c03b = (c03 & 0x000000ff),
                    c13b = (c13 & 0x000000ff),
                    c23b = (c23 & 0x000000ff),
                    c33b = (c33 & 0x000000ff),
                    c43b = (c43 & 0x000000ff),

                    c04b = (c04 & 0x000000ff),
                    c14b = (c14 & 0x000000ff),
                    c24b = (c24 & 0x000000ff),
                    c34b = (c34 & 0x000000ff),
                    c44b = (c44 & 0x000000ff);

                // The last window, at x = w - 6, covers columns w-6..w-2, and its slide step reads
                // column w - 1.
                for (var x = 0; x < (w - this.diameter); x++)
                {
                    // Weighted sums over all 25 samples, each cNM multiplied by the kNM with the
                    // same offsets.
                    int acr = c00r * k00 + c10r * k10 + c20r * k20 + c30r * k30 + c40r * k40
                              + c01r * k01 + c11r * k11 + c21r * k21 + c31r * k31 + c41r * k41
                              + c02r * k02 + c12r * k12 + c22r * k22 + c32r * k32 + c42r * k42
                              + c03r * k03 + c13r * k13 + c23r * k23 + c33r * k33 + c43r * k43
                              + c04r * k04 + c14r * k14 + c24r * k24 + c34r * k34 + c44r * k44;

                    int acg = c00g * k00 + c10g * k10 + c20g * k20 + c30g * k30 + c40g * k40
                              + c01g * k01 + c11g * k11 + c21g * k21 + c31g * k31 + c41g * k41
                              + c02g * k02 + c12g * k12 + c22g * k22 + c32g * k32 + c42g * k42
                              + c03g * k03 + c13g * k13 + c23g * k23 + c33g * k33 + c43g * k43
                              + c04g * k04 + c14g * k14 + c24g * k24 + c34g * k34 + c44g * k44;
                    
                    int acb = c00b * k00 + c10b * k10 + c20b * k20 + c30b * k30 + c40b * k40
                              + c01b * k01 + c11b * k11 + c21b * k21 + c31b * k31 + c41b * k41
                              + c02b * k02 + c12b * k12 + c22b * k22 + c32b * k32 + c42b * k42
                              + c03b * k03 + c13b * k13 + c23b * k23 + c33b * k33 + c43b * k43
                              + c04b * k04 + c14b * k14 + c24b * k24 + c34b * k34 + c44b * k44;

                    // Truncating division by the kernel total, e.g. 74 for the Blur5x6 weights: a
                    // uniform channel of 100 gives 7400 / 74 = 100.
                    byte xr = Convert.ToByte(MathExtensions.Bound((acr / this.norm), 0, 255));
                    byte xg = Convert.ToByte(MathExtensions.Bound((acg / this.norm), 0, 255));
                    byte xb = Convert.ToByte(MathExtensions.Bound((acb / this.norm), 0, 255));

                    // Stored at the window's centre, row y + 2 and column x + 2, so this loop fills
                    // rows 2..h-4 and columns 2..w-4.
                    dst[(y + 2) * w + x + 2] = (int)(0xff000000 | (((int)xr) << 16) | (((int)xg) << 8) | ((int)xb));

                    // Four values per row move one place left; the fifth, the new right-hand sample
                    // (column x + 5), is read from src.
                    c00r = c10r; c10r = c20r; c20r = c30r; c30r = c40r; c40r = (src[(y + 0) * w + x + 5] & 0x00ff0000) >> 16;
                    c01r = c11r; c11r = c21r; c21r = c31r; c31r = c41r; c41r = (src[(y + 1) * w + x + 5] & 0x00ff0000) >> 16;
                    c02r = c12r; c12r = c22r; c22r = c32r; c32r = c42r; c42r = (src[(y + 2) * w + x + 5] & 0x00ff0000) >> 16;
                    c03r = c13r; c13r = c23r; c23r = c33r; c33r = c43r; c43r = (src[(y + 3) * w + x + 5] & 0x00ff0000) >> 16;
                    c04r = c14r; c14r = c24r; c24r = c34r; c34r = c44r; c44r = (src[(y + 4) * w + x + 5] & 0x00ff0000) >> 16;

                    c00g = c10g; c10g = c20g; c20g = c30g; c30g = c40g; c40g = (src[(y + 0) * w + x + 5] & 0x0000ff00) >> 8;
                    c01g = c11g; c11g = c21g; c21g = c31g; c31g = c41g; c41g = (src[(y + 1) * w + x + 5] & 0x0000ff00) >> 8;
                    c02g = c12g; c12g = c22g; c22g = c32g; c32g = c42g; c42g = (src[(y + 2) * w + x + 5] & 0x0000ff00) >> 8;
                    c03g = c13g; c13g = c23g; c23g = c33g; c33g = c43g; c43g = (src[(y + 3) * w + x + 5] & 0x0000ff00) >> 8;
                    c04g = c14g; c14g = c24g; c24g = c34g; c34g = c44g; c44g = (src[(y + 4) * w + x + 5] & 0x0000ff00) >> 8;

                    c00b = c10b; c10b = c20b; c20b = c30b; c30b = c40b; c40b = (src[(y + 0) * w + x + 5] & 0x000000ff);
                    c01b = c11b; c11b = c21b; c21b = c31b; c31b = c41b; c41b = (src[(y + 1) * w + x + 5] & 0x000000ff);
                    c02b = c12b; c12b = c22b; c22b = c32b; c32b = c42b; c42b = (src[(y + 2) * w + x + 5] & 0x000000ff);
                    c03b = c13b; c13b = c23b; c23b = c33b; c33b = c43b; c43b = (src[(y + 3) * w + x + 5] & 0x000000ff);
                    c04b = c14b; c14b = c24b; c24b = c34b; c34b = c44b; c44b = (src[(y + 4) * w + x + 5] & 0x000000ff);
                }
            }

            // Rows 0, 1 and h-3..h-1 and columns 0, 1 and w-3..w-1 are not written by the loop, so
            // they are copied from src and every dst pixel ends up set.
            for (var x = 0; x < w; x++)
            {
                // Border rows keep their source alpha; only convolved pixels get 255.
                dst[0 * w + x] = src[0 * w + x];
                dst[1 * w + x] = src[1 * w + x];
                dst[(h - 3) * w + x] = src[(h - 3) * w + x];
                dst[(h - 2) * w + x] = src[(h - 2) * w + x];
                dst[(h - 1) * w + x] = src[(h - 1) * w + x];
            }

            for (var y = 0; y < h; y++)
            {
                // Columns are copied after rows, so corner pixels are written by both loops with
                // the same source value.
                dst[y * w + 0] = src[y * w + 0];
                dst[y * w + 1] = src[y * w + 1];
                dst[y * w + (w - 3)] = src[y * w + (w - 3)];
                dst[y * w + (w - 2)] = src[y * w + (w - 2)];
                dst[y * w + (w - 1)] = src[y * w + (w - 1)];
            }
        }

    }

    #endregion

}
