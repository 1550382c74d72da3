/*
 * An ICommand that passes Execute's parameter straight to the action given at construction, while
 * CanExecute returns the flag fixed at construction no matter what parameter it receives.
 */
using System;
using System.Windows.Input;

namespace Cydevel.Wpf.Features.PriceList.Controls
{
    public class CommandHandler : ICommand
    {
        private Action<object> _action;
        private bool _canExecute;

        public CommandHandler(Action<object> action, bool canExecute)
        {
            _action = action;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            _action(parameter);
        }
    }
}
