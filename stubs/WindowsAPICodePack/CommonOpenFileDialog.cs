// Stand-in for the Windows API Code Pack (Microsoft.WindowsAPICodePack.Shell), written for this
// project from its callers: no package registry serves it. It hands on to the framework's own
// file and folder dialogs.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok = 1,
        Cancel = 2
    }

    /// <summary>
    /// Picks one file, or a folder when IsFolderPicker is set.
    /// </summary>
    public class CommonOpenFileDialog
    {
        public string Title { get; set; }
        public bool IsFolderPicker { get; set; }
        public string InitialDirectory { get; set; }
        public string DefaultDirectory { get; set; }
        public bool EnsureFileExists { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool EnsureReadOnly { get; set; }
        public bool EnsureValidNames { get; set; }
        public bool Multiselect { get; set; }
        // The framework dialogs have no counterpart for these three; they are kept as set.
        public bool AddToMostRecentlyUsedList { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
        public bool ShowPlacesList { get; set; }

        /// <summary>
        /// The chosen file or folder after ShowDialog returned Ok.
        /// </summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            // An empty initial folder falls back to the default one, as the callers set both.
            var initial = string.IsNullOrEmpty(InitialDirectory) ? DefaultDirectory : InitialDirectory;
            if (IsFolderPicker)
            {
                using (var dialog = new FolderBrowserDialog())
                {
                    dialog.Description = Title;
                    dialog.SelectedPath = initial ?? string.Empty;
                    if (dialog.ShowDialog() != DialogResult.OK) return CommonFileDialogResult.Cancel;
                    FileName = dialog.SelectedPath;
                    return CommonFileDialogResult.Ok;
                }
            }
            using (var dialog = new OpenFileDialog())
            {
                dialog.Title = Title;
                dialog.InitialDirectory = initial ?? string.Empty;
                dialog.CheckFileExists = EnsureFileExists;
                dialog.CheckPathExists = EnsurePathExists;
                dialog.ReadOnlyChecked = EnsureReadOnly;
                dialog.ValidateNames = EnsureValidNames;
                dialog.Multiselect = Multiselect;
                if (dialog.ShowDialog() != DialogResult.OK) return CommonFileDialogResult.Cancel;
                FileName = dialog.FileName;
                return CommonFileDialogResult.Ok;
            }
        }
    }
}
