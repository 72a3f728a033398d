/*
 * Holds one slider value in whichever field matches how it was built: a number, a text, a
 * value-label pair, a pair of doubles or a color. Each constructor sets its own field and leaves
 * the others null or zero, so the reader must already know the item's kind to pick the right
 * field.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DraraRio.Phone.Controls
{
    public class HSliderItem
    {
        public string StringValue;
        public object DiscreteValue;
        public string DiscreteLabel;
        public double DoubleValue;

		public Bidouble Histo2Value;

		public Color Color;

		public HSliderItem(double value)
        {
            this.StringValue = null;
            this.DiscreteValue = null;
            this.DiscreteLabel = null;
            this.DoubleValue = value;
			this.Histo2Value = null;
        }

        /// <summary>
        /// Copies the value and label references, so later reassigning the source item's fields
        /// does not change this one; a null item throws here.
        /// </summary>
        public HSliderItem(HSliderDiscreteItem item)
        {
            this.StringValue = null;
            this.DiscreteValue = item.DiscreteValue;
            this.DiscreteLabel = item.DiscreteLabel;
            this.DoubleValue = 0;
			this.Histo2Value = null;
        }

        public HSliderItem(object value, string label)
        {
            this.StringValue = null;
            this.DiscreteValue = value;
            this.DiscreteLabel = label;
            this.DoubleValue = 0;
			this.Histo2Value = null;
        }

        public HSliderItem(string value)
        {
            this.StringValue = value;
            this.DiscreteValue = null;
            this.DiscreteLabel = null;
            this.DoubleValue = 0;
			this.Histo2Value = null;
        }

		public HSliderItem(Bidouble value)
		{
			this.StringValue = null;
			this.DiscreteValue = null;
			this.DiscreteLabel = null;
			this.DoubleValue = 0;
			this.Histo2Value = value;
		}

		/// <summary>
		/// Histo2Value is not assigned here and so keeps its default null, as in the other
		/// constructors.
		/// </summary>
		public HSliderItem(Color value)
		{
			this.StringValue = null;
			this.DiscreteValue = null;
			this.DiscreteLabel = null;
			this.DoubleValue = 0;
			this.Color = value;
		}
    }
}
