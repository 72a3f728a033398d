using System;
using System.Windows;
using DraraRio.Math;


namespace DraraRio.Media.Imaging
{
    #region PolarDistortion

    /// <summary>
    /// Base for radial warps around (Xc, Yc). Each destination pixel at radius r from the centre
    /// samples the source at radius RadiusTransformInv(r) along the same ray. The base transform
    /// returns r unchanged, so the output equals the input.
    /// </summary>
    public abstract class PolarDistortion
    {
        private int xc;  // x coordinate of the polar center
        private int yc;  // y coordinate of the polar center
        private double zoom;  // zoom magnitude


        public PolarDistortion()
		{
		}

        /// <summary>
        /// Maps a destination radius to the source radius to sample. Overrides must return 0 for 0
        /// so the centre maps onto itself, and must be defined for every radius up to the image
        /// diagonal.
        /// </summary>
        public virtual double RadiusTransformInv(double r2)
        {
            double r1;
            r1 = r2;
            return r1;
        }

        #region Properties

        /// <summary>
        /// Xc and Yc must lie inside the source and destination bitmaps, because every renderer
        /// reads and writes the pixel at (Xc, Yc) directly at the end.
        /// </summary>
        public int Xc
        {
            get { return xc; }
            set { xc = value; }
        }

        public int Yc
        {
            get { return yc; }
            set { yc = value; }
        }

        /// <summary>
        /// Only Compute_QuickAndDirty reads Zoom. Its default is 0, so set it to a nonzero value
        /// before calling that method.
        /// </summary>
        public double Zoom
        {
            get { return zoom; }
            set { zoom = value; }
        }
        #endregion


        #region Rendering

        /// <summary>
        /// Uses the optimized path, which ignores Zoom.
        /// </summary>
        public void Compute(PSBitmap dstbmp, PSBitmap srcbmp)
        {
            Compute_Optimized(dstbmp, srcbmp);
        }

        public void Compute_Unoptimized(PSBitmap dstbmp, PSBitmap srcbmp)
        {
            int width, height;
            int ii, jj; // Row, col index for indexing the pixel array

            int cpixel_src;  // current pixel value

            double cy;  // destination (polar) angle, in the space domain
            double sx, sy;  // source (warped) coordinates, in the space domain
            double x, y;  // relocated (centered) coordinates
            double r1, r2;  // radius in the source and destination images  

            int[] ipixels_src, ipixels_dst;

            // Setup variables
            width = srcbmp.wbmp.PixelWidth;
            height = srcbmp.wbmp.PixelHeight;
            ipixels_src = srcbmp.wbmp.Pixels;
            ipixels_dst = dstbmp.wbmp.Pixels;


            // Loop through the entire range of pixels
            for (jj = 0; jj < height; jj++)
            {
                // Pixel arrays are indexed with the source width, so the destination must have the
                // same dimensions.
                for (ii = 0; ii < width; ii++)
                {

                    // Get cartesian coordinates for destination point
                    // (xc, yc) is the polar center. It's the origin of our coordinate system

                    x = (double)(ii - xc);
                    y = (double)(jj - yc);
                    // Distance of this destination pixel from the polar centre.
                    r2 = System.Math.Sqrt(System.Math.Pow(x, 2.0) + System.Math.Pow(y, 2.0));

                    // Compute corresponding polar angle
                    if (x == 0.0 && y > 0.0) cy = (System.Math.PI / 2.0);
                    else if (x == 0.0 && y < 0.0) cy = (-System.Math.PI / 2.0);
                    else if (x > 0.0) cy = System.Math.Atan(y / x);
                    else if (x < 0.0 && y >= 0.0) cy = System.Math.Atan(y / x) + System.Math.PI;
                    else if (x < 0.0 && y < 0.0) cy = System.Math.Atan(y / x) - System.Math.PI;
                    else cy = 0.0;


                    // Compute colatitude in the source coordinates
                    r1 = RadiusTransformInv(r2);

                    // (1) Fold back transform to source coordinates
                    sx = r1 * System.Math.Cos(cy) + Convert.ToDouble(xc);
                    // sx and sy lie on the same ray from the centre, at radius r1 instead of r2.
                    sy = r1 * System.Math.Sin(cy) + Convert.ToDouble(yc);

                    // Bound the source (distorted) pixels so we don't get internal array bound exceptions
                    sx = MathExtensions.Bound(sx, 0.0, (double)(width - 1));
                    // Clamping repeats the edge pixels for rays that sample outside the image.
                    sy = MathExtensions.Bound(sy, 0.0, (double)(height - 1));

                    // (2) Compute mapping

                    cpixel_src = srcbmp.GetInterpolatedPixelINT(sx, sy);
                    dstbmp.SetPixelINT(ii, jj, cpixel_src);
                }
            }


            // Set the pixel at the center of destination coordinates
            // manually in order to prevent it from getting muddied in the pixel mapping stage
            cpixel_src = srcbmp.GetPixelINT(xc, yc);
            // The centre is resampled without interpolation and forced opaque. This must run after
            // the loop so it overwrites the value the loop wrote there.
            cpixel_src = cpixel_src | unchecked((int)0xff000000);  // Make sure the pixel is opaque
            dstbmp.SetPixelINT(xc, yc, cpixel_src);
        }


        
        // This is a faster version of the above. It does the same thing
        // but strength reduction is applied to the math operations I.e. multiplications are replaced with additions

