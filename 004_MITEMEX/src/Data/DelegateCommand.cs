/*
 * Wraps a delegate as a WPF ICommand whose availability is a plain flag rather than a predicate:
 * CanExecute ignores its parameter and returns IsEnabled, and Execute hands the parameter straight
 * to the delegate.
 */
using System;
using System.Windows.Input;

namespace MITEMEX.Data
{
    /// <summary>
    /// Command running a delegate; IsEnabled drives CanExecute.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;
        private bool _isEnabled = true;

        public DelegateCommand(Action<object> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                // Setting the same value returns early, so CanExecuteChanged fires only on a real
                // change and bound controls re-query CanExecute only then.
                if (_isEnabled == value) return;
                _isEnabled = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object parameter) => _isEnabled;

        public void Execute(object parameter) => _execute(parameter);
    }
}
