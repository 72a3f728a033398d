/*
 * Pairs a value object of any type with its display label; HSliderItem copies both fields from it,
 * and HSliderRange keeps a list of them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace DraraRio.Phone.Controls
{
    public class HSliderDiscreteItem
    {
        public object DiscreteValue;
        public string DiscreteLabel;

        public HSliderDiscreteItem(object value, string label)
        {
            this.DiscreteValue = value;
            this.DiscreteLabel = label;
        }
    }
}
