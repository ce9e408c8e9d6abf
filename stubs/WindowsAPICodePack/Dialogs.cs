// Stand-in for the Windows API Code Pack's common file dialogs: only the members that the
// installer calls. It supports Windows Vista and later, and shows the Windows Forms folder
// browser in place of the shell's folder picker.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    public abstract class CommonFileDialog : IDisposable
    {
        /// <summary>
        /// True on Windows Vista (6.0) or later.
        /// </summary>
        public static bool IsPlatformSupported
        {
            get
            {
                return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6;
            }
        }

        public bool EnsureReadOnly { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
        public string InitialDirectory { get; set; }
        public string Title { get; set; }
        public string FileName { get; protected set; }

        public abstract CommonFileDialogResult ShowDialog(IntPtr ownerWindowHandle);

        /// <summary>
        /// Nothing to release: the folder browser is disposed as soon as it closes.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class CommonOpenFileDialog : CommonFileDialog
    {
        public bool IsFolderPicker { get; set; }
        public bool Multiselect { get; set; }

        public override CommonFileDialogResult ShowDialog(IntPtr ownerWindowHandle)
        {
            using (var browse = new FolderBrowserDialog { SelectedPath = InitialDirectory, Description = Title, ShowNewFolderButton = true })
            {
                if (browse.ShowDialog(Control.FromHandle(ownerWindowHandle)) != DialogResult.OK)
                    return CommonFileDialogResult.Cancel;

                FileName = browse.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }
    }
}
