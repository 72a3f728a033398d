// Stand-in for the Silverlight controls the XAML uses beyond Controls.cs: Button (ButtonBase with
// its Click), TextBox with its TextChanged, ScrollViewer (holds its content, does not scroll),
// plain as PLATFORM.md rule 1 says.
// The device clicks a button through ButtonBase.RaiseClick.
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls.Primitives
{
    public abstract partial class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>A tap on the button, raised by the device: Click.</summary>
        internal void RaiseClick()
        {
            if (Click != null) Click(this, new RoutedEventArgs { OriginalSource = this });
        }
    }
}

namespace System.Windows.Controls
{
    public partial class Button : ButtonBase { }

    public partial class ScrollViewer : ContentControl { }

    public partial class TextChangedEventArgs : RoutedEventArgs { }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public partial class TextBox : Control
    {
        private string text = "";
        public bool IsReadOnly { get; set; }

        /// <summary>Setting a different text raises TextChanged, as typing does.</summary>
        public string Text
        {
            get { return text; }
            set
            {
                string v = value ?? "";
                if (v == text) return;
                text = v;
                if (TextChanged != null) TextChanged(this, new TextChangedEventArgs { OriginalSource = this });
            }
        }

        public event TextChangedEventHandler TextChanged;
    }
}
