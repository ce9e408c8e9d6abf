using System;
using System.IO;
using System.Threading.Tasks;
using Utils;
using XLstatLicenseManager.Localization;
using XLstatLicenseManager.Models;
using XLstatLicenseManager.ViewModels;
using Xunit;

namespace XLstatLicenseManager.Tests
{
    /// <summary>
    /// The licence manager as its window creates it, running the xlc stand-in beside it.
    /// </summary>
    public class MainWindowViewModelTests
    {

        /// <summary>
        /// A 20 second bound, so a missing event fails the test instead of hanging it.
        /// </summary>
        static T Wait<T>(TaskCompletionSource<T> source)
        {
            Assert.True(source.Task.Wait(20000), "timed out");
            return source.Task.Result;
        }

        static string NextError(MainWindowViewModel model, Action action)
        {
            var error = new TaskCompletionSource<string>();
            // Subscribed before the action, so an error raised at once is not missed; TrySetResult
            // ignores later errors.
            model.ErrorRaised += message => error.TrySetResult(message);
            action();
            return Wait(error);
        }

        static MainWindowViewModel CreateLoaded()
        {
            var model = new MainWindowViewModel();
            var loaded = new TaskCompletionSource<bool>();
            // Subscribed before Status is checked, so a load ending between the check and the wait
            // is not missed.
            model.LicenseStatus.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == "IsBusy" && !model.LicenseStatus.IsBusy)
                    loaded.TrySetResult(true);
            };
            // The status may already be loaded when the constructor returns.
            if (model.LicenseStatus.Status == null)
                Wait(loaded);
            return model;
        }

        [Fact]
        public void TheStatusShowsNotActivatedWithAHostId()
        {
            var status = CreateLoaded().LicenseStatus.Status;
            Assert.False(status.IsActivated);
            Assert.False(string.IsNullOrEmpty(status.HostId));
            Assert.Equal(Strings.ErrorNoLicense, status.Error);
            Assert.False(status.HasExpiration);
        }

        [Fact]
        public void OnlineActivationFallsBackToTheOfflineDialogWhoseResponseIsRefused()
        {
            var model = CreateLoaded();
            var dialog = new TaskCompletionSource<IDialogViewModel>();
            model.DialogRequested += (vm, onClosed) => dialog.TrySetResult(vm);

            // The key has surrounding spaces; the request asserted below shows it without them.
            Assert.True(model.LicenseControl.ActivateLicense.CanExecute(" AB12 CD34 "));
            model.LicenseControl.ActivateLicense.Execute(" AB12 CD34 ");
            // Online activation fails here, so the view model asks for the offline dialog through
            // DialogRequested.
            var offline = Assert.IsType<OfflineOperationViewModel>(Wait(dialog));
            Assert.True(offline.IsActivation);
            Assert.Contains("Key: AB12 CD34" + Environment.NewLine, offline.Request);
            Assert.Contains(model.LicenseStatus.Status.HostId, offline.Request);

            // Validating without a response file asks for one.
            Assert.Equal(Strings.MessageSelectFile, NextError(model, () => offline.Validate.Execute(null)));

            // A new temporary file is empty, so it is refused as an invalid response.
            offline.ResponsePath = Path.GetTempFileName();
            Assert.Equal(Strings.MessageFailedImport + Strings.ColonSeparator + Strings.ErrorInvalidResponseFile,
                NextError(model, () => offline.Validate.Execute(null)));
        }

        [Fact]
        public void AnEmptyKeyAsksForOne()
        {
            var model = CreateLoaded();
            // A blank key is refused with a request for a key.
            Assert.Equal(Strings.MessageEnterKey, NextError(model, () => model.LicenseControl.ActivateLicense.Execute("  ")));
        }

        [Fact]
        public void DeactivationAndRefreshReportNoLicense()
        {
            var model = CreateLoaded();
            // With no licence both commands are disabled, yet running them still reports
            // ErrorNoLicense.
            Assert.False(model.LicenseControl.DeactivateLicense.CanExecute(null));
            Assert.False(model.LicenseControl.RefreshLicense.CanExecute(null));

            Assert.Equal(Strings.MessageFailedDeactivate + Strings.ColonSeparator + Strings.ErrorNoLicense,
                NextError(model, () => model.LicenseControl.DeactivateLicense.Execute(null)));
            Assert.Equal(Strings.MessageFailedRefresh + Strings.ColonSeparator + Strings.ErrorNoLicense,
                NextError(model, () => model.LicenseControl.RefreshLicense.Execute(null)));
        }

    }
}
