/*
 * Static helpers for the bootstrapper UI: finding an installed component's folder through Windows
 * Installer, measuring uptime, mapping launch actions to operations, building hashed machine, user
 * and session identifiers, launching processes, listing embedded resources and checking whether
 * remote payloads can be downloaded. GetUptime picks between the event-log based GetFastbootUptime
 * and the counter-based GetSystemUptime according to IsFastbootEnabled. The identifier helpers all
 * start from the registry MachineGuid read through GetRegistryValue and hash it with
 * GetSha256Digest. The machine and user identifiers are kept in static fields after the first
 * success. The two CanBeDownloaded overloads chain from payload to URL to an HTTP HEAD check.
 */
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

using System.Diagnostics;
using System.Globalization;
using Microsoft.Win32;
using System;
using System.Diagnostics.Eventing.Reader;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using Directory = System.IO.Directory;

namespace InstallerUX
{
    public static class Utils
    {
        /// <summary>
        /// Holds the machine identifier after its first successful computation; failure codes such
        /// as unknown1 are returned without being stored, so a failed lookup is retried on the next
        /// call.
        /// </summary>
        private static string InstallationID;
        /// <summary>
        /// Holds the per-user identifier after its first success; failure codes are not stored and
        /// are recomputed on every call.
        /// </summary>
        private static string UserInstallationID;
        /// <summary>
        /// Asks Windows Installer for the component's key path within the given product and returns
        /// the folder containing it; for example a path of C:\App\bin\tool.exe yields C:\App\bin.
        /// Returns null for empty GUIDs, an empty path or any exception.
        /// </summary>
        public static string GetInstallationFolder(string productGuid, string componentGuid)
        {
            // Must have product and component GUID
            if (string.IsNullOrEmpty(productGuid) || string.IsNullOrEmpty(componentGuid))
            {
                return null;
            }

            // Call API
            try
            {
                // Get component instance
                ComponentInstallation instance = new ComponentInstallation(componentGuid, productGuid);

                // Check null
                if (null == instance || string.IsNullOrEmpty(instance.Path))
                {
                    return null;
                }

                // Success
                return Path.GetDirectoryName(instance.Path);
            }
            catch
            {
                // ignored
            }

            // Fail
            return null;
        }
        /// <summary>
        /// Tries the high-resolution counter first, turning ticks into seconds by dividing by
        /// Frequency, so 36,000,000,000 ticks at 10,000,000 per second give one hour. If that fails
        /// it falls back to TickCount. TimeSpan.MinValue is returned only when both attempts throw.
        /// </summary>
        public static TimeSpan GetSystemUptime()
        {
            // High resolution perfomance counter
            try
            {
                if (Stopwatch.IsHighResolution)
                {
                    return TimeSpan.FromSeconds((double)Stopwatch.GetTimestamp() / Stopwatch.Frequency);
                }
            }
            catch { }

            // Use environment tickcount
            try
            {
                long tickCount = 0;
                // With TickCount at -1 the unsigned reading is 4,294,967,295 ms, about 49.7 days,
                // after which the count wraps to zero again.
                if (Environment.TickCount < 0)
                {
                    // https://docs.microsoft.com/en-us/dotnet/api/system.environment.tickcount?redirectedfrom=MSDN&view=netframework-4.7.2#System_Environment_TickCount
                    // Past 24.9 days the count wraps to negative; read unsigned it still gives the
                    // elapsed milliseconds.
                    tickCount = (uint)Environment.TickCount;
                }
                else
                {
                    tickCount = Environment.TickCount;
                }

                return TimeSpan.FromMilliseconds(tickCount);
            }
            catch { }

            // Failed
            return TimeSpan.MinValue;
        }
        /// <summary>
        /// Returns false for OS versions 6.1 and lower. Otherwise it reads HiberbootEnabled under
        /// the Power key, where a missing value counts as 0 and so as false. Unknown is returned
        /// when the key cannot be opened or the value is not an int.
        /// </summary>
        public static Result IsFastbootEnabled()
        {
            // Check Windows version
            Version version = Environment.OSVersion.Version;
            if (version.Major < 6 || (version.Major == 6 && version.Minor <= 1))
            {
                // Windows 7 or earlier, fastBoot is not supported
                return (Result)false;
            }

            // Check registry key
            Microsoft.Win32.RegistryKey key = RegistryCheck.OpenKey("HKLM\\SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Power", RegistryCheck.Section.Default);
            if (key != null)
            {
                try
                {
                    // A value stored as anything other than an int makes the cast throw; the empty
                    // catch then drops to Unknown, and the finally closes the key in every case.
                    return (Result)((int)key.GetValue("HiberbootEnabled", 0) != 0);
                }
                catch
                {
                }
                finally
                {
                    key.Close();
                }
            }

            // Unknown
            return Result.Unknown;
        }
        /// <summary>
        /// Walks Kernel-Boot event 27 entries newest first and reads the first property as a boot
        /// type: 0 sets System, any other value sets UserSession, each from the newest matching
        /// event only. For example, with now at 10:00, a type 1 event at 09:00 and an older type 0
        /// event at 08:00 give UserSession 1h and System 2h. Records without a time or a UInt32
        /// first property are skipped. Exceptions from the log propagate to the caller.
        /// </summary>
        public static Utils.Uptime GetFastbootUptime()
        {
            // Initialize
            Utils.Uptime uptime = new Utils.Uptime();

            // Search start time for current user and system session
            using (EventLogReader systemLog = new EventLogReader(new EventLogQuery("System", PathType.LogName, "*[System/Provider/@Name=\"Microsoft-Windows-Kernel-Boot\" and System/EventID=27]")
            {
                ReverseDirection = true
            }))
            {
                bool bSystem = false;
                bool bUserSession = false;
                for (; ; )
                {
                    EventRecord currentRecord = systemLog.ReadEvent();

                    // End of log, be done
                    if (null == currentRecord)
                    {
                        break;
                    }

                    // Disposes each record after it is inspected, including when the loop breaks
                    // out early.
                    using (currentRecord)
                    {
                        if (currentRecord.TimeCreated.HasValue)
                        {
                            if (currentRecord.Properties.Count >= 1)
                            {
                                EventProperty prop = currentRecord.Properties[0];
                                if (prop.Value.GetType() == typeof(UInt32))
                                {
                                    UInt32 bootType = (UInt32)prop.Value;
                                    if (bootType == 0)
                                    {
                                        // System session not saved
                                        if (bSystem == false)
                                        {
                                            uptime.System = DateTime.Now - currentRecord.TimeCreated.Value;
                                            bSystem = true;
                                        }
                                    }
                                    else
                                    {
                                        // User session not saved
                                        if (bUserSession == false)
                                        {
                                            uptime.UserSession = DateTime.Now - currentRecord.TimeCreated.Value;
                                            bUserSession = true;
                                        }
                                    }

                                    // Got both, done
                                    if (bSystem && bUserSession)
                                        break;
                                }
                            }
                        }
                    }
                }

                // No boot event at all, fall back to basic uptime
                if (!bSystem && !bUserSession)
                    return new Utils.Uptime(GetSystemUptime());
            }

            // Also reached when only one of the two kinds was found; the other field then stays
            // TimeSpan.Zero from the default struct.
            uptime.HasFastBoot = true;

            // Success
            return uptime;
        }
        /// <summary>
        /// The bool cast sits outside the try, so an Unknown answer from IsFastbootEnabled raises
        /// InvalidOperationException to the caller. Only failures inside GetFastbootUptime fall
        /// back to the counter-based uptime, which has HasFastBoot set to false.
        /// </summary>
        public static Utils.Uptime GetUptime()
        {
            Utils.Uptime result;
            // Check if FastBoot is supported
            if ((bool)IsFastbootEnabled())
            {
                // Try getting restart time from Event Log
                try
                {
                    result = GetFastbootUptime();
                }
                catch
                {
                    // Fallback to basic uptime
                    result = new Utils.Uptime(GetSystemUptime());
                }
            }
            else
            {
                return new Utils.Uptime(GetSystemUptime());
            }

            return result;
        }

