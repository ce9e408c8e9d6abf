using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Security.Principal;

namespace InstallerUX
{
    /// <summary>
    /// Answers whether the current user is an administrator and whether the setup can be
    /// elevated. The answers are worked out once; Preload does it early so that no click waits.
    /// </summary>
    public static class PermissionHelper
    {
        private static bool mLoaded = false;
        private static bool? mCurrentUserIsAdmin;
        private static bool? mCanElevate;
        private static readonly object mLock = new object();

        public static void Preload()
        {
            lock (mLock)
            {
                if (mLoaded)
                    return;

                mCurrentUserIsAdmin = FindCurrentUserIsAdmin();
                // An administrator can always elevate; with UAC off, nobody else can
                mCanElevate = mCurrentUserIsAdmin == true ? true : FindUacEnabled();
                mLoaded = true;
            }
        }

        /// <summary>
        /// Whether the user belongs to the administrators group, elevated or not.
        /// </summary>
        public static Utils.Result CurrentUserIsAdmin
        {
            get
            {
                Preload();
                return ToResult(mCurrentUserIsAdmin);
            }
        }

        /// <summary>
        /// Whether the setup can get administrator rights: the user is an administrator, or UAC
        /// is on and can ask for an administrator's credentials.
        /// </summary>
        public static Utils.Result CanElevate
        {
            get
            {
                Preload();
                return ToResult(mCanElevate);
            }
        }

        private static Utils.Result ToResult(bool? value)
        {
            return value.HasValue ? (Utils.Result)value.Value : Utils.Result.Unknown;
        }

        private static bool? FindCurrentUserIsAdmin()
        {
            var administrators = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

            // The token of an unelevated administrator hides the group, so the account's groups are read first
            try
            {
                using (var user = UserPrincipal.Current)
                {
                    return user.GetAuthorizationGroups().Any(g => administrators.Equals(g.Sid));
                }
            }
            catch
            {
            }

            try
            {
                return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(administrators);
            }
            catch
            {
                return null;
            }
        }

        private static bool? FindUacEnabled()
        {
            var key = RegistryCheck.OpenKey("HKLM\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Policies\\System", RegistryCheck.Section.Default);
            if (key == null)
                return null;

            try
            {
                return (int)key.GetValue("EnableLUA", 1) != 0;
            }
            catch
            {
                return null;
            }
            finally
            {
                key.Close();
            }
        }
    }
}
