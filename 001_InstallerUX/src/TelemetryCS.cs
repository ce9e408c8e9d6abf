/*
 * Collects per-run installer data and turns it into one HTTP telemetry message. The operation
 * context comes in at construction, and version, warnings and click counts come through setters.
 * Two chronometers time the whole UI session and the operation. GetMessage reads all of this into
 * a TelemetryMessage and stops the session timer. SetVersion must be called first, with a version
 * of at least three components, or ToString(3) throws.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Globalization;

using Microsoft.Win32;

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

using InstallerUX.Localization;

namespace InstallerUX
{
    public class Telemetry : IHttpMessageFactory
    {
        /// <summary>
        /// Sent as "X-msg-version: 1" by GetAdditionalHeaders.
        /// </summary>
        private const string mVersHeader = "X-msg-version";
        private const int mMsgVersion = 1;

        public Telemetry(OperationContext context)
        {
            mContext = context;
            UXChronometer = new Chronometer();
            OperationChronometer = new Chronometer();
        }

        public Chronometer UXChronometer { get; private set; }

        public Chronometer OperationChronometer { get; private set; }

        public OperationContext OperationContext { get { return mContext; } }

        /// <summary>
        /// Builds a fresh message on each call; whether the scope is per-machine is passed to the
        /// machine identifier lookup.
        /// </summary>
        public IHttpMessage GetMessage()
        {
            // Fill public part
            var msg = new TelemetryMessage()
            {
                hid = Utils.GetMachineIdentificator(mContext.InstallScope == InstallScope.PerMachine),
                uid = Utils.GetUserIdentificator(),
                sid = Utils.GetSessionIdentifier(),

                op = (byte)mContext.Operation,
                p = Settings.TelemetryProductId,
                s = GetInstallScope(),

                ver = mVersion.ToString(3),

                nc = mClicks,

                er = GetError(mContext.Result),
                w = GetWarnings()
            };

            // Fill anonymised part
            msg.dur = OperationChronometer.TimeSpan.TotalSeconds.ToString("0.00", CultureInfo.InvariantCulture);

            // Compute total time
            UXChronometer.Stop();
            // Total time is read after the UX chronometer stops, while the operation chronometer
            // is read without stopping it. Both give seconds with two decimals and an invariant
            // separator, such as "12.50".
            msg.durtot = UXChronometer.TimeSpan.TotalSeconds.ToString("0.00", CultureInfo.InvariantCulture);

            return msg;
        }

        public string[] GetAdditionalHeaders()
        {
            return new string[] { mVersHeader + ": " + mMsgVersion.ToString() };
        }

        public string GetURL()
        {
            return "https://appevent.example/api/InstallerOperation";
        }

        public void SetVersion(Version version)
        {
            mVersion = version;
        }

        public void SetWarningList(WarningList w)
        {
            mWarnings = w;
        }

        public void AddClick(int amount = 1)
        {
            mClicks += amount;
        }

        /// <summary>
        /// PerMachine maps to 1, PerUser to 2, and anything else to 0.
        /// </summary>
        private byte GetInstallScope()
        {
            if (mContext.InstallScope == InstallScope.PerMachine)
                return 1;
            if (mContext.InstallScope == InstallScope.PerUser)
                return 2;
            return 0;
        }

        /// <summary>
        /// Copies the warning ids in list order; with no warning list it sends an empty array.
        /// </summary>
        private string[] GetWarnings()
        {
            if (mWarnings == null)
                return new string[] { };

            string[] list = new string[mWarnings.Count];
            int i = 0;
            foreach (var item in mWarnings.Items)
            {
                list[i] = item.Id;
                ++i;
            }
            return list;
        }

        private string GetCurrentPackage()
        {
            if (mContext.LastPackageId == null)
                return "";
            return mContext.LastPackageId;
        }

        public bool HasMessage()
        {
            return true;
        }

        /// <summary>
        /// Zero means success and yields no error object. Codes 1 to 100 stay decimal; others
        /// become hex of the 32-bit value, so 1603 gives "0x643" and -1 gives "0xFFFFFFFF". The
        /// detail joins "pkg=", "errmsg=" and "errtype=" parts with semicolons, so semicolons in
        /// the message are turned into underscores.
        /// </summary>
        private TelemetryError GetError(int code)
        {
            if (code == 0)
                return null;

            var err = new TelemetryError();
            if (code < 0 || code > 100)
            {
                err.c = "0x" + code.ToString("X");
            }
            else
            {
                err.c = code.ToString();
            }

            err.d = "";
            if (!String.IsNullOrWhiteSpace(GetCurrentPackage()))
                err.d = "pkg=" + GetCurrentPackage();
            if (mContext.LastErrorData != null)
            {
                if (!String.IsNullOrEmpty(err.d))
                    err.d += ";";
                err.d += "errmsg=" + mContext.LastErrorData.Message.Replace(';', '_');
                err.d += ";errtype=" + mContext.LastErrorData.Type;
            }

            return err;
        }

        private OperationContext mContext;
        private Version mVersion;

        private WarningList mWarnings;
        private int mClicks;
    }

    public class TelemetryError
    {
        public string c { get; set; }
        public string d { get; set; }
    }

    public class TelemetryMessage : IHttpMessage
    {
        public string hid { get; set; }
        public string uid { get; set; }
        public string sid { get; set; }
        /// <summary>
        /// Always 0.
        /// </summary>
        public byte os { get { return 0; } }


        public int p { get; set; }
        public byte s { get; set; }
        public string durtot { get; set; }
        public string dur { get; set; }
        public byte op { get; set; }
        public int nc { get; set; }
        public TelemetryError er { get; set; }

        public string ver { get; set; }
        public string[] w { get; set; }
    }
}
