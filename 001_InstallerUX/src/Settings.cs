/*
 * Compile-time constants shared across the installer: product name, telemetry and feedback
 * endpoints with their product ids, bundle package identifiers, a component lookup key and default
 * styling for progress screen text. Being const, each value is copied into calling code when that
 * code is compiled, so changing one needs every assembly that uses it to be rebuilt.
 */
namespace InstallerUX
{

    public static class Settings
    {
        public const string ProductName = "XLSTAT";

        public const bool AgreementsDefaultValue = false;

        public const bool Default32BitExcel = true;

        public const int ProgressScreenCycleInterval = 5000;

        public const int TelemetryProductId = 1;

        public const string TelemetryUrl = "https://events.example/api/InstallerOperation";

        public const int FeedbackProductId = 1;

        public const string FeedbackUrl = "https://events.example/api/InstallerFeedback";

        /// <summary>
        /// WPF pack URI for a manifest embedded as a resource in the InstallerUX assembly.
        /// </summary>
        public const string BundledScreensManifest = "pack://application:,,,/InstallerUX;component/Resources/ProgressScreens/manifest.json";

        public const string PingAddress = "8.8.8.8";

        public const string NetPackageName = "NetFx40Web";

        public const string XLSTAT32bitPackage = "Msi.XLSTATx86";

        public const string XLSTAT64bitPackage = "Msi.XLSTATx64";

        public const string XLSTATUWPPackage = "Msi.XLSTATuwp";

        public const string LookupComponentGuid = "{6D7533C8-961C-45ED-9A58-3BC70668A7F9}";

        /// <summary>
        /// Default styling for progress screen text; the size is a number and the rest are style
        /// keywords held as strings.
        /// </summary>
        public const int ScreenTextDefaultSize = 18;
        public const string ScreenTextDefaultColor = "white";
        public const string ScreenTextDefaultWeight = "normal";
        public const string ScreenTextDefaultDecoration = "none";
        public const string ScreenTextDefaultAlign = "left";
        public const string ScreenTextDefaultStyle = "normal";
        public const string ScreenTextDefaultFont = "Arial";

        public const string StoreOfficeAppName = "Microsoft.Office.Desktop_8wekyb3d8bbwe";
        public const string StoreOfficePkgNameStart = "Microsoft.Office.Desktop.Excel";

        public const string UserInstallDb = @"norrelor\\XLSTAT\\userinst";
    }
}
