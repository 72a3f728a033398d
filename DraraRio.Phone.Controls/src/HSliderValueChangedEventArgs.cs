/*
 * Carries a changed slider value as an untyped object, fixed at construction and exposed read-only
 * through Value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace DraraRio.Phone.Controls
{
    public class HSliderValueChangedEventArgs : EventArgs
    {
        private object value;

        public HSliderValueChangedEventArgs(object value)
        {
            this.value = value;
        }
        public object Value { get { return value; } }
    }
}
