using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Threading.Tasks;
using Microsoft.CSharp;
using XLstatLicenseManager.Localization;
using XLstatLicenseManager.Models;
using XLstatLicenseManager.Utils;
using Xunit;

namespace XLstatLicenseManager.Tests
{
    /// <summary>
    /// XLC against a fake xlc.exe compiled here, which prints out.txt, records its arguments in
    /// args.txt and exits with the code in code.txt.
    /// </summary>
    public class XlcTests : IDisposable
    {

        /// <summary>
        /// The space in the folder name puts a space in the path of the executable XLC runs.
        /// </summary>
        readonly string mFolder = Path.Combine(Path.GetTempPath(), "xlc test " + Guid.NewGuid().ToString("N"));
        readonly XLC mXlc;

        public XlcTests()
        {
            Directory.CreateDirectory(mFolder);
            // The compiled program reads its files from its own folder, so each answer is set by
            // rewriting code.txt and out.txt before a call.
            var compiled = new CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(mFolder, "xlc.exe") },
                @"using System; using System.IO;
using System.Threading.Tasks;
                  static class Fake { static int Main(string[] args) {
                      string folder = AppDomain.CurrentDomain.BaseDirectory;
                      File.WriteAllLines(Path.Combine(folder, ""args.txt""), args);
                      Console.Write(File.ReadAllText(Path.Combine(folder, ""out.txt"")));
                      return int.Parse(File.ReadAllText(Path.Combine(folder, ""code.txt""))); } }");
            // A compile error here would make every later failure misleading.
            Assert.Empty(compiled.Errors);

            var install = new InstallationModel();
            typeof(InstallationModel).GetProperty("RootFolder").SetValue(install, mFolder);
            mXlc = new XLC(install);
            // Default answer of exit 0 and no output, so both files exist before any test runs.
            Answer(0, "");
        }

        public void Dispose()
        {
            Directory.Delete(mFolder, true);
        }

        void Answer(int exitCode, string output)
        {
            File.WriteAllText(Path.Combine(mFolder, "code.txt"), exitCode.ToString());
            File.WriteAllText(Path.Combine(mFolder, "out.txt"), output);
        }

        string[] Arguments()
        {
            return File.ReadAllLines(Path.Combine(mFolder, "args.txt"));
        }

        [Fact]
        public async Task TheStatusIsReadFromItsKeyValueLines()
        {
            // A line without a colon and an unknown key are skipped; spaces around the colon are
            // trimmed, and the domain keeps its later colon.
            Answer(0, "Client_HostID: 0A1B\r\nLicense_Status : Active\r\nnot a field\r\nLicense_Domain: http://example.com:8080\r\n"
                + "Expiration: 2030-01-31\r\nMaintenance_Expiration: soon\r\nAlias_Name: Lab\r\nError_Code: 16\r\nUnknown: x\r\n");
            var status = await mXlc.GetStatusAsync();

            // The status is asked for with --light.
            Assert.Equal(new[] { "status", "--light" }, Arguments());
            // A status of Active with Error_Code 16 still reads as not activated, with the
            // maintenance-expired error.
            Assert.False(status.IsActivated);
            Assert.Equal("0A1B", status.HostId);
            Assert.Equal("Active", status.Status);
            Assert.Equal("http://example.com:8080", status.Domain);
            Assert.Equal(new DateTime(2030, 1, 31), status.Expiration);
            Assert.True(status.HasExpiration);
            // An unparsable Maintenance_Expiration leaves HasEndOfUpdates false.
            Assert.False(status.HasEndOfUpdates);
            Assert.Equal("Lab", status.Alias);
            Assert.Equal(Strings.ErrorMaintenanceExpired, status.Error);
        }

        [Fact]
        public async Task ExitCodesBecomeTheExceptionsThatChooseTheNextStep()
        {
            // Exit code 7 gives a CommunicationException and 5 an ElevationRequiredException; an
            // unlisted code such as 250 gives a plain Exception naming it.
            Answer(7, "");
            var communication = await Assert.ThrowsAsync<CommunicationException>(() => mXlc.ActivateLicenseAsync("KEY"));
            Assert.Equal(Strings.MessageFailedActivate + Strings.ColonSeparator + Strings.ErrorCommTls, communication.Message);

            Answer(5, "");
            await Assert.ThrowsAsync<ElevationRequiredException>(() => mXlc.RefreshLicenseAsync());

            Answer(250, "");
            var unknown = await Assert.ThrowsAsync<Exception>(() => mXlc.GetStatusAsync());
            Assert.Equal(Strings.MessageFailedStatus + Strings.ColonSeparator + string.Format(Strings.ErrorUnknown, 250), unknown.Message);
        }

        [Fact]
        public async Task ArgumentsWithSpacesQuotesAndBackslashesArriveWhole()
        {
            // Spaces, quotes and a trailing backslash must all survive the command line unchanged.
            string path = @"C:\Response files\my ""key"" file\";
            await mXlc.ImportLicenseAsync(path);
            Assert.Equal(new[] { "import", "-l", "-f", path }, Arguments());

            // An empty argument becomes "", inner quotes become \", and a trailing backslash with
            // no space around it is left as it is.
            Assert.Equal(@"status ""a b"" """" ""say \""hi\"""" end\", CommandLine.JoinArguments("status", "a b", "", @"say ""hi""", @"end\"));
        }

    }
}
