/*
 * Event data carrying one text message, set only by the constructor.
 */
using System;

namespace DraraRio.PhotoStudio
{
    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
