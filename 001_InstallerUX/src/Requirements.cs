/*
 * Decides whether installation can proceed and which warnings to show, caching both in static
 * fields. CheckErrors stores one Error, chosen as the first failing condition in a fixed priority
 * order; CheckWarnings rebuilds the whole warning list. Both read the shared Excel detection, so
 * it must be loaded first or every check sees no Excel. Result and Warnings compute only on first
 * read, while Check recomputes both.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using InstallerUX.Localization;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUX
{
    public static class Requirements
    {
        public static Error Check()
        {
            CheckErrors();
            CheckWarnings();
            return mResult;
        }

        /// <summary>
        /// Computes only while the result is still Undefined; after later state changes,
        /// CheckErrors or Check must be called explicitly.
        /// </summary>
        public static Error Result
        {
            get
            {
                if (mResult == Error.Undefined)
                    CheckErrors();
                return mResult;
            }
        }

        public static WarningList Warnings
        {
            get
            {
                if (mWarnings == null)
                    CheckWarnings();
                return mWarnings;
            }
        }

        // Fill the mResult attribute
        public static void CheckErrors()
        {
            // Check if Excel installed
            if (!XLSTATBA.Excel.HasExcel())
            {
                // The branch order sets the priority: missing Excel is reported even when an old
                // version is also present.
                mResult = Error.NoExcel;
                XLSTATBA.Log("Excel was not found on the user's computer.", LogLevel.Error);
            }
            // Check for an old, already-installed XLSTAT version
            else if (XLSTATBA.Bundle.HasOldXLSTATVersion)
            {
                mResult = Error.OldVersionDetected;
                XLSTATBA.Log("Old XLSTAT version was detected on computer.", LogLevel.Error);
            }
            // Elevation check: rights are insufficient when elevation is impossible
            // and Excel comes from the Microsoft Store or Windows is older than 7
            else if (PermissionHelper.CanElevate.IsNo() && (XLSTATBA.Excel.HasExcelFromStore() || !Utils.IsW7Plus()))
            {
                mResult = Error.InsufficientRights;
                XLSTATBA.Log("User has insufficient rights for the installation.", LogLevel.Error);
            }
            else
            {
                mResult = Error.None;
                XLSTATBA.Log("Installation conditions pass.", LogLevel.Verbose);
            }
        }

        // Fill the mWarnings attribute
        public static void CheckWarnings()
        {
            // Each Warning takes a short id as its first argument; Telemetry.GetWarnings sends
            // exactly these ids when this list is given to SetWarningList.
            var warnings = new List<Warning>();

            // Check for WPS Office which mocks the Excel COM Object
            if (CheckHasWPS())
            {
                warnings.Add(new Warning("WPS",
                    UIStrings.titleWarningWPS,
                    UIStrings.textWarningWPS,
                    ""));
            }

            // Check for Microsoft Forms if we install the legacy Add-in
            if (XLSTATBA.Excel.HasWin32Excel() &&
                !CheckHasFM20() &&
                !XLSTATBA.Excel.HasExcel("2013")) // We always have FM20 for Excel 2013
            {
                // Added only when all three conditions hold: a desktop Excel exists, FM20 is not
                // found, and there is no 2013 entry.
                warnings.Add(new Warning("FM2",
                    UIStrings.titleWarningFM20,
                    UIStrings.textWarningFM20,
                    ""));
            }

            // Compatibility with UWP Excel
            if (XLSTATBA.Excel.HasExcelFromStore())
            {
                // The two Store warnings exclude each other: UW2 when desktop Excel also exists,
                // UWP otherwise; both use urlWarningUWP.
                if (XLSTATBA.Excel.HasWin32Excel())
                {
                    warnings.Add(new Warning("UW2",
                        UIStrings.titleWarningUWPWin32,
                        UIStrings.textWarningUWPWin32,
                        UIStrings.urlWarningUWP));
                }
                else
                {
                    warnings.Add(new Warning("UWP",
                        UIStrings.titleWarningUWP,
                        UIStrings.textWarningUWP,
                        UIStrings.urlWarningUWP));
                }
            }

            // Check for the policy disabling add-in UI customization
            if (CheckHasDisabledAddinsUIPolicy())
            {
                warnings.Add(new Warning("DUIP",
                    UIStrings.titleWarningDUIP,
                    UIStrings.textWarningDUIP,
                    UIStrings.urlWarningDUIP));
            }

            // Replaces any earlier list, so repeated calls do not accumulate duplicates.
            mWarnings = new WarningList(warnings);
        }

        /// <summary>
        /// Probes both runtime architectures in both registry views and keeps the largest Minor
        /// value; it returns true only for 0 through 9. Example: x86 minor 0 and x64 minor 24 give
        /// 24, so false; no key at all leaves -1, also false.
        /// </summary>
        private static bool CheckHasVC2015()
        {
            int minor = -1;

            var readRuntimeMinor = new Action<string, RegistryCheck.Section>
            (
                (arch, section) =>
                {
                    try
                    {
                        // Try to access with specified access rights
                        Microsoft.Win32.RegistryKey key = RegistryCheck.OpenKey(@"HKLM\Software\Microsoft\VisualStudio\14.0\VC\Runtimes\" + arch,
                                                                    section);
                        if (key != null)
                        {
                            // Access key and retrieve Minor value
                            object value = key.GetValue("Minor", null);
                            // A value that is not an int throws on the cast and is treated like a
                            // missing key by the catch below.
                            if (value != null && (int)value > minor)
                                minor = (int)value;
                            key.Close();
                        }
                    }
                    catch
                    {
                        // Do nothing (no key)
                    }
                }
            );

            // We need the VC redist archi
            readRuntimeMinor.Invoke("x86", RegistryCheck.Section.Registry32);
            readRuntimeMinor.Invoke("x86", RegistryCheck.Section.Registry64);
            readRuntimeMinor.Invoke("x64", RegistryCheck.Section.Registry32);
            readRuntimeMinor.Invoke("x64", RegistryCheck.Section.Registry64);

            return (minor >= 0 && minor < 10); // minor >= 10 is RC and NOT stable
        }

        // Check WPS Office
        private static bool CheckHasWPS()
        {
            bool detected = false;

            // The uninstall key is checked in both registry views, and a hit in either counts.
            if (RegistryCheck.Exists(@"HKCU\Software\Microsoft\Windows\CurrentVersion\Uninstall\Kingsoft Office",
                                     RegistryCheck.Section.Both))
            {
                XLSTATBA.Log("Detected WPS Office by Kingsoft.", LogLevel.Verbose);
                detected = true;
            }

            // Check for WPS Office mocking Excel
            if (!detected)
            {
                // Fallback: any detected Excel whose install folder contains the vendor's name
                // counts as this office suite.
                foreach (ExcelVersion version in XLSTATBA.Excel.GetAll())
                {
                    if (version.InstallFolder.Contains("Kingsoft"))
                    {
                        XLSTATBA.Log("Detected WPS Office by Kingsoft installed as Excel.", LogLevel.Verbose);
                        detected = true;
                        break;
                    }
                }
            }

            return detected;
        }

        // Check OS version for VC2017 redist installation
        private static bool CheckCanInstallVC2017()
        {
            // Major version 10 and any version other than 6.1 return true. Version 6.1 needs a
            // non-empty ServicePack string, so a plain 6.1 returns false. Errors reading the OS
            // version count as allowed.
            try
            {
                OperatingSystem os = Environment.OSVersion;
                if (os.Version.Major == 10)     // Win 10 and Server 2016
                    return true;
                // Win 7 and Server 2008 R2 need SP1 :
                // ServicePack is only set for SP1
                return os.Version.Major != 6 || os.Version.Minor != 1 || !String.IsNullOrEmpty(os.ServicePack);
            }
            catch
            {
                return true;
            }
        }

        // Check Forms 2.0 (FM20)
        private static bool CheckHasFM20()
        {
            // Click-to-run counts as having FM20 without looking at the bundle variables.
            if (XLSTATBA.Excel.HasClickToRun())
                return true;
            string fm20x86 = XLSTATBA.Bundle.GetStringVariable("HasFM20x86", "");
            string fm20x64 = XLSTATBA.Bundle.GetStringVariable("HasFM20x64", "");
            bool hasFM20Bit = false;
            // A bundle variable counts only when Excel of the same bitness is available; with
            // mixed bitness either variable suffices, since HasExcel answers true for Both.
            if (fm20x86.Length != 0
                && XLSTATBA.Excel.HasExcel(ExcelDetection.Bitness.X86))
            {
                hasFM20Bit = true;
            }
            if (hasFM20Bit == false
                && fm20x64.Length != 0
                && XLSTATBA.Excel.HasExcel(ExcelDetection.Bitness.X64))
            {
                hasFM20Bit = true;
            }
            if (hasFM20Bit == false)
            {
                XLSTATBA.Log("FM20 component not found.", LogLevel.Verbose);
            }
            return hasFM20Bit;
        }

        private static bool CheckHasDisabledAddinsUIPolicy()
        {
            // Only entries matching the accumulated bitness are checked, so with no desktop Excel
            // the list is empty and the result is false.
            List<ExcelVersion> allExcels = XLSTATBA.Excel.Get(XLSTATBA.Excel.AvailableBitness);
            foreach (ExcelVersion excel in allExcels)
            {
                // HKCU\SOFTWARE\Policies\Microsoft\Office\{version}\Common\toolbars\excel
                var key = RegistryCheck.OpenKey($@"HKCU\SOFTWARE\Policies\Microsoft\Office\{excel.InternalVersion}\Common\Toolbars\Excel",
                                                RegistryCheck.Section.Registry64);
                if (key != null)
                {
                    object disabled = key.GetValue("noextensibilitycustomizationfromdocument");
                    key.Close();
                    // Only the value 1 reports the policy, and the first version found with it
                    // returns true.
                    if (disabled != null && (int)disabled == 1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #region Attributes

        /// <summary>
        /// Undefined means not yet computed, which is the signal Result checks.
        /// </summary>
        private static Error mResult = Error.Undefined;
        private static WarningList mWarnings = null;

        #endregion
    }
}
