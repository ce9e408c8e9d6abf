/*
 * Holds one snapshot of license state, which XLC.GetStatusAsync fills from the xlc.exe status
 * output and LicenseStatusViewModel exposes as Status.
 */
using System;
using XLstatLicenseManager.Localization;

namespace XLstatLicenseManager.Models
{
    public class LicenseStatusModel
    {

        public bool IsActivated { get; set; }

        public string Status { get; set; }
        public string Alias { get; set; }

        public string HostId { get; set; }
        public string UserId { get; set; }
        public string Domain { get; set; }

        public DateTime Expiration { get; set; }
        public DateTime EndOfUpdates { get; set; }
        /// <summary>
        /// Both DateTime.MinValue, which ParseDate returns for an unparsable date, and
        /// DateTime.MaxValue, the default when no date line appears, mean there is no date to show.
        /// </summary>
        public bool HasExpiration
        {
            get
            {
                return Expiration != DateTime.MinValue && Expiration != DateTime.MaxValue;
            }
        }

        public bool HasEndOfUpdates
        {
            get
            {
                return EndOfUpdates != DateTime.MinValue && EndOfUpdates != DateTime.MaxValue;
            }
        }

        public string Error { get; set; }

    }

}
