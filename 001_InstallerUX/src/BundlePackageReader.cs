/*
 * Reads package and payload descriptions from BootstrapperApplicationData.xml, which sits beside
 * the executing assembly, into two static lists. Each entry wraps its XML element and reads
 * attributes through XObjectParser each time a property is used. Read creates new empty lists,
 * loads the document through ApplicationData, and fills them with every WixPackageProperties and
 * WixPayloadProperties element. A missing file, a parse error or a wrong root leaves the lists
 * empty, or partly filled if a failure occurs mid-way. Read returns true in every case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace InstallerUX
{
    /// <summary>
    /// Each property reads its attribute again on every access. A missing attribute gives "",
    /// false, 0 or a null Version.
    /// </summary>
    public class PackageInfo : XObjectParser
    {
        public PackageInfo(XElement elem)
        {
            Initialize(elem);
        }

        /// <summary>
        /// The package identifier is stored in the attribute named "Package".
        /// </summary>
        public string PackageId { get { return GetString("Package", ""); } }
        public string PackageType { get { return GetString("PackageType", ""); } }
        public string DisplayName { get { return GetString("DisplayName", ""); } }
        public string Description { get { return GetString("Description", ""); } }
        public bool Vital { get { return GetBool("Vital", false); } }
        public Version Version { get { return GetVersion("Version"); } }
        public bool Permanent { get { return GetBool("Permanent", false); } }
        public bool Compressed { get { return GetBool("Compressed", false); } }
        public bool Cache { get { return GetBool("Cache", false); } }
        public bool DisplayInternalUI { get { return GetBool("DisplayInternalUI", false); } }
        public string LogPathVariable { get { return GetString("LogPathVariable", ""); } }
        public string RollbackLogPathVariable { get { return GetString("RollbackLogPathVariable", ""); } }
        /// <summary>
        /// Sizes are parsed as int, so a value that is not numeric or is beyond the Int32 range
        /// reads as 0.
        /// </summary>
        public int DownloadSize { get { return GetInt("DownloadSize", 0); } }
        public int PackageSize { get { return GetInt("PackageSize", 0); } }
        public int InstalledSize { get { return GetInt("InstalledSize", 0); } }
        public string ProductCode { get { return GetString("ProductCode", ""); } }
        public string UpgradeCode { get { return GetString("UpgradeCode", ""); } }
        public string InstallCondition { get { return GetString("InstallCondition", ""); } }
    }

    /// <summary>
    /// Describes one payload file of the bundle and the package it belongs to.
    /// </summary>
    public class PayloadInfo : XObjectParser
    {
        public PayloadInfo(XElement elem)
        {
            Initialize(elem);
        }

        public string Payload { get { return GetString("Payload", ""); } }
        public string Package { get { return GetString("Package", ""); } }
        public string Name { get { return GetString("Name", ""); } }
        public string Container { get { return GetString("Container", ""); } }
        public int Size { get { return GetInt("Size", 0); } }
        public bool LayoutOnly { get { return GetBool("LayoutOnly", false); } }
        public string DownloadUrl { get { return GetString("DownloadUrl", ""); } }
        /// <summary>
        /// A payload counts as remote when it has a non-empty download URL. IsLocal is the exact
        /// negation, so every payload is exactly one of the two.
        /// </summary>
        public bool IsRemote { get { return !string.IsNullOrEmpty(DownloadUrl); } }
        public bool IsLocal { get { return !IsRemote; } }
    }

    public static class BundlePackageReader
    {
        /// <summary>
        /// Every element lookup is qualified with this namespace, so elements in any other
        /// namespace are not matched.
        /// </summary>
        private static XNamespace mNS = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";
        private static bool mInitialized = false;

        /// <summary>
        /// Callers use Packages and Payloads only after this call, because both are null until it
        /// runs.
        /// </summary>
        public static bool Read()
        {
            if (mInitialized)
                return true;

            Packages = new List<PackageInfo>();
            Payloads = new List<PayloadInfo>();

            var appData = ApplicationData;
            if (appData != null)
            {
                try
                {
                    // Descendants matches entries at any depth below the root element.
                    foreach (var package in appData.Descendants(mNS + "WixPackageProperties").Select(x => new PackageInfo(x)))
                        Packages.Add(package);

                    foreach (var payload in appData.Descendants(mNS + "WixPayloadProperties").Select(x => new PayloadInfo(x)))
                        Payloads.Add(payload);
                }
                catch
                {
                }
            }

            return true;
        }

        public static List<PackageInfo> Packages { get; private set; }
        public static List<PayloadInfo> Payloads { get; private set; }

        /// <summary>
        /// Reads and parses the file on every access. Any I/O or parse error gives null, and so
        /// does a root element that is missing or in another namespace.
        /// </summary>
        private static XElement ApplicationData
        {
            get
            {
                try
                {
                    var folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    using (var reader = new StreamReader(Path.Combine(folder, "BootstrapperApplicationData.xml")))
                    {
                        return XDocument.Parse(reader.ReadToEnd()).Element(mNS + "BootstrapperApplicationData");
                    }
                }
                catch
                {
                    return null;
                }
            }
        }
    }
}