        public void Compute_Optimized(PSBitmap dstbmp, PSBitmap srcbmp)
        {
            int width, height;
            double i, j; // Cartesian coordinates of the image
            int ii, jj; // Row, col index for indexing the pixel array

            int cpixel_src;  // current pixel value

            double sx, sy;  // source (warped) coordinates, in the space domain
            double r2, t1;  // radius in the source and destination images  
            double t2;

            int[] ipixels_src, ipixels_dst;

            double pxc; // polar center conversion to double
            double pyc;

            double max_range_width;
            double max_range_height;


            // Setup variables
            width = srcbmp.wbmp.PixelWidth;
            height = srcbmp.wbmp.PixelHeight;
            ipixels_src = srcbmp.wbmp.Pixels;
            ipixels_dst = dstbmp.wbmp.Pixels;

            pxc = Convert.ToDouble(xc);
            pyc = Convert.ToDouble(yc);

            max_range_width = Convert.ToDouble(width - 1);
            max_range_height = Convert.ToDouble(height - 1);

            // Loop through the entire range of pixels
            jj = 0;
            // i and j always equal ii - xc and jj - yc. Incrementing them replaces a subtraction
            // per pixel.
            j = -yc;
            while (jj < height)
            {
                ii = 0;
                i = -xc;
                while (ii < width)
                {

                    // Get cartesian coordinates for destination point
                    // (xc, yc) is the polar center. It's the origin of our coordinate system

                    t1 = System.Math.Sqrt(i*i + j*j);

                    // Compute colatitude in the source coordinates
                    r2 = RadiusTransformInv(t1);

                    // Check for early out (no pixel displacement)
                    if (r2 == t1)
                    {
                        cpixel_src = srcbmp.GetPixelINT(ii, jj);
                    }
                    else if (t1 == 0.0)
                    {
                        cpixel_src = srcbmp.GetPixelINT(xc, yc);
                    }
                    else
                    {
                        // Replaces cos and sin, because cos(angle) = i / t1. Example: i = 3, j = 4
                        // gives t1 = 5. With r2 = 10, t2 = 2, and the source point is (xc + 6, yc
                        // + 8).
                        t2 = r2 / t1;

                        // (1) Fold back transform to source coordinates
                        sx = pxc + t2 * i;
                        sy = pyc + t2 * j;

                        // Bound the source (distorted) pixels so we don't get internal array bound exceptions
                        sx = MathExtensions.Bound(sx, 0.0, max_range_width);
                        sy = MathExtensions.Bound(sy, 0.0, max_range_height);

                        // (2) Compute mapping

                        cpixel_src = srcbmp.GetInterpolatedPixelINT(sx, sy);
                    }


                    // This assignment runs for every branch above, so each destination pixel is
                    // written exactly once by the loop.
                    dstbmp.SetPixelINT(ii, jj, cpixel_src);
                    ii++;
                    i++;
                }

                jj++;
                j++;
            }


            // Set the pixel at the center of destination coordinates
            // manually in order to prevent it from getting muddied in the pixel mapping stage
            cpixel_src = srcbmp.GetPixelINT(xc, yc);
            cpixel_src = cpixel_src | unchecked((int)0xff000000);  // Make sure the pixel is opaque
            dstbmp.SetPixelINT(xc, yc, cpixel_src);
        }



