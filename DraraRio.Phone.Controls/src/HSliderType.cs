/*
 * Enumerates the kinds of slider, with Disabled as the first and default value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DraraRio.Phone.Controls
{
    public enum HSliderType {Disabled, Text, Discrete, Double, Hue, Histo2, Color, Info};
}
