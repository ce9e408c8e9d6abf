/*
 * Binds the main window to its view model and turns the model's info, error and dialog requests
 * into message boxes and a modal offline dialog owned by this window.
 */
using System;
using System.Windows;
using Utils;
using XLstatLicenseManager.Localization;
using XLstatLicenseManager.ViewModels;

namespace XLstatLicenseManager
{
    public partial class MainWindow : Window
    {

        public MainWindow(MainWindowViewModel model)
        {
            InitializeComponent();
            DataContext = model;

            model.InfoRaised += message => MessageBox.Show(this, message, Strings.TitleMain, MessageBoxButton.OK, MessageBoxImage.Information);
            model.ErrorRaised += message => MessageBox.Show(this, message, Strings.TitleMain, MessageBoxButton.OK, MessageBoxImage.Error);
            model.DialogRequested += ShowDialog;
        }


        /// <summary>
        /// window.ShowDialog blocks until the dialog closes, so onClosed runs only after it is
        /// gone.
        /// </summary>
        void ShowDialog(IDialogViewModel dialog, Action onClosed)
        {
            var window = new OfflineOperationWindow { Owner = this, DataContext = dialog };
            // The view model closes the dialog through this event, without holding a reference to
            // the window.
            dialog.CloseRequested += (sender, e) => window.Close();
            window.ShowDialog();
            onClosed?.Invoke();
        }

    }
}