        public void Compute_QuickAndDirty(PSBitmap dstbmp, PSBitmap srcbmp)
        {
            int width, height;
            double i, j; // Cartesian coordinates of the image
            int ii, jj; // Row, col index for indexing the pixel array

            int cpixel_src;  // current pixel value

            int sxi, syi;

            double r2, t1;  // radius in the source and destination images  
            double t2;

            int[] ipixels_src, ipixels_dst;

            double pxc; // polar center conversion to double
            double pyc;

            int max_range_width;
            int max_range_height;
            

            // Setup variables
            width = srcbmp.wbmp.PixelWidth;
            height = srcbmp.wbmp.PixelHeight;
            ipixels_src = srcbmp.wbmp.Pixels;
            ipixels_dst = dstbmp.wbmp.Pixels;

            pxc = Convert.ToDouble(xc);
            pyc = Convert.ToDouble(yc);

            max_range_width = width - 1;
            max_range_height = height - 1;


            // Loop through the entire range of pixels
            jj = 0;
            j = -yc;
            while (jj < height)
            {
                ii = 0;
                i = -xc;
                while (ii < width)
                {

                    // Get cartesian coordinates for destination point
                    // (xc, yc) is the polar center. It's the origin of our coordinate system

                    t1 = System.Math.Sqrt(i * i + j * j);

                    // Compute colatitude in the source coordinates

                    r2 = RadiusTransformInv(t1/zoom)*zoom;

                    // Check for early out (no pixel displacement)
                    if (r2 == t1)
                    {
                        cpixel_src = srcbmp.GetPixelINT(ii, jj);
                    }
                    else if (t1 == 0.0)
                    {
                        cpixel_src = srcbmp.GetPixelINT(xc, yc);
                    }
                    else
                    {
                        t2 = r2 / t1;

                        // (1) Fold back transform to source coordinates
                        sxi = Convert.ToInt32(pxc + t2 * i);
                        syi = Convert.ToInt32(pyc + t2 * j);

                        
                        // Bound the source (distorted) pixels so we don't get internal array bound exceptions
                        sxi = MathExtensions.Bound(sxi, 0, max_range_width);
                        syi = MathExtensions.Bound(syi, 0, max_range_height);
                        

                        // (2) Compute mapping

                        cpixel_src = srcbmp.GetPixelINT(sxi, syi);
                    }


                    dstbmp.SetPixelINT(ii, jj, cpixel_src);
                    ii++;
                    i++;
                }

                jj++;
                j++;
            }


            // Set the pixel at the center of destination coordinates
            // manually in order to prevent it from getting muddied in the pixel mapping stage
            cpixel_src = srcbmp.GetPixelINT(xc, yc);
            cpixel_src = cpixel_src | unchecked((int)0xff000000);  // Make sure the pixel is opaque
            dstbmp.SetPixelINT(xc, yc, cpixel_src);
        }


        #endregion
    }
    #endregion


    #region PinchDistortion

    /// <summary>
    /// Source radius is larger than destination radius, which pulls surrounding content in toward
    /// the centre. The effect fades out for radii well beyond D.
    /// </summary>
    public class PinchDistortion : PolarDistortion
    {
        private double D;  // distortion depth. In real picture, this is half-width of picture
        private double Q;  // zoom strength

        /// <summary>
        /// D must be nonzero, because the transform divides by it twice.
        /// </summary>
        public PinchDistortion(double D, double Q)
        {
            this.D = D;
            this.Q = Q;
        }

        // Radius transform
        public override double RadiusTransformInv(double r2)
        {
            double r1;

            // r1 = r2 * (1 + Q / (1 + (r2 / D)^2)). Example: D = 100, Q = 0.5, r2 = 100 gives 100
            // + 50 / 2 = 125. Near the centre, r1 is about (1 + Q) * r2.
            r1 = r2 + Q*r2/(1 + (r2*r2)/D/D);

            return r1;
        }

    }
    #endregion


    #region BulgeDistortion

    /// <summary>
    /// Source radius is smaller than destination radius, so the area near the centre is magnified.
    /// Q above 1 makes r1 negative near the centre, which samples across the centre point.
    /// </summary>
    public class BulgeDistortion : PolarDistortion
    {
        private double D;  // distortion depth. In real picture, this is half-width of picture
        private double Q;  // zoom strength

