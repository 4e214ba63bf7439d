// Stand-in for Prism (not served by the registry): commands over delegates.
using System;
using System.Windows.Input;

namespace Prism.Commands;

public class DelegateCommand : DelegateCommand<object>
{
    public DelegateCommand(Action executeMethod)
        : base(parameter => executeMethod())
    {
    }

    public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        : base(parameter => executeMethod(), parameter => canExecuteMethod())
    {
    }
}

public class DelegateCommand<T> : ICommand
{
    private readonly Action<T> _executeMethod;
    private readonly Func<T, bool> _canExecuteMethod;

    public DelegateCommand(Action<T> executeMethod)
        : this(executeMethod, parameter => true)
    {
    }

    /// <summary>
    /// A null delegate is stored here without a check, whereas Prism's DelegateCommand throws
    /// ArgumentNullException for a null execute or can-execute method.
    /// </summary>
    public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
    {
        _executeMethod = executeMethod;
        _canExecuteMethod = canExecuteMethod;
    }

    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter) => _canExecuteMethod((T)parameter);

    public void Execute(object parameter) => _executeMethod((T)parameter);

    public void RaiseCanExecuteChanged()
    {
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
