/*
 * Exposes one MenuEnablerICommand for binding and re-raises each Notify from it as its own,
 * passing the same event data with the view model as sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DraraRio.PhotoStudio
{
    public class ViewModel
    {
        public ICommand MenuEnablerCommand{ get; private set; }

        public ViewModel()
        {
            this.MenuEnablerCommand  = new MenuEnablerICommand();
            (MenuEnablerCommand  as MenuEnablerICommand).Notify += new EventHandler<CommandEventArgs>(OnNotify);
        }

        public event EventHandler<CommandEventArgs> Notify;

        private void OnNotify(object sender, CommandEventArgs e)
        {
            var evt = Notify;
            if (evt != null)
            {
                evt(this, e);
            }
        }
    }
}
