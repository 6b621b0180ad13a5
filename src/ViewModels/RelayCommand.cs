/*
 * Wraps a delegate as an ICommand. Execute calls the delegate with the parameter, and CanExecute
 * asks the optional predicate, answering true when none was given.
 */
using System;
using System.Windows.Input;

namespace Ralvirix.Bootstrapper.ViewModels;

public class RelayCommand : ICommand
{
    private readonly Action<object?> _execute;
    /// <summary>
    /// Null when the command should always be enabled.
    /// </summary>
    private readonly Predicate<object?>? _canExecute;

    public RelayCommand(Action<object?> execute, Predicate<object?>? canExecute = null)
    {
        _execute = execute;
        _canExecute = canExecute;
    }

    public bool CanExecute(object? parameter)
    {
        return _canExecute == null || _canExecute(parameter);
    }

    public void Execute(object? parameter)
    {
        // The command parameter is passed through unchanged.
        _execute(parameter);
    }

    /// <summary>
    /// Raised through CommandManager.RequerySuggested, so a bound button reads CanExecute again
    /// whenever WPF suggests a requery.
    /// </summary>
    public event EventHandler? CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }
}