        public BulgeDistortion(double D, double Q)
        {
            this.D = D;
            this.Q = Q;
        }

        // Radius transform
        public override double RadiusTransformInv(double r2)
        {
            double r1;

            // Example: D = 100, Q = 0.5, r2 = 100 gives 100 - 50 / 2 = 75. Near the centre, r1 is
            // about (1 - Q) * r2.
            r1 = r2 - Q * r2 / (1 + (r2 * r2)/D/D);

            return r1;
        }

    }
    #endregion



    #region Level System

    /// <summary>
    /// A 3-component point that XFormPoint treats as (x, y, z, 1).
    /// </summary>
    public class LevelVector
    {
        public double[] vec; // index [0] = x, [1] = y, [2] = z

        public LevelVector()
        {
            vec = new double[3];
            vec[0] = vec[1] = vec[2] = 0.0;
        }

        public LevelVector(double x, double y, double z)
        {
            vec = new double[3];
            vec[0] = x;
            vec[1] = y;
            vec[2] = z;
        }
    }


    // This is the base class for a 4 x 4 homogenous matrix

    public abstract class LevelMatrix
    {
        protected double[,] dmat; // Use double instead of int so we don't lose precision in intermediate stages of computation

        // imat is an int representation of dmat. The elements of dmat are multiplied by 2^8 (256)
        // and assigned to imat if we are using the int optimized version of Compute()
        private int[,] imat;

        protected LevelMatrix()
        {
            dmat = new double[4, 4];
            SetToIdentity();
        }

        /// <summary>
        /// Keeps a reference to the caller's array rather than copying it, so later changes to
        /// either side are shared.
        /// </summary>
        protected LevelMatrix(double[,] dmat)
        {
            this.dmat = dmat;
        }

        protected void SetToNull()
        {
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                {
                    dmat[r, c] = 0.0;
                }
        }

        protected void SetToIdentity()
        {
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                {
                    if (r == c)
                        dmat[r, c] = 1.0;
                    else
                        dmat[r, c] = 0.0;
                }
        }


        /// <summary>
        /// Sets this to b * a. A temporary holds the product, so this may be a or b. Multiply(tmat,
        /// this) therefore appends tmat after the existing transform.
        /// </summary>
        public void Multiply(LevelMatrix a, LevelMatrix b)
        {
            int r, c;

            double[,] t = new double[4, 4];

            for (r = 0; r < 4; r++)
                for (c = 0; c < 4; c++)
                {
                    t[r, c] = b.dmat[r, 0] * a.dmat[0, c] + b.dmat[r, 1] * a.dmat[1, c] +
                        b.dmat[r, 2] * a.dmat[2, c] + b.dmat[r, 3] * a.dmat[3, c];
                }


            for (r = 0; r < 4; r++)
                for (c = 0; c < 4; c++)
                {
                    dmat[r, c] = t[r, c];
                }
        }

        // This function is exposed so we can change our current level matrix
        // that maps the mapping from destination to source coordinates
        // i.e. transforms have to be the inverse of what you want to get 
        // your desired results


        protected void RotateXAxis(double rs, double rc)
        {
            // rs and rc are expected to be the sine and cosine of one angle; they are not checked.
            // This rotation leaves red fixed and mixes green with blue.
            LevelMatrix tmat = new IdentityMatrix();

            tmat.dmat[0, 0] = 1.0;
            tmat.dmat[0, 1] = tmat.dmat[0, 2] = tmat.dmat[0, 3] = 0.0;
            tmat.dmat[1, 0] = tmat.dmat[2, 0] = tmat.dmat[3, 0] = 0.0;
            tmat.dmat[1, 1] = rc;
            tmat.dmat[1, 2] = rs;
            tmat.dmat[1, 3] = 0.0;
            tmat.dmat[2, 1] = -rs;
            tmat.dmat[2, 2] = rc;
            tmat.dmat[2, 3] = 0.0;
            tmat.dmat[3, 1] = tmat.dmat[3, 2] = 0.0;
            tmat.dmat[3, 3] = 1.0;

            Multiply(tmat, this);
        }

