/*
 * Runs the activate, deactivate and refresh commands against XLC, then reloads the shared
 * LicenseStatusViewModel so the shown state follows each change. Each operation tries the online
 * command first and repeats it elevated after ElevationRequiredException. Activation and
 * deactivation switch to an offline exchange after CommunicationException or when IsOffline is
 * set. The offline path shows an OfflineOperationViewModel dialog with the response text from
 * xlc.exe.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using XLstatLicenseManager.Localization;
using XLstatLicenseManager.Models;

namespace XLstatLicenseManager.ViewModels
{
    public class LicenseControlViewModel : Utils.UserInteractionHandler
    {

        XLC mXLC;
        LicenseStatusViewModel mStatus;


        public LicenseControlViewModel(XLC xlc, LicenseStatusViewModel status)
        {
            mXLC = xlc;
            mStatus = status;
            BindIsBusyState(status);

            // The can-execute conditions read status.Status each time they are asked. Activate
            // needs a missing or not-activated status. Refresh needs an activated status and
            // online mode. Deactivate needs an activated status.
            ActivateLicense = CreateBoundAsyncCommand(async (key) => await ActivateLicenseAsync((string)key), _ => !(status?.Status?.IsActivated).GetValueOrDefault());
            RefreshLicense = CreateBoundAsyncCommand(async (_) => await RefreshLicenseAsync(), _ => !IsOffline && (status?.Status?.IsActivated).GetValueOrDefault());
            DeactivateLicense = CreateBoundAsyncCommand(async (_) => await DeactivateLicenseAsync(), _ => (status?.Status?.IsActivated).GetValueOrDefault());
        }



        bool _IsOffline;
        public bool IsOffline
        {
            get
            {
                return _IsOffline;
            }
            set
            {
                // Only a reported change re-evaluates RefreshLicense, since it is the only command
                // whose condition reads IsOffline.
                if (Set(ref _IsOffline, value))
                {
                    OnCommandConditionChanged(nameof(RefreshLicense));
                }
            }
        }


        public ICommand ActivateLicense { get; private set; }

        public async Task ActivateLicenseAsync(string key)
        {
            if (String.IsNullOrWhiteSpace(key))
            {
                throw new Exception(Strings.MessageEnterKey);
            }

            // Defined once so that explicit offline mode and a communication failure run the same
            // flow. It does not refresh the status and leaves that to
            // ImportActivationResponseAsync, which the dialog receives.
            Func<Task> offlineProcess = async () =>
            {
                var response = await mXLC.ActivateLicenseOfflineAsync(key);
                var vm = new OfflineOperationViewModel(true, response, ImportActivationResponseAsync);
                HandleMessages(vm);
                RequestDialog(vm);
            };

            if (IsOffline)
            {
                await offlineProcess();
            }
            else
            {
                var retry_elevated = false;
                try
                {
                    await mXLC.ActivateLicenseAsync(key);
                }
                catch (CommunicationException)
                {
                    // A communication failure on the first, non-elevated try switches to offline
                    // and returns before the status refresh and the activated message.
                    await offlineProcess();
                    return;
                }
                catch (ElevationRequiredException)
                {
                    retry_elevated = true;
                }
                // The elevated retry sits outside the try block, so any failure from it,
                // communication errors included, goes to the caller and skips the refresh.
                if (retry_elevated)
                {
                    await mXLC.ActivateLicenseAsync(key, true);
                }

                await mStatus.RefreshAsync(mXLC);
                RaiseInfo(Strings.MessageActivated);
            }
        }

        public async Task ImportActivationResponseAsync(string responsePath)
        {
            try
            {
                await mXLC.ImportLicenseAsync(responsePath);
            }
            catch (ElevationRequiredException)
            {
                // Retried elevated only for code 5; other import errors go to the caller.
                await mXLC.ImportLicenseAsync(responsePath, elevate: true);
            }

            await mStatus.RefreshAsync(mXLC);
            RaiseInfo(Strings.MessageActivated);
        }


        public ICommand DeactivateLicense { get; private set; }

        public async Task DeactivateLicenseAsync()
        {
            // The elevated flag carries over from the online attempt, so if the elevated online
            // retry hit a communication error, the offline command starts elevated. A non-elevated
            // offline attempt that needs elevation is retried once elevated, while an elevated one
            // rethrows.
            Func<bool, Task> offlineProcess = async (elevated) =>
            {
                string response;
                try
                {
                    response = await mXLC.DeactivateLicenseOfflineAsync(elevated);
                }
                catch (ElevationRequiredException)
                {
                    if (!elevated)
                    {
                        response = await mXLC.DeactivateLicenseOfflineAsync(true);
                    }
                    else
                    {
                        throw;
                    }
                }

                var vm = new OfflineOperationViewModel(false, response, null);
                HandleMessages(vm);
                // The success message and status refresh are put in the callback given to
                // RequestDialog instead of running straight away.
                RequestDialog(vm,
                    () =>
                    {
                        RaiseInfo(Strings.MessageDeactivated);
                        mStatus.Refresh.Execute(null);
                    }
                );
            };

            if (IsOffline)
            {
                await offlineProcess(false);
            }
            else
            {
                var retry_elevation = false;
                try
                {
                    // The nested try lets a CommunicationException from either the plain or the
                    // elevated deactivation reach the offline fallback.
                    try
                    {
                        await mXLC.DeactivateLicenseAsync();
                    }
                    catch (ElevationRequiredException)
                    {
                        retry_elevation = true;
                        await mXLC.DeactivateLicenseAsync(true);
                    }
                }
                catch (CommunicationException)
                {
                    await offlineProcess(retry_elevation);
                    return;
                }

                await mStatus.RefreshAsync(mXLC);
                RaiseInfo(Strings.MessageDeactivated);
            }
        }


        public ICommand RefreshLicense { get; private set; }

        public async Task RefreshLicenseAsync()
        {
            try
            {
                await mXLC.RefreshLicenseAsync();
            }
            catch (ElevationRequiredException)
            {
                await mXLC.RefreshLicenseAsync(true);
            }

            await mStatus.RefreshAsync(mXLC);
        }

    }
}