        /// <summary>
        /// Returns false for the five maintenance or update actions listed and true for any other
        /// value, including Install and Unknown.
        /// </summary>
        public static bool MayBeInstall(LaunchAction action)
        {
            if ((action == LaunchAction.Uninstall) ||
                (action == LaunchAction.Modify) ||
                (action == LaunchAction.Repair) ||
                (action == LaunchAction.UpdateReplace) ||
                (action == LaunchAction.UpdateReplaceEmbedded))
                return false;
            return true;
        }
        /// <summary>
        /// Modify and any unlisted action map to Operation.None.
        /// </summary>
        public static Operation GuessOperation(LaunchAction action)
        {
            if (action == LaunchAction.Install) return Operation.Installation;
            if (action == LaunchAction.Uninstall) return Operation.Uninstallation;
            if (action == LaunchAction.Repair) return Operation.Repair;
            if (action == LaunchAction.UpdateReplace || action == LaunchAction.UpdateReplaceEmbedded) return Operation.Upgrade;
            return Operation.None;
        }
        /// <summary>
        /// The one-value constructor copies the same span into both fields with HasFastBoot false,
        /// and the two-value one sets it true. A default instance has zero spans and false.
        /// </summary>
        public struct Uptime
        {
            public Uptime(TimeSpan both)
            {
                System = both;
                UserSession = both;
                HasFastBoot = false;
            }
            public Uptime(TimeSpan system, TimeSpan user)
            {
                System = system;
                UserSession = user;
                HasFastBoot = true;
            }

