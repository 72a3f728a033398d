// Stand-in for Silverlight's MessageBox on the phone: the device prints the box and answers it as
// it was told (Device.NextMessageBoxAnswer, Cancel by default).
using System;
using Microsoft.Phone;

namespace System.Windows
{
    public enum MessageBoxButton { OK = 0, OKCancel = 1 }

    public enum MessageBoxResult { OK = 1, Cancel = 2 }

    public static partial class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            MessageBoxResult answer = Device.NextMessageBoxAnswer;
            Device.NextMessageBoxAnswer = MessageBoxResult.Cancel;
            // A box with only OK can be closed with OK alone.
            if (button == MessageBoxButton.OK)
                answer = MessageBoxResult.OK;
            Device.Output.WriteLine("[message box] " + caption + ": " + messageBoxText + " [" + button + "] -> " + answer);
            return answer;
        }
    }
}
