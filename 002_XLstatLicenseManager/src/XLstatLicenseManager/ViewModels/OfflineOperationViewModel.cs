using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Utils;
using XLstatLicenseManager.Localization;

namespace XLstatLicenseManager.ViewModels
{
    /// <summary>
    /// The offline exchange: shows the request for the user to send, and for an activation imports
    /// the response file the user brings back.
    /// </summary>
    public class OfflineOperationViewModel : XLstatLicenseManager.Utils.UserInteractionHandler, IDialogViewModel
    {

        Func<string, Task> mImport;


        public OfflineOperationViewModel(bool activation, string request, Func<string, Task> import)
        {
            IsActivation = activation;
            Request = request;
            mImport = import;

            Validate = CreateBoundAsyncCommand(async (_) => await ValidateAsync(), _ => IsActivation);
            Close = CreateBoundAsyncCommand((_) =>
            {
                CloseRequested?.Invoke(this, EventArgs.Empty);
                return Task.FromResult(0);
            });
        }


        public event EventHandler CloseRequested;

        public bool IsActivation { get; private set; }

        /// <summary>
        /// The request to send to the license server from a computer that reaches it.
        /// </summary>
        public string Request { get; private set; }

        string mResponsePath;
        public string ResponsePath
        {
            get
            {
                return mResponsePath;
            }
            set
            {
                Set(ref mResponsePath, value);
            }
        }

        /// <summary>
        /// Imports the response file, then asks to close.
        /// </summary>
        public ICommand Validate { get; private set; }

        public ICommand Close { get; private set; }


        public async Task ValidateAsync()
        {
            if (String.IsNullOrWhiteSpace(ResponsePath))
            {
                throw new Exception(Strings.MessageSelectFile);
            }
            await mImport(ResponsePath);
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

    }

}