            public TimeSpan System;
            public TimeSpan UserSession;
            public bool HasFastBoot;
        }
        /// <summary>
        /// A yes, no or unknown answer. Casting an unknown one to bool throws.
        /// </summary>
        public struct Result
        {
            /// <summary>
            /// Null means the answer is unknown, which is why the default struct serves as Unknown.
            /// </summary>
            private bool? mValue;

            public static readonly Result Unknown = new Result();

            /// <summary>
            /// True only for a known false; an Unknown answer gives false here instead of throwing.
            /// </summary>
            public bool IsNo()
            {
                return mValue == false;
            }

            public static explicit operator Result(bool value)
            {
                return new Result { mValue = value };
            }

            public static explicit operator bool(Result result)
            {
                if (result.mValue == null)
                    throw new InvalidOperationException("The answer is unknown.");
                return result.mValue.Value;
            }
        }
        public static bool IsValidEmail(string email)
        {
            if (email.Length == 0)
                return true;

            try
            {
                MailAddress addr = new MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Only null and zero-length strings become null; whitespace such as " " is returned
        /// unchanged.
        /// </summary>
        public static string NullIfEmpty(string str)
        {
            if (str == null)
                return null;
            if (str.Length <= 0)
                return null;
            return str;
        }
        /// <summary>
        /// Returns the two-letter language, so fr-CA gives fr. The invariant culture would
        /// otherwise report iv, hence the explicit en.
        /// </summary>
        public static string GetUserLangCode()
        {
            try
            {
                CultureInfo culture = CultureInfo.CurrentCulture;

                // Invariant culture defaults to en
                if (culture == CultureInfo.InvariantCulture)
                    return "en";

                // Return iso code only (2 char, no region or locale)
                return culture.TwoLetterISOLanguageName.ToLower();
            }
            catch
            {
                return "en";
            }
        }
        /// <summary>
        /// Major 7 and above map to 10, 6.2 and 6.3 to 8, 6.1 to 7, any other 6.x to Vista, and 5
        /// or lower to XP.
        /// </summary>
        public static string GetOS()
        {
            string os = "Windows ";
            Version version = Environment.OSVersion.Version;
            if (version.Major >= 7)
            {
                os += "10";
            }
            else
            {
                if (version.Major == 6 && (version.Minor == 3 || version.Minor == 2))
                {
                    os += "8";
                }
                else if (version.Major == 6 && version.Minor == 1)
                {
                    os += "7";
                }
                else if (version.Major == 6)
                {
                    os += "Vista";
                }
                else if (version.Major <= 5)
                {
                    os += "XP";
                }
                else
                {
                    return string.Empty;
                }
            }
            return os;
        }

        /// <summary>
        /// True for version 6.1 and above, so 6.0 and anything below return false.
        /// </summary>
        public static bool IsW7Plus()
        {
            Version version = Environment.OSVersion.Version;
            if (version.Major >= 7)
            {
                return true;
            }
            else if (version.Major == 6 && version.Minor >= 1)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Uses shell execution with the open verb, so a document or URL opens in its associated
        /// program. Disposing the Process object releases only the handle, not the started program.
        /// Failures are logged at verbose level and not rethrown.
        /// </summary>
        public static void StartProcess(string processName)
        {
            try
            {
                using (Process sp = new Process())
                {
                    sp.StartInfo.FileName = processName;
                    sp.StartInfo.UseShellExecute = true;
                    sp.StartInfo.Verb = "open";
                    sp.Start();
                }
            }
            catch (System.Exception ex)
            {
                XLSTATBA.Log("Failed to start " + processName + ": " + ex.Message, LogLevel.Verbose);
            }
        }
        /// <summary>
        /// Empty arguments or an empty working directory leave the shell defaults in place.
        /// </summary>
        public static void StartProcess(string processName, string arguments, string workDir)
        {
            try
            {
                using (Process sp = new Process())
                {
                    sp.StartInfo.FileName = processName;
                    sp.StartInfo.UseShellExecute = true;
                    sp.StartInfo.Verb = "open";
                    if (!string.IsNullOrEmpty(arguments))
                    {
                        sp.StartInfo.Arguments = arguments;
                    }
                    if (!string.IsNullOrEmpty(workDir))
                    {
                        sp.StartInfo.WorkingDirectory = workDir;
                    }
                    sp.Start();
                }
            }
            catch (System.Exception ex)
            {
                XLSTATBA.Log("Failed to start " + processName + ": " + ex.Message, LogLevel.Verbose);
            }
        }
        /// <summary>
        /// Lists the keys of the resource set named after the executing assembly plus .g for the
        /// current thread culture, with creation and parent-culture fallback enabled. Any failure
        /// returns whatever was collected so far, usually an empty list.
        /// </summary>
        public static List<string> GetResources()
        {
            List<string> resources = new List<string>();

            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                string resName = assembly.GetName().Name + ".g";

                CultureInfo culture = Thread.CurrentThread.CurrentCulture;

                ResourceManager resMgr = new ResourceManager(resName, assembly);

                ResourceSet resSets = resMgr.GetResourceSet(culture, true, true);

                foreach (System.Collections.DictionaryEntry resEntry in resSets)
                {
                    resources.Add((string)resEntry.Key);
                }

                // release all resources
                resMgr.ReleaseAllResources();
            }
            catch (System.Exception)
            {
            }

            return resources;
        }

        /// <summary>
        /// Produces 64 lowercase hex characters from the UTF-8 bytes of the input, two per digest
        /// byte. Any exception, including one from a null input inside the try, yields an empty
        /// string.
        /// </summary>
        public static string GetSha256Digest(string data)
        {
            SHA256Managed sha256hasher = new SHA256Managed();

            string hashedId = "";

            try
            {
                byte[] hashedBytes = sha256hasher.ComputeHash(Encoding.UTF8.GetBytes(data));

                foreach (byte b in hashedBytes)
                {
                    hashedId += (string.Format("{0:x2}", b));
                }
            }
            catch
            {
                return string.Empty;
            }
            return hashedId;
        }

        /// <summary>
        /// Opens the 64-bit registry view whatever the process bitness. A missing subkey makes
        /// OpenSubKey return null, and the GetValue call on it throws. That, or a non-string value
        /// failing the cast, ends in the catch and returns defaultValue.
        /// </summary>
        public static string GetRegistryValue(RegistryHive registry, string keyPath, string valueName, string defaultValue)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(registry, RegistryView.Registry64))
                using (RegistryKey key = baseKey.OpenSubKey(keyPath))
                {
                    return (string)key.GetValue(valueName, defaultValue);
                }
            }
            catch
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// Uses the sentinel default unknown to detect a missing MachineGuid. The ref argument
        /// receives the read value even when false is returned.
        /// </summary>
        private static bool GetMachineCryptographicGuid(ref string guid)
        {
            // Must have (no support for pre-Vista)
            try
            {
                guid = GetRegistryValue(RegistryHive.LocalMachine, "Software\\Microsoft\\Cryptography", "MachineGuid", "unknown");
                if (guid == "unknown" || guid == null)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Hashes MachineGuid plus "!" and, when save is true, writes it to instID under
        /// CommonApplicationData only if the file does not already exist. An existing file is
        /// neither read nor overwritten, and the returned value is always the freshly computed
        /// hash. Once cached, later calls return early, so a later save=true writes nothing.
        /// </summary>
        public static string GetMachineIdentificator(bool save = true)
        {
            // Cache it
            if (null != InstallationID)
                return InstallationID;

            // Get machine cryptographic guid
            string guid = "";
            if (!GetMachineCryptographicGuid(ref guid))
                return "unknown1"; // No support for pre-Vista

            // Hash it as an identifier
            string hashedId = GetSha256Digest(guid + "!");
            if (string.IsNullOrEmpty(hashedId))
                return "unknown3";

            // Save it
            if (save)
            {
                try
                {
                    string folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

                    // Make folder
                    folder = Path.Combine(folder, "Norrelor", "XLSTAT");
                    if (!Directory.Exists(folder))
                        Directory.CreateDirectory(folder);

                    // Create file
                    folder = Path.Combine(folder, "instID");
                    if (!File.Exists(folder))
                        File.WriteAllText(folder, hashedId);
                }
                catch
                {
                }
            }

            // Cache and return
            InstallationID = hashedId;
            return InstallationID;
        }

        public static string GetUserIdentificator()
        {
            // Cache it
            if (null != UserInstallationID)
                return UserInstallationID;

            // Get machine cryptographic guid
            string guid = "";
            try
            {
                guid = GetRegistryValue(RegistryHive.LocalMachine, "Software\\Microsoft\\Cryptography", "MachineGuid", "unknown");
                if (guid == "unknown" || guid == null)
                    return "unknown1";
            }
            catch
            {
                // No support for pre-Vista
                return "unknown2";
            }

            // Get profile folder
            string profile;
            try
            {
                // %USERPROFILE%
                profile = Path.GetFileName(Environment.GetEnvironmentVariable("USERPROFILE"));
            }
            catch
            {
                // In case pre Vista
                profile = "unknown";
            }

            // Hash it as an identifier
            string hashedId = GetSha256Digest(guid + "-#-" + profile);
            if (string.IsNullOrEmpty(hashedId))
                return "unknown3";

            // Save it
            try
            {
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                // Make folder
                folder = Path.Combine(folder, "XLSTAT");
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);

                // Create file
                folder = Path.Combine(folder, "instID");
                if (!File.Exists(folder))
                    File.WriteAllText(folder, hashedId);
            }
            catch
            {
            }

            // Cache and return
            UserInstallationID = hashedId;
            return hashedId;
        }

        public static string GetLoggedOnUserName()
        {
            // Get logged-on user name
            // https://stackoverflow.com/questions/39914812/getting-logged-in-user
            try
            {
                // Use current Windows identity first
                try
                {
                    WindowsIdentity winId = WindowsIdentity.GetCurrent();
                    if (null != winId && !string.IsNullOrEmpty(winId.Name))
                    {
                        // Keep user part only
                        string name = winId.Name;
                        if (name.Contains("\\"))
                            return name.Split(new[] { '\\' }).Last();
                        else
                            return name; // Unlikely
                    }
                }
                catch
                {
                }

                // Last try, just return user that launched exe
                return Environment.UserName;
            }
            catch
            {
                return "UNKNOWN";
            }
        }

        /// <summary>
        /// Never cached; each call joins the first 20 hex characters of the MachineGuid hash and of
        /// the user-name hash with a dot, giving 41 characters. A failed user hash becomes
        /// unknown_user, which is short enough to stay whole.
        /// </summary>
        public static string GetSessionIdentifier()
        {
            // Get machine cryptographic guid
            string guid = "";
            if (!GetMachineCryptographicGuid(ref guid))
                return "unknown_1"; // No support for pre-Vista

            // Hash it to use as an identifier
            string firstId = GetSha256Digest(guid);
            if (string.IsNullOrEmpty(firstId))
                return "unknown_2";

            // To lower case hex string
            firstId = firstId.ToLower();

            // Get user name
            string secondId = GetSha256Digest(GetLoggedOnUserName());
            if (string.IsNullOrEmpty(secondId))
                secondId = "unknown_user";

            // To hex string, cut the end
            if (firstId.Length > 20)
                firstId = firstId.Substring(0, 20);
            if (secondId.Length > 20)
                secondId = secondId.Substring(0, 20);

            return firstId + "." + secondId;
        }

        public static string GetDownloadURL(PayloadInfo payload)
        {
            // Local file
            if (payload.IsLocal)
                return string.Empty;

            try
            {
                if (string.IsNullOrEmpty(payload.DownloadUrl))
                    return string.Empty;

                // Return formatted download url
                return string.Format(payload.DownloadUrl, payload.Package, payload.Payload, payload.Name);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The payload size is passed on as the expected size, so a size of zero or less skips the
        /// length comparison.
        /// </summary>
        public static bool CanBeDownloaded(PayloadInfo payload)
        {
            // Local file
            if (payload.IsLocal)
                return false;

            // Check online file, forward expected size
            return CanBeDownloaded(GetDownloadURL(payload), payload.Size);
        }
        /// <summary>
        /// Sets the process-wide TLS protocol list, which also applies to any later request in the
        /// process. It then sends a HEAD request with a 5 second timeout. HttpWebRequest throws
        /// WebException for error status codes, so those land in the final catch; the explicit
        /// status check handles non-200 replies that do not throw.
        /// </summary>
        public static bool CanBeDownloaded(string fileUrl, int expectedSize = -1)
        {
            // Path can be empty
            if (string.IsNullOrEmpty(fileUrl))
                return false;

            // Enable SSL/TLS versions for SSL/TLS based requests
            try
            {
                System.Net.ServicePointManager.SecurityProtocol
                    = SecurityProtocolType.Tls
                    | SecurityProtocolType.Tls11
                    | SecurityProtocolType.Tls12;
            }
            catch (System.NotSupportedException nex)
            {
                XLSTATBA.Log("Error on enabling TLS protocol for remote file.", LogLevel.Error);
                XLSTATBA.Log("Details: " + nex.Message, LogLevel.Verbose);
                return false;
            }

            // HEAD request
            System.Net.HttpWebRequest httpRequest = null;
            try
            {
                httpRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(fileUrl);
                httpRequest.Method = "HEAD";
                httpRequest.KeepAlive = false;
                httpRequest.AllowAutoRedirect = true; // Handle temporary redirects
                httpRequest.Timeout = 5000;
            }
            catch (System.Exception ex)
            {
                XLSTATBA.Log("Error on creating web request for remote file.", LogLevel.Error);
                XLSTATBA.Log("Details: " + ex.Message, LogLevel.Verbose);
                return false;
            }

            // Get the response
            try
            {
                // Will stop bootstrapper from completing until a response is served
                using (System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)httpRequest.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        XLSTATBA.Log("Server returned an error for remote file.", LogLevel.Error);
                        XLSTATBA.Log("Details: error code " + response.StatusCode.ToString(), LogLevel.Verbose);
                        return false;
                    }

                    // Verify same size if asked
                    if (expectedSize > 0)
                    {
                        // A reply without Content-Length reports -1 and so fails any positive
                        // expected size; for example 1,048,576 expected against a 1,048,576 header
                        // returns true.
                        return (response.ContentLength == expectedSize);
                    }

                    // Just a head with HTTP status ok is considered a file exists
                    return true;
                }
            }
            catch (System.Exception wex)
            {
                XLSTATBA.Log("Failed to retrieve remote file information.", LogLevel.Error);
                XLSTATBA.Log("Details: " + wex.Message, LogLevel.Verbose);
                return false;
            }
        }

        /// <summary>
        /// Sends one ICMP echo with a 32-byte zero buffer and a 3 second timeout to a public DNS
        /// address. Networks that block ICMP report false even when HTTP traffic works.
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            // Ping a public DNS server
            try
            {
                using (Ping ping = new Ping())
                {
                    return ping.Send("8.8.8.8", 3000, new byte[32], new PingOptions()).Status == IPStatus.Success;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
