/*
 * Finds the folder that holds xlc.exe and wraps it in an InstallationModel, whose RootFolder XLC
 * uses to build the executable's path. Fetch checks the folder of the running assembly first. It
 * then falls back to a Path value read from the registry, and throws with a localized message when
 * it finds no folder or no xlc.exe there.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using XLstatLicenseManager.Localization;

namespace XLstatLicenseManager.Models
{

    public class InstallationModel
    {

        public string RootFolder { get; private set; }


        /// <summary>
        /// Returns null when the subkey or its Path value is absent. Both the base key and the
        /// subkey are closed in finally, even when the lookup throws.
        /// </summary>
        static string GetInstallPath(RegistryHive hive, RegistryView view = RegistryView.Default)
        {
            var key = RegistryKey.OpenBaseKey(hive, view);
            RegistryKey subkey = null;
            try
            {
                subkey = key.OpenSubKey(@"Software\XLSTAT+\General");
                return (string)subkey?.GetValue("Path");
            }
            finally
            {
                key.Close();
                if (subkey != null)
                {
                    subkey.Close();
                }
            }
        }

        public static InstallationModel Fetch()
        {
            //  First, lookup installation directory based on this assembly execution folder:
            var root_folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string xlc_executable = Path.Combine(root_folder, "xlc.exe");

            if (!File.Exists(xlc_executable))
            {
                //  This program isn't in XLSTAT installation dir. Try using registry:
                root_folder = GetInstallPath(RegistryHive.LocalMachine, RegistryView.Registry32);
                if (String.IsNullOrEmpty(root_folder))
                {
                    root_folder = GetInstallPath(RegistryHive.LocalMachine, RegistryView.Registry64);
                }
                if (String.IsNullOrEmpty(root_folder))
                {
                    root_folder = GetInstallPath(RegistryHive.CurrentUser);
                }
                if (!String.IsNullOrEmpty(root_folder))
                {
                    xlc_executable = Path.Combine(root_folder, "xlc.exe");
                }
            }

            if (String.IsNullOrEmpty(root_folder))
            {
                throw new Exception(Strings.MessageNoInstall);
            }

            if (!File.Exists(xlc_executable))
            {
                throw new Exception(Strings.MessageNoXlc);
            }

            return new InstallationModel
            {
                RootFolder = root_folder
            };
        }


    }

}
