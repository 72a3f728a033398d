/*
 * Describes the allowed values of a slider either as a numeric span or as a list of discrete
 * items; each constructor fills one form and leaves the other null or zero.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace DraraRio.Phone.Controls
{
    public class HSliderRange
    {
        public List<HSliderDiscreteItem> DiscreteItems;
        public double DoubleMin;
        public double DoubleMax;

        public HSliderRange(double min, double max)
        {
            this.DiscreteItems = null;
            this.DoubleMin = min;
            this.DoubleMax = max;
        }

        /// <summary>
        /// The list is stored by reference, not copied.
        /// </summary>
        public HSliderRange(List<HSliderDiscreteItem> items)
        {
            this.DiscreteItems = items;
            this.DoubleMin = 0;
            this.DoubleMax = 0;
        }
    }
}
