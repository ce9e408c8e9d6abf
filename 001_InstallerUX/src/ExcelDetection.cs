/*
 * Builds the installer's picture of which Excel installations exist and their bitness. Load reads
 * bundle string variables for three Excel years in both bitnesses. It tags each entry it finds as
 * click-to-run by comparing its year with the version in the click-to-run registry configuration,
 * and adds a separate entry when a Store package is present. AddExcelVersion folds every desktop
 * entry into one Bitness flag value, which the HasExcel, IsMixedBitness and Get queries read. Load
 * must run before these queries; until then they report no Excel.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUX
{
    /// <summary>
    /// One detected Excel installation; in the shown code only the Store entry built in Load has
    /// IsWin32 false.
    /// </summary>
    public class ExcelVersion
    {
        public string Version { get; set; }
        public string InternalVersion { get; set; }
        public bool IsWin32 { get; set; }
        public bool IsX64 { get; set; }
        public bool IsClickToRun { get; set; }
        public string InstallFolder { get; set; }
        public bool InstallRibbon { get; set; }

        public bool ShowVersionInDisplay { get; set; }
        /// <summary>
        /// Builds the label from flags: Version "2013" with ShowVersionInDisplay and IsX64 set
        /// gives "Excel 2013 (64-bit)". A 2016 entry from Load hides its year and gives "Excel
        /// (64-bit)".
        /// </summary>
        public string DisplayValue
        {
            get
            {
                return "Excel" +
                       (ShowVersionInDisplay ? " " + Version : "") +
                       (IsX64 ? " (64-bit)" : "");
            }
        }

        /// <summary>
        /// Maps IsX64 onto a single-bit flag, so it never returns None or Both.
        /// </summary>
        public ExcelDetection.Bitness GetSelector()
        {
            if (!IsX64)
                return ExcelDetection.Bitness.X86;
            return ExcelDetection.Bitness.X64;
        }

        /// <summary>
        /// None matches nothing, and non-desktop entries match any other selector. Both matches
        /// every desktop entry, and a single-bit selector needs the same bitness, so Get(X64) keeps
        /// 64-bit desktop entries plus any Store entry.
        /// </summary>
        public bool IsMatch(ExcelDetection.Bitness selector)
        {
            if (selector == ExcelDetection.Bitness.None)
                return false;
            if (!IsWin32)
                return true; // not the bitness currently.
            if (selector == ExcelDetection.Bitness.Both)
                return true;
            return GetSelector() == selector;
        }
    };

    public class ExcelDetection
    {
        /// <summary>
        /// Flag values, so Both is the bitwise union (3) of X86 and X64; AddExcelVersion relies on
        /// this when it widens the accumulated value.
        /// </summary>
        public enum Bitness
        {
            None = 0,
            X86 = 1,
            X64 = (1 << 1), // 2
            Both = (X86 | X64) // 3
        };

        public ExcelDetection(Engine engine)
        {
            mEngine = engine;
            mExcels = new List<ExcelVersion>();
        }

        public bool IsLoaded { get { return mLoaded; } }

        public int Count { get { return mExcels.Count; } }

        /// <summary>
        /// Only desktop entries change mAvailableBitness, so a machine with only the Store entry
        /// returns false here.
        /// </summary>
        public bool HasWin32Excel()
        {
            return mAvailableBitness != Bitness.None;
        }

        public bool HasExcelFromStore()
        {
            return mHasUwp;
        }

        public bool HasExcel()
        {
            return HasWin32Excel() || HasExcelFromStore();
        }

        /// <summary>
        /// Compares the year string exactly; the Store entry carries Version "application" and
        /// matches only that literal.
        /// </summary>
        public bool HasExcel(string year)
        {
            if (mExcels == null)
                return false;
            foreach (ExcelVersion version in mExcels)
            {
                if (version.Version == year)
                    return true;
            }
            return false;
        }

        public bool HasClickToRun()
        {
            return mHasC2R;
        }

        /// <summary>
        /// Both answers true for any selector; otherwise the values must be equal, so with only
        /// 32-bit Excel both HasExcel(X64) and HasExcel(Both) are false.
        /// </summary>
        public bool HasExcel(Bitness selector)
        {
            if (mAvailableBitness == Bitness.Both)
                return true;
            return mAvailableBitness == selector;
        }

        public bool IsMixedBitness { get { return mAvailableBitness == Bitness.Both; } }
        public Bitness AvailableBitness { get { return mAvailableBitness; } }

        /// <summary>
        /// Returns a new list so callers cannot change the detection list, though the entries
        /// themselves are shared objects.
        /// </summary>
        public List<ExcelVersion> GetAll()
        {
            return new List<ExcelVersion>(mExcels);
        }

        public List<string> GetVersionStrings()
        {
            List<string> list = new List<string>(mExcels.Count);
            foreach (ExcelVersion version in mExcels)
            {
                list.Add("Excel " + version.Version);
            }
            return list;
        }

        public List<ExcelVersion> Get(Bitness selector)
        {
            return mExcels.FindAll
            (
                v => v.IsMatch(selector)
            );
        }

        /// <summary>
        /// Runs at most once, because mLoaded is set at the end; a null engine returns before that,
        /// leaving the object unloaded so a later call retries.
        /// </summary>
        public void Load()
        {
            if (mEngine == null || mLoaded)
                return;

            string c2r_year;
            // Any failure while reading the registry counts as no click-to-run installation
            // instead of aborting detection.
            try
            {
                c2r_year = GetClickToRunVersion();
            }
            catch
            {
                c2r_year = null;
            }
            mHasC2R = c2r_year != null;

            var CheckExcelRegistry = new Action<string, string, bool>
                (
                    (version, internal_version, is64) =>
                    {
                        ExcelVersion excel = GetExcel(version, is64);
                        if (excel != null)
                        {
                            excel.InternalVersion = internal_version;
                            // Example: the registry reports "2019" and a 2016 x64 variable is set.
                            // The first test fails on "2016" versus "2019", and the branch below
                            // marks the entry click-to-run, since Load probes internal version
                            // 16.0 only under year 2016.
                            if (mHasC2R && excel.Version == c2r_year)
                            {
                                excel.IsClickToRun = true;
                            }
                            // 2016 update released in year 2019.
                            else if (mHasC2R && excel.Version == "2016")
                            {
                                if (c2r_year == "2019" || c2r_year == "2021")
                                    excel.IsClickToRun = true;
                            }
                            if (excel.Version == "2016")
                                excel.ShowVersionInDisplay = false;
                            AddExcelVersion(excel);
                        }
                    }
                );
            // Six probes in a fixed order, so mExcels lists older years first and x86 before x64
            // within a year.
            CheckExcelRegistry.Invoke("2010", "14.0", false);
            CheckExcelRegistry.Invoke("2010", "14.0", true);
            CheckExcelRegistry.Invoke("2013", "15.0", false);
            CheckExcelRegistry.Invoke("2013", "15.0", true);
            CheckExcelRegistry.Invoke("2016", "16.0", false);
            CheckExcelRegistry.Invoke("2016", "16.0", true);
            // Errors from Store detection are swallowed and leave mHasUwp false, so the desktop
            // entries already gathered remain.
            try
            {
                // Special case for Excel from App Store
                if (DetectHasExcelFromStore())
                {
                    XLSTATBA.Log("Store version of Excel was detected.", LogLevel.Verbose);
                    mHasUwp = true;
                    // IsWin32 is false, so AddExcelVersion leaves the bitness unchanged;
                    // InternalVersion stays null.
                    AddExcelVersion(new ExcelVersion()
                    {
                        Version = "application",
                        IsX64 = false,
                        InstallFolder = "",
                        InstallRibbon = true,
                        IsWin32 = false,
                        IsClickToRun = false
                    });
                }
            }
            catch
            {
                mHasUwp = false;
            }
            mLoaded = true;
        }

        private static bool DetectHasExcelFromStore()
        {
            System.Version version = Environment.OSVersion.Version;
            // OS versions 6.1 and below return false before any package query.
            if (version.Major < 6 || (version.Major == 6 && version.Minor <= 1))
                return false; // Windows 7 and older have no store.

            // Checks a fixed package family name, then a package name; finding either returns
            // true.
            if (RegistryCheck.HasAppx("Microsoft.Office.Desktop_8wekyb3d8bbwe"))
                return true;

            // Check updated Excel appx
            if (RegistryCheck.HasAppPackage("Microsoft.Office.Desktop.Excel"))
                return true;

            return false;
        }

        private static string GetClickToRunVersion()
        {
            // Gather version string
            Microsoft.Win32.RegistryKey key = RegistryCheck.OpenKey(@"HKLM\Software\Microsoft\Office\ClickToRun\Configuration",
                                                        RegistryCheck.Section.Registry64);
            if (key == null)
                return null;

            // The using block disposes the key on every return path below.
            using (key)
            {
                object key_value = key.GetValue("VersionToReport");
                if (key_value == null || key_value.GetType() != typeof(string))
                    return null;
                string version_str = (string)key_value;

                // General case : first major is Excel version
                System.Version version = null;
                if (!System.Version.TryParse(version_str, out version))
                    return null;
                if (version.Major == 15)
                    return "2013";

                if (version.Major != 16)
                    return null;

                key_value = key.GetValue("ProductReleaseIds");
                if (key_value == null || key_value.GetType() != typeof(string))
                    return null;
                string release_str = (string)key_value;

                if (release_str.Contains("2019"))
                    return "2019";
                return "2016";
            }
        }

        /// <summary>
        /// Widens the accumulated bitness: None plus an x86 entry gives X86, then an x64 entry
        /// gives Both, and Both never narrows.
        /// </summary>
        protected void AddExcelVersion(ExcelVersion version)
        {
            if (version.IsWin32)
            {
                if (mAvailableBitness == Bitness.None)
                {
                    mAvailableBitness = version.GetSelector();
                }
                else if (mAvailableBitness != Bitness.Both && version.GetSelector() != mAvailableBitness)
                {
                    mAvailableBitness = Bitness.Both;
                }
            }

            mExcels.Add(version);
        }

        /// <summary>
        /// Reads a bundle variable named like "HasExcel2013x86", whose value is taken as the
        /// install folder. A missing or empty value means not installed and returns null.
        /// </summary>
        protected ExcelVersion GetExcel(string year, bool isX64)
        {
            string varName = "HasExcel" + year + (isX64 ? "x64" : "x86");
            if (!mEngine.StringVariables.Contains(varName))
                return null;
            string installFolder = mEngine.StringVariables[varName];
            if (String.IsNullOrEmpty(installFolder))
                return null;
            return new ExcelVersion()
            {
                Version = year,
                IsX64 = isX64,
                InstallFolder = installFolder,
                InstallRibbon = true,
                IsWin32 = true,
                IsClickToRun = false,

                ShowVersionInDisplay = true
            };
        }

        /// <summary>
        /// Detection results in probe order; this list is created in the constructor and never null
        /// afterward.
        /// </summary>
        private List<ExcelVersion> mExcels;
        private Engine mEngine;
        private Bitness mAvailableBitness;
        private bool mLoaded;

        private bool mHasUwp;
        private bool mHasC2R;
    }
}
