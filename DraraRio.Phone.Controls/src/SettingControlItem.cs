/*
 * Pairs a setting value with the label SettingControl displays for it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace DraraRio.Phone.Controls
{
	public class SettingControlItem
	{
		public object Value;
		public string Label;
		public SettingControlItem()
		{

		}
	}
}
