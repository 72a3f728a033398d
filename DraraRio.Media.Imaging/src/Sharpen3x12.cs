using System.Windows;

namespace DraraRio.Media.Imaging
{
    #region Sharpen3x12

    /// <summary>
    /// Sharpen, norm 8: the centre weighs 12 against its four edge neighbours at -1, so each
    /// channel becomes c + (4c - the neighbours) / 8.
    /// </summary>
    public class Sharpen3x12 : Convolution
    {
        public Sharpen3x12() : base(new int[,]{
            { 0, -1,  0},
            {-1, 12, -1},
            { 0, -1,  0}
        }) { }
    }

    #endregion

}
