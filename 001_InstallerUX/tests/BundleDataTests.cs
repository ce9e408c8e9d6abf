/*
 * Checks that installer data is read as the installer expects: package and payload records from
 * the data file beside the assembly, the pairs in a files-in-use message, the progress screens
 * manifest built into the assembly, and the order in which progress screens take turns.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Web.Script.Serialization;
using InstallerUX.UI;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace InstallerUX.Tests
{
    public class BundleDataTests
    {
        [Fact]
        public void ThePackageReaderReadsPackagesAndPayloadsBesideTheAssembly()
        {
            string folder = Path.GetDirectoryName(typeof(BundlePackageReader).Assembly.Location);
            // The reader looks for the data file in its own assembly's folder, so the test writes
            // it there before reading.
            File.WriteAllText(Path.Combine(folder, "BootstrapperApplicationData.xml"),
                "<BootstrapperApplicationData xmlns=\"http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData\">"
                + "<WixPackageProperties Package=\"Msi.XLSTATx64.Machine\" Description=\"XLSTAT 64-bit\" Vital=\"yes\" Version=\"2024.3.1.7\" ProductCode=\"{0A}\" />"
                + "<WixPayloadProperties Payload=\"Exe.R\" Package=\"Exe.R\" Name=\"R.exe\" Size=\"1024\" DownloadUrl=\"https://dl.example/{0}/{2}\" />"
                + "</BootstrapperApplicationData>");

            // Read reports success with true, after which Packages and Payloads hold one entry
            // each.
            Assert.True(BundlePackageReader.Read());
            var package = BundlePackageReader.Packages.Single();
            Assert.Equal("Msi.XLSTATx64.Machine", package.PackageId);
            Assert.Equal("XLSTAT 64-bit", package.Description);
            Assert.True(package.Vital);
            Assert.Equal("2024.3.1.7", package.Version.ToString());
            var payload = BundlePackageReader.Payloads.Single();
            // The payload carries a DownloadUrl and is expected to count as remote.
            Assert.True(payload.IsRemote);
            Assert.Equal(1024, payload.Size);
            // The placeholders {0} and {2} of the template come out as Exe.R and R.exe here.
            Assert.Equal("https://dl.example/Exe.R/R.exe", Utils.GetDownloadURL(payload));
        }

        [Fact]
        public void FilesInUseComeInPairsOfProcessNameAndDetail()
        {
            // The strings come in pairs: even indexes hold process names and odd indexes hold
            // details, and only the names are kept, in order.
            var valid = new FileInUseMessageProcessor(new ExecuteFilesInUseEventArgs("Msi", new[] { "EXCEL.EXE", "Excel", "WINWORD.EXE", "Word" }));
            Assert.True(valid.IsValid);
            Assert.Equal(new[] { "EXCEL.EXE", "WINWORD.EXE" }, valid.ProcessNames);

            // An odd count, with a name left without a detail, makes the message invalid.
            Assert.False(new FileInUseMessageProcessor(new ExecuteFilesInUseEventArgs("Msi", new[] { "EXCEL.EXE" })).IsValid);
            // A pair with an empty detail is also invalid.
            Assert.False(new FileInUseMessageProcessor(new ExecuteFilesInUseEventArgs("Msi", new[] { "EXCEL.EXE", "" })).IsValid);
        }

        [Fact]
        public void TheShippedProgressManifestHasAScreenForEveryPhaseWithALink()
        {
            // The pack URI /InstallerUX;component/Resources/ProgressScreens/manifest.json reads this resource
            var resources = new ResourceManager("InstallerUX.g", typeof(ProgressScreen).Assembly);
            // The path is in lower case because WPF stores its built-in resources under
            // lower-cased names.
            string manifest = new StreamReader(resources.GetStream("resources/progressscreens/manifest.json")).ReadToEnd();
            var data = new JavaScriptSerializer().Deserialize<ProgressScreenCollectionData>(manifest);
            // The language given here shows up in the link that is checked below.
            var screen = new ProgressScreen("fr", data.screens.Single());

            // The one shipped screen must be ready for both operations.
            Assert.True(screen.IsReady(Operation.Installation));
            Assert.True(screen.IsReady(Operation.Uninstallation));
            var text = screen.Texts.Single();
            Assert.Equal("https://www.example.com/fr/getting-started", text.LinkURL);
            Assert.True(text.ClickCommand.CanExecute(null));
        }

        [Fact]
        public void TheProgressScreensTryTheCurrentScreenLast()
        {
            // As the assertions show, the screen with phases "a" is ready for both operations and
            // the one with "i" only for installation.
            var screens = new ProgressScreenCollection("en");
            foreach (var phases in new[] { "a", "i" })
                screens.Screens.Add(new ProgressScreen("en", new ProgressScreenData { phases = phases, texts = new List<ProgressScreenTextData>() }));

            // Installation gets screen 1. Uninstallation then gets screen 0, and a second
            // uninstallation gets screen 0 again, because screen 1 is not ready and the current
            // screen is tried last.
            Assert.Same(screens.Screens[1], screens.NextAvailable(Operation.Installation));
            Assert.Same(screens.Screens[0], screens.NextAvailable(Operation.Uninstallation));
            Assert.Same(screens.Screens[0], screens.NextAvailable(Operation.Uninstallation));
        }
    }
}
