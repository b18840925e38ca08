using System;
using System.Windows.Input;

namespace TACResources
{
    // A command that runs an action; it can always execute.
    public class GenericCommand : ICommand
    {
        #region Fields

        private readonly Action _action;

        #endregion

        #region Constructor

        public GenericCommand(Action action)
        {
            this._action = action;
        }

        #endregion

        #region ICommand

        // Never raised: the command can always execute.
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            this._action();
        }

        #endregion
    }
}
