using System.Runtime.CompilerServices;
using System.Windows.Input;

// ReSharper disable once CheckNamespace
namespace Utils
{
    /// <summary>
    /// Command that can be programmatically raised.
    /// </summary>
    public interface IRaisableCommand : ICommand
    {
        /// <summary>
        ///  Raise the associated can execute changed event
        /// </summary>
        void RaiseCanExecuteChanged();
    }
}
