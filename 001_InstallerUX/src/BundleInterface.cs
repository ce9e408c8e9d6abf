/*
 * Wraps a WiX bootstrapper application, passing through its command and engine and turning engine
 * string and version variables into typed properties. The setters write values back as engine
 * string variables, using "1"/"0" or "true"/"" as flags. Detection results (install paths and
 * versions for x86, x64, per-user and UWP) are read lazily, once, and kept in private fields.
 * ReadState combines these cached values into an InstalledState, giving precedence to per-user,
 * then x86, then x64. The cached fields are never refreshed, so a value read before the engine
 * sets its variable stays for the life of the object.
 */
using System;
using System.Linq;

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUX
{
    /*
     * ==========================================================================================
     *                                      Bundle Class
     * ==========================================================================================
     * 
     * Usage: Will be used to communicate with the Bundle setup.
     * 
     * 
     */
    public class BundleInterface
    {
        // cache
        private string mCacheHasInstalledX86 = "notset"; // "" represents "no version", "notset" represents unknown value (not loaded)
        private string mCacheHasInstalledX64 = "notset";
        private string mCacheHasInstalledPerUser = "notset";
        private string mCacheHasInstalledUWP = "notset";
        /// <summary>
        /// Loaded on the first read of Version and kept afterwards; null means it has not been read
        /// yet.
        /// </summary>
        private Version mCacheVersion;
        /// <summary>
        /// Compared against NotSet to decide whether to compute; a NotSet result is not cached, so
        /// it is recomputed on the next call.
        /// </summary>
        private InstallScope mScope;
        private InstallPlatform mPlatform;
        /// <summary>
        /// Null here means either not read yet or absent/unparseable, so a missing or invalid
        /// version is looked up again on every access rather than cached.
        /// </summary>
        private Version mCacheHasInstalledX86vers;
        private Version mCacheHasInstalledX64vers;
        private Version mCachePerUserInstallVersion;
        /// <summary>
        /// Tri-state flag: 0 means not checked yet, 1 means the VersionNT64 variable exists and -1
        /// means it does not.
        /// </summary>
        private int mCacheSystemIs64;

        /*
         * ==========================================================================================
         *                                      Constructor
         * ==========================================================================================
         */
        public BundleInterface(BootstrapperApplication bootstrapper)
        {
            // The bootstrapper is the only dependency; Command and Engine below read through it on
            // each access.
            Bootstrapper = bootstrapper;
        }

        /*
        * ==========================================================================================
        *                                      Proxy Properties
        * ==========================================================================================
        */
        #region Bootstrap
        public BootstrapperApplication Bootstrapper { get; private set; }

        public Command Command
        {
            get { return Bootstrapper.Command; }
        }

        public Engine Engine
        {
            get { return Bootstrapper.Engine; }
        }
        #endregion

        /// <summary>
        /// Version of the running bundle
        /// </summary>
        public Version Version
        {
            get
            {
                if (mCacheVersion == null)
                {
                    // Indexes VersionVariables directly, unlike GetVersionVariable, which returns
                    // null for an undefined variable; the result is kept for later calls.
                    mCacheVersion = Engine.VersionVariables["WixBundleVersion"];
                }
                return mCacheVersion;
            }
        }

        /// <summary>
        /// Tell if the computer is using the x64 architecture (Win64)
        /// </summary>
        public bool IsSystem64bit
        {
            get
            {
                if(mCacheSystemIs64 == 0)
                {
                    // Only presence matters: VersionNT64 being defined at all marks the system as
                    // 64-bit, and its value is ignored.
                    Version vers64 = GetVersionVariable("VersionNT64");
                    if(vers64 != null)
                    {
                        mCacheSystemIs64 = 1;
                    }
                    else
                    {
                        mCacheSystemIs64 = -1;
                    }
                }
                return mCacheSystemIs64 > 0;
            }
        }

        /// <summary>
        /// Tell if the Bundle runs with neither a passive nor a full UI.
        /// </summary>
        public bool IsSilent
        {
            get
            {
                // Any display mode other than Passive or Full counts as silent, so an unknown mode
                // is treated as silent too.
                return Command.Display != Display.Passive && Command.Display != Display.Full;
            }
        }

        /// <summary>
        /// Tell if the UI is displayed, by default
        /// </summary>
        public bool IsFullDisplay
        {
            get
            {
                return Command.Display == Display.Full;
            }
        }

        /// <summary>
        /// Tells if the installer found an older version of XLSTAT
        /// </summary>
        public bool HasOldXLSTATVersion
        {
            get
            {
                // A missing variable yields "" through GetStringVariable, so only a defined,
                // non-empty value counts as found.
                return GetStringVariable("HasOldXLSTATx86") != "" || GetStringVariable("HasOldXLSTATx64") != "";
            }
        }

        /// <summary>
        /// Tells if the installer has found at least one R installation
        /// </summary>
        public bool HasR
        {
            get
            {
                // Any one of the four variables being non-empty is enough to report R as present.
                return GetStringVariable("HasRx86") != "" || GetStringVariable("HasRx64") != "" || GetStringVariable("HasRFilesx86") != "" || GetStringVariable("HasRFilesx64") != "";
            }
        }

        /// <summary>
        /// Gets the default x86 install folder path for this system.
        /// </summary>
        public string DefaultInstallFolderX86
        {
            get
            {
                // FormatString expands the variable references in the stored value, so callers get
                // a concrete path rather than the raw template.
                return Engine.FormatString(GetStringVariable("DefaultX86InstallFolder"));
            }
        }

        /// <summary>
        /// Gets the default x64 install folder path for this system.
        /// </summary>
        public string DefaultInstallFolderX64
        {
            get
            {
                return Engine.FormatString(GetStringVariable("DefaultX64InstallFolder"));
            }
        }

        /// <summary>
        /// Gets the default user-based install folder path of this user.
        /// </summary>
        public string DefaultPerUserInstallFolder
        {
            get
            {
                return Engine.FormatString(GetStringVariable("DefaultUserInstallFolder"));
            }
        }

        /// <summary>
        /// Gets or sets the path to install XLSTAT to.
        /// This property singly defines the target architecture when the bundle's scope is not PerUser.
        /// </summary>
        public string InstallFolder
        {
            get
            {
                // Returns "" when the engine has no InstallFolder variable.
                return GetStringVariable("InstallFolder");
            }
            set
            {
                Engine.StringVariables["InstallFolder"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the will to install the ribbon or not.
        /// </summary>
        public bool InstallRibbon
        {
            get
            {
                // Defaults to "1", so the ribbon is on unless the variable exists with another
                // value; "0", "true" and "" all read as false.
                return GetStringVariable("InstallRibbon", "1") == "1";
            }
            set
            {
                Engine.StringVariables["InstallRibbon"] = value ? "1" : "0";
            }
        }

        /// <summary>
        /// Gets or sets the install scope to use (per-user or machine-scoped).
        /// Per-user installation is reserved for non-admin Excel users.
        /// </summary>
        public bool InstallPerUser
        {
            get
            {
                // Defaults to "0", so the scope is per-machine unless the variable holds exactly
                // "1".
                return GetStringVariable("InstallPerUser", "0") == "1";
            }
            set
            {
                Engine.StringVariables["InstallPerUser"] = value ? "1" : "0";
            }
        }

        /// <summary>
        /// Language code of the installer package to use during the installation.
        /// </summary>
        public string InstallLang
        {
            get
            {
                return GetStringVariable("InstallLang");
            }
            set
            {
                Engine.StringVariables["InstallLang"] = value;
            }
        }

        /// <summary>
        /// Indicates whether XLSTAT should be installed for an Excel from the store.
        /// Note that this will be a side-loading of the add-in, so it must be enabled by an ADMX policy.
        /// </summary>
        public bool InstallForExcelUWP
        {
            get
            {
                // Only emptiness matters here: the setter writes "true" or "", but any non-empty
                // value, even "0", reads as true.
                return GetStringVariable("InstallForUWPExcel").Length > 0;
            }
            set
            {
                Engine.StringVariables["InstallForUWPExcel"] = value ? "true" : "";
            }
        }

        /// <summary>
        /// Indicates whether the install should try to acquire the latest version of R(64bit) to complete the install.
        /// </summary>
        public bool InstallR
        {
            get
            {
                // Uses the same non-empty convention as InstallForExcelUWP.
                return GetStringVariable("InstallR").Length > 0;
            }
            set
            {
                Engine.StringVariables["InstallR"] = value ? "true" : "";
            }
        }

        /// <summary>
        /// Returns defaultValue only when the engine does not define the variable; a defined but
        /// empty variable returns "" instead of the default.
        /// </summary>
        public string GetStringVariable(string variableName, string defaultValue = "")
        {
            if (!Engine.StringVariables.Contains(variableName))
            {
                return defaultValue;
            }
            return Engine.StringVariables[variableName];
        }

        /// <summary>
        /// Null signals an undefined variable; IsSystem64bit relies on that to detect a 32-bit
        /// system.
        /// </summary>
        public Version GetVersionVariable(string variableName)
        {
            if(!Engine.VersionVariables.Contains(variableName))
            {
                return null;
            }
            return Engine.VersionVariables[variableName];
        }

        /// <summary>
        /// Fields other than InstallationDetected are written only when something was found, so
        /// otherwise the caller's state keeps its earlier values. Platform and scope come from
        /// cached helpers, so repeated calls return the first computed answer.
        /// </summary>
        public void ReadState(Models.InstalledState state)
        {
            state.InstallationDetected = HasInstalled;
            if(HasInstalled)
            {
                state.Platform = GetInstalledPlatform();
                state.Scope = GetInstalledScope();
                state.Version = InstalledVersion;
                state.Folder = CurrentInstallFolder;
                state.InstalledForUwp = HasInstalledUWP;
            }
        }

        private bool HasInstalledUWP
        {
            // Any non-empty value of the HasInstalledUWP variable counts as a UWP installation.
            get { return HasInstalledForUWP != ""; }
        }

        private bool HasInstalled
        {
            get
            {
                // True if any of the four detection values is non-empty; the order only decides
                // which cache gets loaded first.
                return HasInstalledPerUser || HasInstalledX64 || HasInstalledX86 || HasInstalledUWP;
            }
        }

        private Version InstalledVersion
        {
            get
            {
                // Precedence is per-user, then x86, then x64. For example, with x86 version 2.0
                // and x64 version 3.0 both present, 2.0 is reported.
                if (PerUserInstallVersion != null) return PerUserInstallVersion;
                if (HasInstalledX86Version != null) return HasInstalledX86Version;
                // HasInstalledX64Version already returns null on a 32-bit system, so this check
                // only short-circuits.
                if (IsSystem64bit && HasInstalledX64Version != null) return HasInstalledX64Version;
                return null;
            }
        }

        private string CurrentInstallFolder
        {
            get
            {
                // Follows the same order as InstalledVersion; an empty path falls through to the
                // next candidate, and the result can still be "" when nothing is installed.
                string path = HasInstalledPerUserPath;
                if (string.IsNullOrEmpty(path)) path = HasInstalledX86Path;
                if (IsSystem64bit && string.IsNullOrEmpty(path)) path = HasInstalledX64Path;
                return path;
            }
        }

        private InstallPlatform GetInstalledPlatform()
        {
            // Computed once, except when PerUserInstallPlatform yields NotSet, which leaves
            // nothing cached. Examples at machine scope: x86 and x64 both installed gives X86,
            // only x64 gives X64, and nothing installed also gives X86.
            if(mPlatform == InstallPlatform.NotSet)
            {
                if (GetInstalledScope() == InstallScope.PerUser) mPlatform = PerUserInstallPlatform;
                // x86 goes first, as in InstalledVersion and CurrentInstallFolder.
                else if (HasInstalledX64 && !HasInstalledX86) mPlatform = InstallPlatform.X64;
                else mPlatform = InstallPlatform.X86;
            }
            return mPlatform;
        }

        private InstallScope GetInstalledScope()
        {
            // Per-user wins over machine scope when both are detected. With no installation,
            // mScope stays NotSet and is re-evaluated on each call.
            if(mScope == InstallScope.NotSet)
            {
                if (HasInstalledPerUser) mScope = InstallScope.PerUser;
                else if (HasInstalledX86 || HasInstalledX64) mScope = InstallScope.PerMachine;
            }
            return mScope;
        }

        #region Cached Variables
        /// <summary>
        /// These flags compare cached path strings with "", so each costs at most one engine
        /// lookup.
        /// </summary>
        private bool HasInstalledX86 { get { return HasInstalledX86Path != ""; } }
        private bool HasInstalledX64 { get { return HasInstalledX64Path != ""; } }
        private bool HasInstalledPerUser { get { return HasInstalledPerUserPath != ""; } }
        private string HasInstalledForUWP
        {
            get
            {
                // "notset" marks a value not yet loaded. Once read, even an empty result is cached
                // and never refreshed, so a read made before detection fills the variable persists
                // for this object's lifetime.
                if(mCacheHasInstalledUWP == "notset")
                {
                    mCacheHasInstalledUWP = GetStringVariable("HasInstalledUWP", "");
                }
                return mCacheHasInstalledUWP;
            }
        }

        private string HasInstalledX86Path
        {
            get
            {
                if(mCacheHasInstalledX86 == "notset")
                {
                    mCacheHasInstalledX86 = GetStringVariable("HasInstalledX86");
                }
                return mCacheHasInstalledX86;
            }
        }

        private Version HasInstalledX86Version
        {
            get
            {
                if(mCacheHasInstalledX86vers == null)
                {
                    string varX86vers = GetStringVariable("HasInstalledX86Version");
                    // An empty or missing value returns null without caching, so the next access
                    // looks it up again.
                    if(varX86vers == "") return null;
                    // On a failed parse the field is set back to null, keeping it in the not-read
                    // state so a later access retries.
                    if(!Version.TryParse(varX86vers, out mCacheHasInstalledX86vers))
                    {
                        mCacheHasInstalledX86vers = null;
                        return null;
                    }
                }
                return mCacheHasInstalledX86vers;
            }
        }

        private string HasInstalledX64Path
        {
            get
            {
                if(mCacheHasInstalledX64 == "notset")
                {
                    // On a 32-bit system the x64 variable is never read; "" is cached, so
                    // HasInstalledX64 stays false.
                    if (!IsSystem64bit)
                    {
                        mCacheHasInstalledX64 = "";
                    }
                    else
                    {
                        mCacheHasInstalledX64 = GetStringVariable("HasInstalledX64");
                    }
                }
                return mCacheHasInstalledX64;
            }
        }

        private Version HasInstalledX64Version
        {
            get
            {
                if(mCacheHasInstalledX64vers == null)
                {
                    // Returns null on a 32-bit system without touching the cache.
                    if(!IsSystem64bit)
                    {
                        return null;
                    }
                    string varX64vers = GetStringVariable("HasInstalledX64Version");
                    if (varX64vers == "") return null;
                    if (!Version.TryParse(varX64vers, out mCacheHasInstalledX64vers))
                    {
                        mCacheHasInstalledX64vers = null;
                        return null;
                    }
                }
                return mCacheHasInstalledX64vers;
            }
        }

        private string HasInstalledPerUserPath
        {
            get
            {
                if(mCacheHasInstalledPerUser == "notset")
                {
                    // Per-user detection takes precedence over the machine-wide results in the
                    // scope, version and folder lookups.
                    mCacheHasInstalledPerUser = GetStringVariable("HasInstalledPerUser", "");
                }
                return mCacheHasInstalledPerUser;
            }
        }

        private Version PerUserInstallVersion
        {
            get
            {
                if(mCachePerUserInstallVersion == null)
                {
                    string varPerUser = GetStringVariable("PerUserInstallVersion");
                    if (varPerUser == "") return null;
                    // Same parse-and-reset handling as the x86 version: an unparseable string is
                    // retried on each access.
                    if (!Version.TryParse(varPerUser, out mCachePerUserInstallVersion))
                    {
                        mCachePerUserInstallVersion = null;
                        return null;
                    }
                }
                return mCachePerUserInstallVersion;
            }
        }

        private InstallPlatform PerUserInstallPlatform
        {
            get
            {
                // Not cached; it is read on each call. Only the exact lowercase strings "x64" and
                // "x86" are recognised. Anything else, such as "X64" or "", gives NotSet, which
                // leaves GetInstalledPlatform uncached.
                string platstr = GetStringVariable("PerUserInstallPlatform");
                if (platstr == "x64") return InstallPlatform.X64;
                if (platstr == "x86") return InstallPlatform.X86;
                return InstallPlatform.NotSet;
            }
        }
        #endregion
    }
}
