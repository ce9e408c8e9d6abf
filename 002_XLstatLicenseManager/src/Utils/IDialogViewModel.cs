using System;

// ReSharper disable once CheckNamespace
namespace Utils
{
    /// <summary>
    /// Provide events that are required in a view model which should be able to trigger the close of a dialog.
    /// </summary>
    public interface IDialogViewModel
    {
        /// <summary>
        /// Triggered when the dialog has been requested to close.
        /// </summary>
        event EventHandler CloseRequested;
    }
}
