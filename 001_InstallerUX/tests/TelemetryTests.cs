/*
 * Builds telemetry messages from operation results and checks how error codes, error details,
 * warning ids and the version are written.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace InstallerUX.Tests
{
    public class TelemetryTests
    {
        /// <summary>
        /// Sets the result on the context and a four-part version before reading the message.
        /// </summary>
        static TelemetryMessage Send(int result, WarningList warnings = null, OperationContext context = null)
        {
            context = context ?? new OperationContext();
            context.Result = result;
            var telemetry = new Telemetry(context);
            telemetry.SetVersion(new Version(2024, 3, 1, 7));
            if (warnings != null)
                telemetry.SetWarningList(warnings);
            return (TelemetryMessage)telemetry.GetMessage();
        }

        [Fact]
        public void ErrorCodesAreSentPlainUpToOneHundredAndInHexBeyond()
        {
            // A result of 0 sends no error entry at all.
            Assert.Null(Send(0).er);
            Assert.Equal("5", Send(5).er.c);
            // A negative result is written as the hex of its unsigned 32-bit form.
            Assert.Equal("0x80070005", Send(-2147024891).er.c);
            Assert.Equal("0x65", Send(101).er.c);

            var failed = new OperationContext { LastPackageId = "Msi.XLSTATx64.Machine" };
            failed.ErrorsData.Add(new InstallErrorData { Message = "disk; full", Type = "Elevated" });
            // The detail joins key=value fields with semicolons, so the semicolon inside the
            // message turns into an underscore.
            Assert.Equal("pkg=Msi.XLSTATx64.Machine;errmsg=disk_ full;errtype=Elevated", Send(1603, null, failed).er.d);
        }

        [Fact]
        public void TheMessageCarriesTheWarningIdsAndTheShortVersion()
        {
            var warnings = new WarningList(new List<Warning> { new Warning("WPS", "", ""), new Warning("DUIP", "", "") });
            var message = Send(0, warnings);
            Assert.Equal(new[] { "WPS", "DUIP" }, message.w);
            // The version is cut to its first three parts.
            Assert.Equal("2024.3.1", message.ver);
            // Without a warning list the ids are an empty array, not null.
            Assert.Empty(Send(0).w);
        }
    }
}
