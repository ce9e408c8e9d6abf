using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Utils;

namespace XLstatLicenseManager.Utils
{
    /// <summary>
    /// Base of the view models: property change notification, a busy state that blocks the
    /// commands it creates, and the info, error and dialog requests that the window shows.
    /// </summary>
    public abstract class UserInteractionHandler : INotifyPropertyChanged
    {

        List<IRaisableCommand> mCommands = new List<IRaisableCommand>();
        List<UserInteractionHandler> mBoundHandlers = new List<UserInteractionHandler>();
        int mBusyCount;


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised with a message for the user to read.
        /// </summary>
        public event Action<string> InfoRaised;

        /// <summary>
        /// Raised with an error message for the user.
        /// </summary>
        public event Action<string> ErrorRaised;

        /// <summary>
        /// Raised to show a dialog; the action, if any, runs once it is closed.
        /// </summary>
        public event Action<IDialogViewModel, Action> DialogRequested;


        /// <summary>
        /// True while one of this handler's commands, or of a bound handler's, runs.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return mBusyCount > 0 || mBoundHandlers.Exists(h => h.IsBusy);
            }
        }

        /// <summary>
        /// Makes this handler busy whenever the other one is.
        /// </summary>
        protected void BindIsBusyState(UserInteractionHandler other)
        {
            mBoundHandlers.Add(other);
            other.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(IsBusy))
                {
                    OnBusyChanged();
                }
            };
        }

        /// <summary>
        /// A command that runs execute without blocking, and cannot run while this handler is
        /// busy or canExecute is false. An exception it throws is raised as an error message.
        /// </summary>
        protected IRaisableCommand CreateBoundAsyncCommand(Func<object, Task> execute, Predicate<object> canExecute = null)
        {
            var command = new AsyncCommand(this, execute, canExecute);
            mCommands.Add(command);
            return command;
        }

        /// <summary>
        /// Re-evaluates whether the command held by the named property can run.
        /// </summary>
        protected void OnCommandConditionChanged(string commandName)
        {
            var command = GetType().GetProperty(commandName)?.GetValue(this) as IRaisableCommand;
            command?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Passes the child's messages and dialog requests on as this handler's own.
        /// </summary>
        protected void HandleMessages(UserInteractionHandler child)
        {
            child.InfoRaised += RaiseInfo;
            child.ErrorRaised += RaiseError;
            child.DialogRequested += RequestDialog;
        }

        protected void RequestDialog(IDialogViewModel dialog, Action onClosed = null)
        {
            DialogRequested?.Invoke(dialog, onClosed);
        }

        protected void RaiseInfo(string message)
        {
            InfoRaised?.Invoke(message);
        }

        protected void RaiseError(string message)
        {
            ErrorRaised?.Invoke(message);
        }

        /// <summary>
        /// Sets the field and raises PropertyChanged; false when the value was already there.
        /// </summary>
        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Sets a property through its private setter and raises PropertyChanged.
        /// </summary>
        protected void Set(string propertyName, object value)
        {
            GetType().GetProperty(propertyName).SetValue(this, value);
            OnPropertyChanged(propertyName);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        void OnBusyChanged()
        {
            OnPropertyChanged(nameof(IsBusy));
            mCommands.ForEach(c => c.RaiseCanExecuteChanged());
        }


        class AsyncCommand : IRaisableCommand
        {

            UserInteractionHandler mOwner;
            Func<object, Task> mExecute;
            Predicate<object> mCanExecute;


            public AsyncCommand(UserInteractionHandler owner, Func<object, Task> execute, Predicate<object> canExecute)
            {
                mOwner = owner;
                mExecute = execute;
                mCanExecute = canExecute;
            }


            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter)
            {
                return !mOwner.IsBusy && (mCanExecute == null || mCanExecute(parameter));
            }

            public async void Execute(object parameter)
            {
                mOwner.mBusyCount++;
                mOwner.OnBusyChanged();
                try
                {
                    await mExecute(parameter);
                }
                catch (Exception ex)
                {
                    mOwner.RaiseError(ex.Message);
                }
                finally
                {
                    mOwner.mBusyCount--;
                    mOwner.OnBusyChanged();
                }
            }

            public void RaiseCanExecuteChanged()
            {
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }

        }

    }

}
