/*
 * Defines fixed Convolution subclasses, each passing a square, odd-sized, symmetric integer kernel
 * to the base constructor. The base divides every weighted sum by the kernel total, so each of
 * these computes a weighted average of neighbouring pixels.
 */
using System.Windows;

namespace DraraRio.Media.Imaging
{
    #region Blur3x1

    /// <summary>
    /// Uniform weights with a total of 9, e.g. nine red values of 90 give 810 / 9 = 90.
    /// </summary>
    public class Blur3x1 : Convolution
    {
        public Blur3x1() : base(new int[,]{
            {1, 1, 1},
            {1, 1, 1},
            {1, 1, 1}
        }) { }
    }

    #endregion

    #region Blur5x1

    /// <summary>
    /// Uniform 5x5 weights with a total of 25.
    /// </summary>
    public class Blur5x1 : Convolution
    {
        public Blur5x1() : base(new int[,]{
            {1, 1, 1, 1, 1},
            {1, 1, 1, 1, 1},
            {1, 1, 1, 1, 1},
            {1, 1, 1, 1, 1},
            {1, 1, 1, 1, 1},
        }) { }
    }

    #endregion

    #region Blur3x4

    /// <summary>
    /// Total weight 8, so the centre pixel contributes half of each result.
    /// </summary>
    public class Blur3x4 : Convolution
    {
        public Blur3x4() : base(new int[,]{
            {0, 1, 0},
            {1, 4, 1},
            {0, 1, 0}
        }) { }
    }

    #endregion

    #region Blur5x16

    /// <summary>
    /// Total weight 80; the centre's 16 is 20% of it.
    /// </summary>
    public class Blur5x16 : Convolution
    {
        public Blur5x16() : base(new int[,]{
            {0, 1, 2, 1, 0},
            {1, 4, 8, 4, 1},
            {2, 8,16, 8, 2},
            {1, 4, 8, 4, 1},
            {0, 1, 2, 1, 0},
        }) { }
    }

    #endregion

    #region Blur5x6

    /// <summary>
    /// Total weight 74: the rows sum to 9, 17, 22, 17 and 9.
    /// </summary>
    public class Blur5x6 : Convolution
    {
        public Blur5x6() : base(new int[,]{
            {1, 2, 3, 2, 1},
            {2, 4, 5, 4, 2},
            {3, 5, 6, 5, 3},
            {2, 4, 5, 4, 2},
            {1, 2, 3, 2, 1},
        }) { }
    }

    #endregion

}
