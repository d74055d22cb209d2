using System;
using System.Windows.Input;

namespace Melrilix.Windows.Input
{
  /// <summary>
  /// A command running Handler with ParameterOverride, or with the command parameter when no
  /// override is set; it can execute while it has a handler.
  /// </summary>
  public class DelegateCommand : ICommand
  {
    private Action<object> fHandler;

    public DelegateCommand(Action<object> handler, object parameterOverride)
    {
      fHandler = handler;
      ParameterOverride = parameterOverride;
    }

    public event EventHandler CanExecuteChanged;

    public Action<object> Handler
    {
      get { return fHandler; }
      set
      {
        if (fHandler == value) return;
        fHandler = value;
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public object ParameterOverride { get; set; }

    public bool CanExecute(object parameter)
    {
      return fHandler != null;
    }

    public void Execute(object parameter)
    {
      fHandler?.Invoke(ParameterOverride ?? parameter);
    }
  }
}
