/*
 * Runs xlc.exe as a child process for each license operation and turns its exit codes and output
 * into results or exceptions. GetStatusAsync runs two commands and parses the key: value lines of
 * the status output into a LicenseStatusModel. The other operations go through
 * CommandLine.RunViaShellAsync, optionally elevated, and pass their exit code to ThrowOnError.
 * ThrowOnError raises the specific exceptions that callers use to retry elevated or to go offline.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using XLstatLicenseManager.Localization;
using XLstatLicenseManager.Utils;

namespace XLstatLicenseManager.Models
{

    public class XLC
    {

        public XLC(InstallationModel install)
        {
            ExecutablePath = Path.Combine(install.RootFolder, "xlc.exe");
        }


        public string ExecutablePath { get; private set; }

        public async Task<LicenseStatusModel> GetStatusAsync()
        {
            var is_activated_output = await CommandLine.RunAsync(ExecutablePath, "isactivated");
            // isactivated answers through its exit code. Codes 0 and 9 both count as not
            // activated, and any other code counts as activated. Its exit code never throws, so
            // the status command runs either way.
            var is_activated = is_activated_output.ExitCode != 0 && is_activated_output.ExitCode != 9;

            var status_output = await CommandLine.RunAsync(ExecutablePath, "status", "--light");
            ThrowOnError(Strings.MessageFailedStatus, status_output.ExitCode);
            // The MaxValue defaults keep HasExpiration and HasEndOfUpdates false when the output
            // has no date lines.
            var status = new LicenseStatusModel
            {
                Expiration = DateTime.MaxValue,
                EndOfUpdates = DateTime.MaxValue,
                IsActivated = is_activated
            };
            foreach (var line in new LineReader(() => new StringReader(status_output.Stdout)))
            {
                if (!String.IsNullOrWhiteSpace(line))
                {
                    // Splitting into at most two parts keeps colons inside the value. For example,
                    // "Alias_Name: a:b" gives the key "Alias_Name" and the value "a:b". Lines
                    // without a colon and unknown keys are ignored.
                    var parts = line.Split(new[] { ':' }, 2);
                    if (parts.Length == 2)
                    {
                        switch (parts[0].Trim())
                        {
                            case "Client_HostID":
                                status.HostId = parts[1].Trim();
                                break;
                            case "License_Status":
                                status.Status = parts[1].Trim();
                                break;
                            case "License_Domain":
                                status.Domain = parts[1].Trim();
                                break;
                            case "Expiration":
                                status.Expiration = ParseDate(parts[1].Trim());
                                break;
                            case "Maintenance_Expiration":
                                status.EndOfUpdates = ParseDate(parts[1].Trim());
                                break;
                            case "Alias_Name":
                                status.Alias = parts[1].Trim();
                                break;
                            case "Error_Code":
                                // The code is turned into a message here, so Error holds text, and
                                // a code of 0 leaves it null.
                                status.Error = Error.GetMessage(IntHelper.ParseOrDefault(parts[1].Trim()));
                                break;
                        }
                    }
                }
            }
            return status;
        }


        public async Task ActivateLicenseAsync(string licenseKey, bool elevate = false)
        {
            var exit_code = await CommandLine.RunViaShellAsync(ExecutablePath, new[] { "activate", "-k", licenseKey.Trim(), "-l" }, elevate);
            ThrowOnError(Strings.MessageFailedActivate, exit_code);
        }

        public async Task<string> ActivateLicenseOfflineAsync(string licenseKey)
        {
            // GetTempFileName creates an empty file, and its path goes to xlc.exe with -f to
            // receive the output. The finally block deletes the file whether or not the command
            // failed and ignores any error from the delete.
            var temp = Path.GetTempFileName();
            try
            {
                var exit_code = await CommandLine.RunViaShellAsync(ExecutablePath, new[] { "activate", "-o", "-l", "-k", licenseKey.Trim(), "-f", temp });
                ThrowOnError(Strings.MessageFailedActivate, exit_code);
                return File.ReadAllText(temp);
            }
            finally
            {
                try
                {
                    File.Delete(temp);
                }
                catch { }
            }
        }

        public async Task DeactivateLicenseAsync(bool elevate = false)
        {
            var exit_code = await CommandLine.RunViaShellAsync(ExecutablePath, new[] { "deactivate", "--light" }, elevate);
            ThrowOnError(Strings.MessageFailedDeactivate, exit_code);
        }

        public async Task<string> DeactivateLicenseOfflineAsync(bool elevate = false)
        {
            var temp = Path.GetTempFileName();
            try
            {
                var exit_code = await CommandLine.RunViaShellAsync(ExecutablePath, new[] { "deactivate", "-o", "-l", "-f", temp }, elevate);
                ThrowOnError(Strings.MessageFailedDeactivate, exit_code);
                return File.ReadAllText(temp);
            }
            finally
            {
                try
                {
                    File.Delete(temp);
                }
                catch { }
            }
        }

        public async Task RefreshLicenseAsync(bool elevate = false)
        {
            var exit_code = await CommandLine.RunViaShellAsync(ExecutablePath, new[] { "refresh", "--light" }, elevate);
            ThrowOnError(Strings.MessageFailedRefresh, exit_code);
        }

        public async Task ImportLicenseAsync(string filePath, bool elevate = false)
        {
            var exit_code = await CommandLine.RunViaShellAsync(ExecutablePath, new[] { "import", "-l", "-f", filePath }, elevate);
            ThrowOnError(Strings.MessageFailedImport, exit_code);
        }



        /// <summary>
        /// A zero exit code returns without throwing. Otherwise the message is the operation text,
        /// then the colon separator, then the code's message. For example, code 7 during activation
        /// gives MessageFailedActivate + separator + ErrorCommTls inside a CommunicationException.
        /// Codes other than 5 to 8 give a plain Exception.
        /// </summary>
        static void ThrowOnError(string operation, int exitCode)
        {
            if (exitCode != 0)
            {
                var message = operation + Strings.ColonSeparator + Error.GetMessage(exitCode);
                if (Error.IsCommunicationError(exitCode))
                {
                    throw new CommunicationException(message);
                }
                if (Error.IsElevationRequired(exitCode))
                {
                    throw new ElevationRequiredException(message);
                }
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Accepts only the yyyy-MM-dd layout under the invariant culture. Any other text, an empty
        /// value included, returns DateTime.MinValue instead of throwing, and HasExpiration treats
        /// that as no date.
        /// </summary>
        static DateTime ParseDate(string dateString)
        {
            try
            {
                return DateTime.ParseExact(dateString, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }



    }

    /// <summary>
    /// Thrown by ThrowOnError for code 5. The view models catch it and repeat the operation with
    /// elevate set to true.
    /// </summary>
    public class ElevationRequiredException : Exception
    {
        public ElevationRequiredException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown for codes 6 to 8. LicenseControlViewModel catches it and switches to the offline
    /// activation or deactivation flow.
    /// </summary>
    public class CommunicationException : Exception
    {
        public CommunicationException(string message)
            : base(message)
        {
        }
    }

}
