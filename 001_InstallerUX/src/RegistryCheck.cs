/*
 * Tests and opens registry keys given as text paths such as "HKLM\Software\X", in the 32-bit or
 * 64-bit registry view, and searches for installed Store app packages. GetPathInfo separates the
 * hive name from the rest of the path. Exists and OpenKey open the base key in the requested view
 * and then the subkey. Errors during the lookup give false or null rather than an exception.
 * HasAppPackage and HasAppx scan subkey names and AppUserModelID values by prefix.
 */
using System;
using Microsoft.Win32;
using LogLevel = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel;

namespace InstallerUX
{
    public static class RegistryCheck
    {
        /// <summary>
        /// Registry32 and Registry64 reuse the numeric RegistryView values, so a plain cast selects
        /// the view. PathBased has the same value as Registry64 and is the same member at run time.
        /// Both matches no view, and callers handle it separately.
        /// </summary>
        public enum Section
        {
            Default = 0,
            Registry32 = (int)RegistryView.Registry32,
            Registry64 = (int)RegistryView.Registry64,
            PathBased = (int)RegistryView.Registry64,
            Both = 2
        }

        public static bool Exists(string path, Section section)
        {
            // True if the key exists in either view; the 32-bit view is checked first.
            if (section == Section.Both)
            {
                return Exists(path, RegistryView.Registry32)
                    || Exists(path, RegistryView.Registry64);
            }

            // Default maps to RegistryView.Default, which follows the bitness of the process.
            return Exists(path, (RegistryView)section);
        }

        /// <summary>
        /// A path with only a hive, e.g. "HKLM", counts as existing once the base key opens. An
        /// unknown hive, or any exception such as denied access, gives false.
        /// </summary>
        public static bool Exists(string path, RegistryView view = RegistryView.Default)
        {
            bool exists = false;

            var key = GetPathInfo(path);
            if (key.valid)
            {
                RegistryKey regkey = null;
                try
                {
                    regkey = RegistryKey.OpenBaseKey(key.hive, view);
                    if (regkey != null)
                    {
                        if (!string.IsNullOrEmpty(key.path))
                        {
                            var subKey = regkey.OpenSubKey(key.path);
                            if (subKey != null)
                            {
                                exists = true;
                                subKey.Close();
                            }
                        }
                        else
                            exists = true;

                        regkey.Close();
                    }
                }
                catch
                {
                    if (regkey != null)
                        regkey.Close();
                }
            }

            return exists;
        }

        /// <summary>
        /// valid is false when the hive name is unrecognised. path is everything after the first
        /// separator, or "" when nothing follows.
        /// </summary>
        private struct RegistryKeyInfo
        {
            public bool valid;
            public RegistryHive hive;
            public string path;
        };

        /// <summary>
        /// The caller owns the returned key and must close it. Both gives null because one key can
        /// come from only one view. A missing subkey also gives null.
        /// </summary>
        public static RegistryKey OpenKey(string path, Section section = Section.Default)
        {
            if (section == Section.Both)
                return null;

            var key = GetPathInfo(path);
            if (key.valid)
            {
                RegistryKey regkey = null;
                try
                {
                    regkey = RegistryKey.OpenBaseKey(key.hive, (RegistryView)section);
                    if (regkey != null)
                    {
                        if (!string.IsNullOrEmpty(key.path))
                        {
                            var subKey = regkey.OpenSubKey(key.path);
                            // The base key is closed and only the subkey is handed back.
                            regkey.Close();
                            return subKey;
                        }

                        return regkey;
                    }
                }
                catch
                {
                    if (regkey != null)
                        regkey.Close();
                }
            }

            return null;
        }

