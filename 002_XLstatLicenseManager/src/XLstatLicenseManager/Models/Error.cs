/*
 * Maps the integer exit codes from xlc.exe to localized messages and sorts two groups of them into
 * kinds. XLC.ThrowOnError combines GetMessage with IsCommunicationError and IsElevationRequired to
 * pick which exception to throw. XLC.GetStatusAsync uses GetMessage to turn the Error_Code line of
 * the status output into text.
 */
using XLstatLicenseManager.Localization;

namespace XLstatLicenseManager.Models
{
    public static class Error
    {

        /// <summary>
        /// Codes 6 to 8 are the three License Server communication failures. XLC turns them into
        /// CommunicationException, and LicenseControlViewModel answers that by falling back to the
        /// offline flow.
        /// </summary>
        public static bool IsCommunicationError(int code)
        {
            return code == 6
                || code == 7
                || code == 8;
        }

        /// <summary>
        /// Only code 5 leads to ElevationRequiredException, after which the view models repeat the
        /// command with elevate set to true.
        /// </summary>
        public static bool IsElevationRequired(int code)
        {
            return code == 5;
        }

        public static string GetMessage(int code)
        {
            // Zero means success and yields null, so an Error_Code of 0 in the status output
            // leaves LicenseStatusModel.Error null.
            if (code == 0) return null;
            switch (code)
            {

            //  General:

            case 1:
                return Strings.ErrorTryAgain;
            case 2:
                return Strings.ErrorInvalidKey;
            case 3:
                return Strings.ErrorNotFound;
            case 4:
                return Strings.ErrorAccessDenied;
            case 5:
                return Strings.ErrorAdminRequired;

            //  Communication with the License Server:

            case 6:
                return Strings.ErrorComm;
            case 7:
                return Strings.ErrorCommTls;
            case 8:
                return Strings.ErrorCommProxy;

            //  License administration:

            case 9:
                return Strings.ErrorNoLicense;
            case 10:
                return Strings.ErrorLimitReached;
            case 11:
                return Strings.ErrorLicenseSuspended;
            case 12:
                return Strings.ErrorLicenseRevoked;
            case 13:
                return Strings.ErrorFeatureDenied;
            case 14:
                return Strings.ErrorClientDenied;
            case 15:
                return Strings.ErrorLicenseExpired;
            case 16:
                return Strings.ErrorMaintenanceExpired;
            case 17:
                return Strings.ErrorInvalidTime;
            case 18:
                return Strings.ErrorInvalidServerLicense;
            case 19:
                return Strings.ErrorInvalidResponseFile;
            case 20:
                return Strings.ErrorAlreadyActivated;
            case 21:
                return Strings.ErrorTamperDetected;
            case 22:
                return Strings.ErrorHardwareChange;

            //  Internal:

            case 100:
                return Strings.ErrorOutOfMemory;
            case 101: case 102:
                return Strings.ErrorInternal;

            //  XLSTAT:

            case 210:
                return Strings.ErrorExcelRunning;
            case 223:
                return Strings.ErrorTrialUsed;

            // Any code not listed, for example 42, is formatted into the ErrorUnknown template as
            // "42" instead of failing.
            default:
                return string.Format(Strings.ErrorUnknown, code.ToString());

            }
        }

    }

}
