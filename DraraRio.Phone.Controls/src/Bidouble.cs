/*
 * Holds a pair of doubles in two public fields; HSliderItem carries one as its Histo2Value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace DraraRio.Phone.Controls
{
	public class Bidouble
	{
		public double value1;
		public double value2;

		public Bidouble(double v1, double v2)
		{
			value1 = v1;
			value2 = v2;
		}
	}
}