        /// <summary>
        /// Leaves green fixed and mixes red with blue.
        /// </summary>
        protected void RotateYAxis(double rs, double rc)
        {
            LevelMatrix tmat = new IdentityMatrix();

            tmat.dmat[0, 0] = rc;
            tmat.dmat[0, 1] = 0.0;
            tmat.dmat[0, 2] = -rs;
            tmat.dmat[0, 3] = 0.0;
            tmat.dmat[1, 0] = 0.0;
            tmat.dmat[1, 1] = 1.0;
            tmat.dmat[1, 2] = 0.0;
            tmat.dmat[1, 3] = 0.0;
            tmat.dmat[2, 0] = rs;
            tmat.dmat[2, 1] = 0.0;
            tmat.dmat[2, 2] = rc;
            tmat.dmat[2, 3] = 0.0;
            tmat.dmat[3, 0] = 0.0;
            tmat.dmat[3, 1] = 0.0;
            tmat.dmat[3, 2] = 0.0;
            tmat.dmat[3, 3] = 1.0;

            Multiply(tmat, this);
        }

        /// <summary>
        /// Leaves blue fixed and mixes red with green.
        /// </summary>
        protected void RotateZAxis(double rs, double rc)
        {
            LevelMatrix tmat = new IdentityMatrix();

            tmat.dmat[0, 0] = rc;
            tmat.dmat[0, 1] = rs;
            tmat.dmat[0, 2] = 0.0;
            tmat.dmat[0, 3] = 0.0;
            tmat.dmat[1, 0] = -rs;
            tmat.dmat[1, 1] = rc;
            tmat.dmat[1, 2] = 0.0;
            tmat.dmat[1, 3] = 0.0;
            tmat.dmat[2, 0] = 0.0;
            tmat.dmat[2, 1] = 0.0;
            tmat.dmat[2, 2] = 1.0;
            tmat.dmat[2, 3] = 0.0;
            tmat.dmat[3, 0] = 0.0;
            tmat.dmat[3, 1] = 0.0;
            tmat.dmat[3, 2] = 0.0;
            tmat.dmat[3, 3] = 1.0;

            Multiply(tmat, this);
        }

        // We vectorize the pixel value when we call XFormPoint


        protected LevelVector XFormPoint(LevelVector vi)
        {
            LevelVector vo = new LevelVector();

            // Implicit w = 1, so row 3 is added as a translation.
            vo.vec[0] = vi.vec[0] * dmat[0, 0] + vi.vec[1] * dmat[1, 0] + vi.vec[2] * dmat[2, 0] + dmat[3, 0];
            vo.vec[1] = vi.vec[0] * dmat[0, 1] + vi.vec[1] * dmat[1, 1] + vi.vec[2] * dmat[2, 1] + dmat[3, 1];
            vo.vec[2] = vi.vec[0] * dmat[0, 2] + vi.vec[1] * dmat[1, 2] + vi.vec[2] * dmat[2, 2] + dmat[3, 2];

            return vo;
        }


        /// <summary>
        /// Output blue gains dx * red + dy * green. Red and green are unchanged.
        /// </summary>
        protected void ShearZAxis(double dx, double dy)
        {

            LevelMatrix tmat = new IdentityMatrix();

            tmat.dmat[0, 0] = 1.0;
            tmat.dmat[0, 1] = 0.0;
            tmat.dmat[0, 2] = dx;
            tmat.dmat[0, 3] = 0.0;
            tmat.dmat[1, 0] = 0.0;
            tmat.dmat[1, 1] = 1.0;
            tmat.dmat[1, 2] = dy;
            tmat.dmat[1, 3] = 0.0;
            tmat.dmat[2, 0] = 0.0;
            tmat.dmat[2, 1] = 0.0;
            tmat.dmat[2, 2] = 1;
            tmat.dmat[2, 3] = 0.0;
            tmat.dmat[3, 0] = 0.0;
            tmat.dmat[3, 1] = 0.0;
            tmat.dmat[3, 2] = 0.0;
            tmat.dmat[3, 3] = 1.0;

            Multiply(tmat, this);
        }

        /// <summary>
        /// Rebuilt on every Compute_IntOptimized call, so changes to dmat since the last render are
        /// picked up. Example: 0.5 becomes 128 and an offset of 10.0 becomes 2560. Rounding to
        /// 1/256 steps is the only precision lost.
        /// </summary>
        private void PrecomputeIMat()
        {
            if (imat == null)
            {
                imat = new int[4, 4];
            }

            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                {
                    imat[r, c] = Convert.ToInt32(256.0 * dmat[r, c]);
                }
        }