        public static bool HasAppPackage(string packageStart)
        {
            XLSTATBA.Log("Checking for App package that starts with " + packageStart, LogLevel.Verbose);

            try
            {
                // Looks in the 64-bit view of HKCR\ActivatableClasses\Package and matches subkey
                // names by a case-sensitive prefix.
                var apps = OpenKey("HKCR\\ActivatableClasses\\Package", Section.Registry64);
                if (apps == null)
                    return false;

                bool found = false;
                foreach (string subkeyName in apps.GetSubKeyNames())
                {
                    if (subkeyName.StartsWith(packageStart))
                    {
                        found = true;
                        break;
                    }
                }

                apps.Close();
                return found;
            }
            catch (Exception exc)
            {
                XLSTATBA.Log("Exception while looking for App package: " + exc.Message, LogLevel.Verbose);
            }

            return false;
        }

        /// <summary>
        /// Matches a case-insensitive prefix of the AppUserModelID found under each
        /// HKCR\AppX*\Application key. appId must not be null, because ToLower runs before the try.
        /// </summary>
        public static bool HasAppx(string appId)
        {
            XLSTATBA.Log("Checking for UWP application " + appId, LogLevel.Verbose);
            appId = appId.ToLower();

            try
            {
                using (var classesRoot = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default))
                {
                    if (classesRoot == null)
                        return false;

                    foreach (string subkeyName in classesRoot.GetSubKeyNames())
                    {
                        // The "AppX" prefix test is case-sensitive.
                        if (subkeyName.StartsWith("AppX"))
                        {
                            RegistryKey appKey;
                            try
                            {
                                appKey = classesRoot.OpenSubKey(subkeyName + "\\Application");
                                if (appKey == null)
                                    continue;
                            }
                            catch
                            {
                                continue;
                            }

                            // The using block closes the key even when the method returns true
                            // from inside it.
                            using (appKey)
                            {
                                // A value of a non-string type makes this cast throw. The outer
                                // catch then ends the whole scan with false.
                                string appUserModelKey = (string)appKey.GetValue("AppUserModelID");

                                if (appUserModelKey != null && appUserModelKey.ToLower().StartsWith(appId))
                                    return true;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                XLSTATBA.Log("Exception while looking for UWP MS Office: " + exc.Message, LogLevel.Verbose);
            }

            return false;
        }

        /// <summary>
        /// Example: "HKLM\Software\Foo" splits into "HKLM", "Software" and "Foo", giving the
        /// LocalMachine hive and the path "Software\Foo". Both '/' and '\' are accepted as
        /// separators, but the remainder keeps its original characters. Hive names are compared
        /// case-sensitively, and a null path throws.
        /// </summary>
        private static RegistryKeyInfo GetPathInfo(string path)
        {
            var keyInfo = new RegistryKeyInfo();
            keyInfo.valid = false;
            keyInfo.path = "";

            var elements = path.Split(new[] { '/', '\\' });
            if (elements.Length == 0)
                return keyInfo;

            var firstElement = elements[0];
            keyInfo.valid = true;

            if (firstElement == "HKLM" || firstElement == "HKEY_LOCAL_MACHINE")
                keyInfo.hive = RegistryHive.LocalMachine;
            else if (firstElement == "HKCU" || firstElement == "HKEY_CURRENT_USER")
                keyInfo.hive = RegistryHive.CurrentUser;
            else if (firstElement == "HKU" || firstElement == "HKEY_USERS")
                keyInfo.hive = RegistryHive.Users;
            else if (firstElement == "HKCR" || firstElement == "HKEY_CLASSES_ROOT")
                keyInfo.hive = RegistryHive.ClassesRoot;
            else if (firstElement == "HKCC" || firstElement == "HKEY_CURRENT_CONFIG")
                keyInfo.hive = RegistryHive.CurrentConfig;
            else
                keyInfo.valid = false;

            // Trace: "HKLM\" splits into "HKLM" and "", so Length is 2 and Substring(5) of the
            // five-character string gives "".
            if (keyInfo.valid && elements.Length > 1)
                keyInfo.path = path.Substring(firstElement.Length + 1);

            return keyInfo;
        }
    }
}
