/*
 * An ICommand whose CanExecute asks the MainPage in page whether the menu item named by the string
 * parameter is enabled. Execute only raises Notify with a text message.
 */
using System;
using System.Windows.Input;

namespace DraraRio.PhotoStudio
{
    public class MenuEnablerICommand : ICommand
    {
        public MainPage page;

        public bool CanExecute(object parameter)
        {
            return page.GetMenuEnabler((string)parameter);
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            var evt = Notify;
            if (evt != null)
            {
                evt(this, new CommandEventArgs("MenuEnablerICommand - " + (parameter ?? "[null]")));
            }
        }

        public event EventHandler<CommandEventArgs> Notify;

        /// <summary>
        /// Raising CanExecuteChanged makes bound controls call CanExecute again.
        /// </summary>
        public void NotifyAll()
        {
            var evt = CanExecuteChanged;
            if (evt != null)
            {
                evt(this, EventArgs.Empty);
            }
        }
    }
}