        #region Rendering
        /// <summary>
        /// Uses the fixed-point path.
        /// </summary>
        public void Compute(PSBitmap dstbmp, PSBitmap srcbmp)
        {
            Compute_IntOptimized(dstbmp, srcbmp);
        }



        // Since all the multiplies are by constants, we can repaclce
        // multiplications with adds
        // The values in our scaled imat are going to have to be multiplied by 256 or 1 << 8 since
        // we use ints
        public void Compute_IntOptimized(PSBitmap dstbmp, PSBitmap srcbmp)
        {

            // Must precede reading imat, because imat is null until the first call.
            PrecomputeIMat();

            int m00, m01, m02;
            int m10, m11, m12;
            int m20, m21, m22;
            int m30, m31, m32;


            m00 = imat[0, 0];
            m01 = imat[0, 1];
            m02 = imat[0, 2];

            m10 = imat[1, 0];
            m11 = imat[1, 1];
            m12 = imat[1, 2];

            m20 = imat[2, 0];
            m21 = imat[2, 1];
            m22 = imat[2, 2];

            m30 = imat[3, 0];
            m31 = imat[3, 1];
            m32 = imat[3, 2];


            int width, height;
            int argb_s, argb_d;
            int r_s, g_s, b_s;
            int r_d, g_d, b_d;

            int[] ipixels_src, ipixels_dst;

            // Here i counts rows and j counts columns. p walks the pixel array in the same
            // row-major order, so it never needs width * i + j.
            int i, j;
            int p;


            width = srcbmp.wbmp.PixelWidth;
            height = srcbmp.wbmp.PixelHeight;

            // converted from property to local var for higher throughput

            ipixels_src = srcbmp.wbmp.Pixels;
            ipixels_dst = dstbmp.wbmp.Pixels;

            i = p = 0;
            while(i < height)
            {
                j = 0;
                while(j < width)
                {
                    argb_s = ipixels_src[p];
                    // Source alpha is discarded, and every output pixel is written fully opaque.
                    r_s = (argb_s >> 16) & 0xff;
                    g_s = (argb_s >> 8) & 0xff;
                    b_s = (argb_s) & 0xff;

                    // Each product is at most 255 * entry * 256, so int overflow needs matrix
                    // entries in the tens of thousands.
                    r_d = (r_s * m00) + (g_s * m10) + (b_s * m20) + m30;
                    g_d = (r_s * m01) + (g_s * m11) + (b_s * m21) + m31;
                    b_d = (r_s * m02) + (g_s * m12) + (b_s * m22) + m32;

                    // Removes the 256 scale. Example: red 200 with m00 = 128 (0.5) gives 25600 >>
                    // 8 = 100. Shifting a negative value keeps it negative, so the clamp below
                    // still sends it to 0.
                    r_d = r_d >> 8;
                    if (r_d < 0) r_d = 0x00;
                    else if (r_d > 0xff) r_d = 0xff;

                    g_d = g_d >> 8;
                    if (g_d < 0) g_d = 0x00;
                    else if (g_d > 0xff) g_d = 0xff;

                    b_d = b_d >> 8;
                    if (b_d < 0) b_d = 0x00;
                    else if (b_d > 0xff) b_d = 0xff;


                    argb_d = unchecked((int)0xff000000) | (r_d << 16) | (g_d << 8) | (b_d);

                    ipixels_dst[p] = argb_d;


                    ++j;
                    ++p;
                }

                ++i;
            }
        }




        // Fast optimized version that uses double optimization instead of int optimization


