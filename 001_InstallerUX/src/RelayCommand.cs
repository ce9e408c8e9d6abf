/*
 * Implements ICommand by forwarding Execute and CanExecute to delegates given at construction.
 * Each CanExecuteChanged subscriber is registered twice: with CommandManager.RequerySuggested, so
 * a global WPF requery notifies it, and in a private delegate, so RaiseCanExecuteChanged can
 * notify only this command's subscribers.
 */
using System;
using System.Windows.Input;
using System.Diagnostics;

namespace InstallerUX
{
    /// <summary>
    /// A command whose sole purpose is to 
    /// relay its functionality to other
    /// objects by invoking delegates. The
    /// default return value for the CanExecute
    /// method is 'true'.
    /// </summary>
    public class RelayCommand : ICommand
    {
        readonly Action<object> execute;
        readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute) : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Mirrors the subscribers added through CanExecuteChanged, so this command can raise the
        /// event on its own.
        /// </summary>
        private EventHandler privateCanExecuteHandler;
        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
                this.privateCanExecuteHandler += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
                this.privateCanExecuteHandler -= value;
            }
        }

        public void RaiseCanExecuteChanged()
        {
            if (privateCanExecuteHandler != null)
            {
                // Invoked with null event args; handlers must not rely on them.
                privateCanExecuteHandler(this, null);
            }
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // Without a predicate the command is always enabled, whatever the parameter.
            return canExecute == null ? true : canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
