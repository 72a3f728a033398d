/*
 * A rectangle kept as two corners, (X1, Y1) and (X2, Y2), in either order. Left, Top, Right,
 * Bottom, Width and Height normalize the corners with min, max and absolute value, while XDelta
 * and YDelta keep the sign.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace DraraRio.PhotoStudio
{
    public class BitmapSelection
    {
        public int X1;
        public int Y1;
        public int X2;
        public int Y2;
        public int XDelta
        {
            // Setting a delta moves only the second corner: X1 of 10 and XDelta of -4 give X2 of
            // 6.
            set { X2 = X1 + value; }
            get { return (X2 - X1); }
        }
        public int YDelta
        {
            set { Y2 = Y1 + value; }
            get { return (Y2 - Y1); }
        }
        /// <summary>
        /// The corners run P1 (X1, Y1), P2 (X2, Y1), P3 (X2, Y2), P4 (X1, Y2).
        /// </summary>
        public Point P1 { get { return new Point(X1, Y1); } }
        public Point P2 { get { return new Point(X2, Y1); } }
        public Point P3 { get { return new Point(X2, Y2); } }
        public Point P4 { get { return new Point(X1, Y2); } }
        /// <summary>
        /// Integer division truncates: X1 of 3 and X2 of 8 give a centre x of 5.
        /// </summary>
        public Point PC{ get { return new Point((X1 + X2) / 2, (Y1 + Y2) / 2); } }
        public int Left { get { return (System.Math.Min(X1, X2)); } }
        public int Top { get { return (System.Math.Min(Y1, Y2)); } }
        public int Right{ get { return (System.Math.Max(X1, X2)); } }
        public int Bottom { get { return (System.Math.Max(Y1, Y2)); } }
        public int Width { get { return (System.Math.Abs(X2 - X1)); } }
        public int Height { get { return (System.Math.Abs(Y2 - Y1)); } }
    }
}