        public void Compute_DoubleOptimized(PSBitmap dstbmp, PSBitmap srcbmp)
        {

            double m00, m01, m02;
            double m10, m11, m12;
            double m20, m21, m22;
            double m30, m31, m32;


            m00 = dmat[0, 0];
            m01 = dmat[0, 1];
            m02 = dmat[0, 2];

            m10 = dmat[1, 0];
            m11 = dmat[1, 1];
            m12 = dmat[1, 2];

            m20 = dmat[2, 0];
            m21 = dmat[2, 1];
            m22 = dmat[2, 2];

            m30 = dmat[3, 0];
            m31 = dmat[3, 1];
            m32 = dmat[3, 2];


            int width, height;
            int argb_s, argb_d;
            double r_s, g_s, b_s;
            double r_d, g_d, b_d;

            int[] ipixels_src, ipixels_dst;

            int i, j;
            int p;


            width = srcbmp.wbmp.PixelWidth;
            height = srcbmp.wbmp.PixelHeight;
            ipixels_src = srcbmp.wbmp.Pixels;
            ipixels_dst = dstbmp.wbmp.Pixels;

            i = p = 0;
            while (i < height)
            {
                j = 0;
                while (j < width)
                {
                    argb_s = ipixels_src[p];
                    // Same channel unpacking as the int path, but channels are kept in double for
                    // the whole matrix product.
                    r_s = Convert.ToDouble((argb_s >> 16) & 0xff);
                    g_s = Convert.ToDouble((argb_s >> 8) & 0xff);
                    b_s = Convert.ToDouble((argb_s) & 0xff);

                    r_d = (r_s * m00) + (g_s * m10) + (b_s * m20) + m30;
                    g_d = (r_s * m01) + (g_s * m11) + (b_s * m21) + m31;
                    b_d = (r_s * m02) + (g_s * m12) + (b_s * m22) + m32;

                    // Rounds to the nearest integer, with halves going to the even one, so results
                    // can differ by one from the truncating int path. The value must fit in an int
                    // before it is clamped.
                    int ir_d = Convert.ToInt32(r_d);
                    if (ir_d < 0) ir_d = 0x00;
                    else if (ir_d > 0xff) ir_d = 0xff;

                    int ig_d = Convert.ToInt32(g_d);
                    if (ig_d < 0) ig_d = 0x00;
                    else if (ig_d > 0xff) ig_d = 0xff;

                    int ib_d = Convert.ToInt32(b_d);
                    if (ib_d < 0) ib_d = 0x00;
                    else if (ib_d > 0xff) ib_d = 0xff;


                    argb_d = unchecked((int)0xff000000) | (ir_d << 16) | (ig_d << 8) | (ib_d);

                    ipixels_dst[p] = argb_d;


                    ++j;
                    ++p;
                }

                ++i;
            }
        }




        /// <summary>
        /// Reference version that reads dmat directly for every pixel.
        /// </summary>
        public void Compute_Unoptimized(PSBitmap dstbmp, PSBitmap srcbmp)
        {

            int width, height;  // width of our image in pixels
            int argb_s, argb_d;  // 32-bit ARGB pixels
            double r_s, g_s, b_s;  // source pixel values
            double r_d, g_d, b_d;  // destination pixel values

            int[] ipixels_src, ipixels_dst;

            int i, j;  // iterators for scanning pixels
            int p;  // index to position of pixel in pixel array


            width = srcbmp.wbmp.PixelWidth;
            height = srcbmp.wbmp.PixelHeight;
            ipixels_src = srcbmp.wbmp.Pixels;
            ipixels_dst = dstbmp.wbmp.Pixels;

            i = p = 0;
            while (i < height)
            {
                j = 0;
                while (j < width)
                {
                    argb_s = ipixels_src[p];
                    r_s = Convert.ToDouble((argb_s >> 16) & 0xff);
                    g_s = Convert.ToDouble((argb_s >> 8) & 0xff);
                    b_s = Convert.ToDouble((argb_s) & 0xff);

                    r_d = (r_s * dmat[0, 0]) + (g_s * dmat[1, 0]) + (b_s * dmat[2, 0]) + dmat[3, 0];
                    g_d = (r_s * dmat[0, 1]) + (g_s * dmat[1, 1]) + (b_s * dmat[2, 1]) + dmat[3, 1];
                    b_d = (r_s * dmat[0, 2]) + (g_s * dmat[1, 2]) + (b_s * dmat[2, 2]) + dmat[3, 2];

                    // Clamping before conversion keeps out-of-range values from reaching
                    // Convert.ToInt32.
                    int ir_d = Convert.ToInt32(MathExtensions.Bound(r_d, 0.0, 255.0));
                    int ig_d = Convert.ToInt32(MathExtensions.Bound(g_d, 0.0, 255.0));
                    int ib_d = Convert.ToInt32(MathExtensions.Bound(b_d, 0.0, 255.0));
                    

                    argb_d = unchecked((int)0xff000000) | (ir_d << 16) | (ig_d << 8) | (ib_d);

                    ipixels_dst[p] = argb_d;


                    ++j;
                    ++p;
                }

                ++i;
            }
        }
        #endregion
    }

    #endregion
}
