using System;

namespace DraraRio.Media.Imaging
{
    #region Level matrices

    /// <summary>
    /// Leaves every pixel as it is; the start of a product of level matrices.
    /// </summary>
    public class IdentityMatrix : LevelMatrix
    {
        public IdentityMatrix()
        {
            SetToIdentity();
        }
    }

    /// <summary>
    /// Rotates the hue by the given angle in degrees while keeping the luminance: the grey axis is
    /// turned onto blue, the space sheared so the plane of equal luminance lies flat, the hue
    /// turned around blue, and the shear and rotations undone.
    /// </summary>
    public class MatrixRotateHKeepL : LevelMatrix
    {
        // Luminance weights of red, green and blue for linear RGB.
        internal const double RLum = 0.3086;
        internal const double GLum = 0.6094;
        internal const double BLum = 0.0820;

        public MatrixRotateHKeepL(double degrees)
        {
            // Grey (1, 1, 1) onto the blue axis: 45° around red, then asin(1/√3) around green.
            double xrs = 1.0 / System.Math.Sqrt(2.0), xrc = xrs;
            RotateXAxis(xrs, xrc);
            double yrs = -1.0 / System.Math.Sqrt(3.0), yrc = System.Math.Sqrt(2.0) / System.Math.Sqrt(3.0);
            RotateYAxis(yrs, yrc);

            // Shear blue so that the luminance direction stays along it.
            LevelVector l = XFormPoint(new LevelVector(RLum, GLum, BLum));
            double zsx = l.vec[0] / l.vec[2], zsy = l.vec[1] / l.vec[2];
            ShearZAxis(zsx, zsy);

            double a = degrees * System.Math.PI / 180.0;
            RotateZAxis(System.Math.Sin(a), System.Math.Cos(a));

            ShearZAxis(-zsx, -zsy);
            RotateYAxis(-yrs, yrc);
            RotateXAxis(-xrs, xrc);
        }
    }

    /// <summary>
    /// Scales the saturation: each channel moves from the pixel's luminance by the factor s
    /// (0 gives grey, 1 leaves the pixel, above 1 saturates).
    /// </summary>
    public class MatrixAdjustSat : LevelMatrix
    {
        public MatrixAdjustSat(double s)
        {
            double[] lum = { MatrixRotateHKeepL.RLum, MatrixRotateHKeepL.GLum, MatrixRotateHKeepL.BLum };
            SetToIdentity();
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 3; c++)
                    dmat[r, c] = (1 - s) * lum[r] + (r == c ? s : 0);
        }
    }

    /// <summary>
    /// Multiplies the three channels by l (0 gives black, 1 leaves the pixel).
    /// </summary>
    public class MatrixAdjustLit : LevelMatrix
    {
        public MatrixAdjustLit(double l)
        {
            SetToIdentity();
            dmat[0, 0] = dmat[1, 1] = dmat[2, 2] = l;
        }
    }

    /// <summary>
    /// Adds an offset (in 0..255 units) to each channel through the translation row.
    /// </summary>
    public class MatrixAddRGB : LevelMatrix
    {
        public MatrixAddRGB(double r, double g, double b)
        {
            SetToIdentity();
            dmat[3, 0] = r;
            dmat[3, 1] = g;
            dmat[3, 2] = b;
        }
    }

    #endregion
}
