/*
 * Carries the value and label of SettingControl's newly selected item, both fixed at construction
 * and readable only through getters.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace DraraRio.Phone.Controls
{
	public class SettingControlValueChangedEventArgs : EventArgs
	{
		private object value;
		private string label;

		public SettingControlValueChangedEventArgs(object value, string label)
		{
			this.value = value;
			this.label = label;
		}
		public object Value{ get { return value; } }
		public string Label{ get { return label; } }
	}
}
