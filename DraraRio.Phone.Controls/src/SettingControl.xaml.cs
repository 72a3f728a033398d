/*
 * Steps through a list of value-label items with minus and plus buttons, keeping the current
 * position in valueindex and showing that item's label in tbValueLabel. Only the ValueIndex setter
 * raises ValueChanged, and only when the index differs from previndex; ItemsSource and InitValue
 * move the index silently. Value and InitValue find an item by comparing bools as bools and
 * anything else by ToString text, and Rotating decides whether stepping past an end wraps or
 * stops.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.Generic;

namespace DraraRio.Phone.Controls
{
	public partial class SettingControl : UserControl
	{
		List<SettingControlItem> itemssource;
		bool rotating;
		int valuemax;
		int valueindex;
		int previndex;

		// Dependency properties
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
			"Title", typeof(string), typeof(UserControl), null);

		public static readonly DependencyProperty ValueIndexProperty = DependencyProperty.Register(
			"ValueIndex", typeof(int), typeof(UserControl), null);

		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
			"Value", typeof(object), typeof(UserControl), null);

		public static readonly DependencyProperty ValueLabelProperty = DependencyProperty.Register(
			"ValueLabel", typeof(string), typeof(UserControl), null);

		public List<SettingControlItem> ItemsSource
		{
			get
			{
				return itemssource;
			}

			// Setting a new list resets the selection to the first item without raising
			// ValueChanged; an empty list gives valuemax -1, no value and an empty label.
			set
			{
				itemssource = value;
				// valuemax is the last valid index; the step buttons clamp or wrap against it.
				valuemax = itemssource.Count - 1;
				previndex = 0;
				valueindex = 0;
				tbValueLabel.Text = ValueLabel;
			}
		}

		public bool Rotating
		{
			get
			{
				return rotating;
			}

			set
			{
				rotating = value;
			}
		}

		public string Title {
			get { return (string)GetValue(TitleProperty); }
			set 
			{ 
				SetValue(TitleProperty, value);
				tbTitle.Text = Title;
			}
		}

		public int ValueIndex {
			get { return valueindex; }
			set 
			{
				valueindex = value;
				tbValueLabel.Text = ValueLabel;
				// With no list the event is skipped, but previndex is still updated below so the
				// next change is measured from this index.
				if (itemssource != null && previndex != valueindex)
				{
					NotifyValueChanged();
				}
				previndex = valueindex;
			}
		}

		public object Value
		{
			get
			{
				if (itemssource != null && itemssource.Count > 0)
				{
					return itemssource[valueindex].Value;
				}
				else
				{
					return null;
				}
			}

			set
			{
				if (itemssource != null)
				{
					// Scans from the first item, so with duplicate values the lowest index wins,
					// and no match leaves the selection unchanged. Example: value "3" matches an
					// int item 3 because both print as "3".
					for (int i = 0; i <= valuemax; i++)
					{
						object o = itemssource[i].Value;
						// Only when both are bools are they compared as bools; a bool against any
						// other type falls through to the text comparison.
						if (o.GetType() == typeof(bool) && value.GetType() == typeof(bool))
						{
							if ((bool)o == (bool)value)
							{ 
								this.ValueIndex = i;
								return;
							}
						}
						else
						{
							if (o.ToString() == value.ToString())
							{
								this.ValueIndex = i;
								return;
							}
						}
					}
				}
			}
		}

		public string ValueLabel
		{
			get
			{
				if (itemssource != null && itemssource.Count > 0)
				{
					return itemssource[valueindex].Label;
				}
				else
				{
					return "";
				}
			}
		}

		public object InitValue
		{
			// Same lookup as Value, but it sets the fields directly, so ValueChanged is not raised
			// and previndex already matches the new index.
			set
			{
				if (itemssource != null)
				{
					for (int i = 0; i <= valuemax; i++)
					{
						object o = itemssource[i].Value;
						if (o.GetType() == typeof(bool) && value.GetType() == typeof(bool))
						{
							if ((bool)o == (bool)value)
							{
								valueindex = i;
								tbValueLabel.Text = ValueLabel;
								previndex = valueindex;
								return ;
							}
						}
						else
						{
							if (o.ToString() == value.ToString())
							{
								valueindex = i;
								tbValueLabel.Text = ValueLabel;
								previndex = valueindex;
								return;
							}
						}
					}
				}
			}
		}

		public SettingControl()
		{
			InitializeComponent();
		}

		private void btValueMinus_Click(object sender, RoutedEventArgs e)
		{
			// Example: at index 0 with four items, Rotating moves to 3; otherwise it stays at 0,
			// and since the index is unchanged no event fires.
			int v = valueindex - 1;
			if (v < 0)
			{
				if (rotating)
				{
					v = valuemax;
				}
				else
				{ 
					v = 0;
				}
			}
			ValueIndex = v;
		}

		private void btValuePlus_Click(object sender, RoutedEventArgs e)
		{
			// Example: at index 3 with four items, Rotating moves to 0; otherwise it stays at 3.
			int v = valueindex + 1;
			if (v > valuemax)
			{
				if (rotating)
				{
					v = 0;
				}
				else
				{
					v = valuemax;
				}
			}
			ValueIndex = v;
		}

        public delegate void ValueChangedHandler(object sender, SettingControlValueChangedEventArgs args);
        public event ValueChangedHandler ValueChanged;

        protected void NotifyValueChanged()
        {
			if (ValueChanged != null)
			{
				// Value and ValueLabel are read at raise time, so handlers receive the item just
				// selected.
				ValueChanged(this, new SettingControlValueChangedEventArgs(this.Value, this.ValueLabel));
			}
        }
	}
}
