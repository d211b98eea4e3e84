/*
 * Wraps an action and an optional predicate as a WPF command whose enabled state is requeried
 * through CommandManager rather than through its own event.
 */
using System;
using System.Windows.Input;
using Microsoft;

namespace EvneVex.UI
{
    /// <summary>
    /// A command whose sole purpose is to relay its functionality to other objects by invoking delegates.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        /// <summary>
        /// This overload adapts both delegates so they ignore the command parameter, and a null
        /// predicate becomes one that always returns true.
        /// </summary>
        public RelayCommand(Action execute, Func<bool> canExecute = null) : this(_ => execute(), _ => (canExecute == null || canExecute()))
        {
        }

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            Requires.NotNull(execute, nameof(execute));

            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public void RaiseCanExecuteChanged() => CommandManager.InvalidateRequerySuggested();

        /// <summary>
        /// Handlers attach to CommandManager.RequerySuggested, so RaiseCanExecuteChanged makes
        /// every command wired this way re-evaluate, not only this one.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter) => _execute(parameter);
    }
}
