/*
 * Wraps the open, save and folder dialogs the add-in uses. Each Brown method shows one dialog and
 * returns true only when the user confirms; on true it writes the chosen path into one of the
 * static properties, which the caller reads next. Because those properties are static, every
 * instance shares them and they keep the last confirmed choice, while a cancel leaves them
 * untouched. The file dialogs open in the FQUL folder under the user's temp path.
 */
using System.IO;
using Microsoft.Win32;

namespace LanvoRo.ThisApp
{
    public class BrownSavePath
    {
        /// <summary>
        /// Written by the family, dst, Revit, dwg and single-image pickers, so read it straight
        /// after the call that returned true; the next pick overwrites it.
        /// </summary>
        public static string PathX { get; set; }

        public static string FolderPathX { get; set; }

        public static string[] FolderPathXs { get; set; }

        public static string ExportFileTxt { get; set; }

        public static string MlaPath { get; set; }

        /// <summary>
        /// Starts as an empty array, not null, so it can be enumerated before any multi-image pick
        /// replaces it.
        /// </summary>
        public static string[] PathXs { get; set; } = new string[0];

        /// <summary>
        /// With checkExist true the save dialog accepts only an existing file; either way an
        /// existing target brings up the overwrite prompt, and a name typed without an extension
        /// gets .rfa.
        /// </summary>
        public bool BrownSavePathX(bool checkExist, string fileName)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            string tempFolder = Path.GetTempPath() + "\\FQUL";
            dialog.InitialDirectory = Path.GetFullPath(tempFolder);
            dialog.Title = "Shared Family File";
            dialog.CheckFileExists = checkExist;
            dialog.OverwritePrompt = true;
            dialog.CheckPathExists = true;
            dialog.DefaultExt = "rfa";
            dialog.Filter = "Family files (*.rfa)|*.rfa|All files (*.*)|*.*";
            dialog.FilterIndex = 1;
            // Restores the process's current directory after the dialog closes, so relative paths
            // used elsewhere resolve as before.
            dialog.RestoreDirectory = true;
            dialog.FileName = fileName;
            // ShowDialog returns a nullable bool; only true counts as a confirm, so false and null
            // both make the method return false.
            if (dialog.ShowDialog() == true)
            {
                PathX = dialog.FileName;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same pattern as BrownSavePathX, with the filter limited to .dst files; the result also
        /// goes to PathX.
        /// </summary>
        public bool BrownDstFile(string fileName)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            string tempFolder = Path.GetTempPath() + "\\FQUL";
            dialog.InitialDirectory = Path.GetFullPath(tempFolder);
            dialog.Title = "Create dst File";
            dialog.OverwritePrompt = true;
            dialog.CheckPathExists = true;
            dialog.DefaultExt = "dst";
            dialog.Filter = "DST files (*.dst)|*.dst";
            dialog.FilterIndex = 1;
            dialog.RestoreDirectory = true;
            dialog.FileName = fileName;
            if (dialog.ShowDialog() == true)
            {
                PathX = dialog.FileName;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stores the chosen path in ExportFileTxt, not in PathX; the suggested name is fileName
        /// (MLAstd.txt when none is given).
        /// </summary>
        public bool BrownSaveLayerFile(string fileName = "MLAstd")
        {
            SaveFileDialog dialog = new SaveFileDialog();
            string tempFolder = Path.GetTempPath() + "\\FQUL";
            dialog.InitialDirectory = Path.GetFullPath(tempFolder);
            dialog.Title = "Export Layer File";
            dialog.CheckFileExists = false;
            dialog.OverwritePrompt = true;
            dialog.CheckPathExists = true;
            dialog.DefaultExt = "txt";
            dialog.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
            dialog.FilterIndex = 1;
            dialog.RestoreDirectory = true;
            dialog.FileName = fileName;
            if (dialog.ShowDialog() == true)
            {
                ExportFileTxt = dialog.FileName;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Picks an existing layer text file and stores its path in ExportFileTxt.
        /// </summary>
        public bool BrownOpenLayerFile()
        {
            var dialog = new OpenFileDialog { Title = "Import Layer File", Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*" };
            if (!ShowOpenDialog(dialog)) return false;
            ExportFileTxt = dialog.FileName;
            return true;
        }

        /// <summary>
        /// Picks a Revit project file and stores its path in PathX.
        /// </summary>
        public bool BrownOpenRevitFiles()
        {
            var dialog = new OpenFileDialog { Title = "Revit Project", Filter = "Revit files (*.rvt)|*.rvt" };
            if (!ShowOpenDialog(dialog)) return false;
            PathX = dialog.FileName;
            return true;
        }

        /// <summary>
        /// Shared tail of the two open helpers above: it sets the FQUL start folder and directory
        /// restore, shows the dialog and reports a confirm as true.
        /// </summary>
        private static bool ShowOpenDialog(OpenFileDialog dialog)
        {
            dialog.InitialDirectory = Path.GetFullPath(Path.GetTempPath() + "\\FQUL");
            dialog.RestoreDirectory = true;
            return dialog.ShowDialog() == true;
        }

        /// <summary>
        /// Picks a folder (the export windows' output folder) and stores it in FolderPathX.
        /// </summary>
        public bool BrownFolder()
        {
            // The using block disposes the WinForms folder dialog whether the user confirms or
            // cancels.
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = "Select output folder";
                // Opens on the previously chosen folder; before any pick FolderPathX is null, and
                // an empty path is passed instead.
                dialog.SelectedPath = FolderPathX ?? "";
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return false;
                FolderPathX = dialog.SelectedPath;
                return true;
            }
        }

        public bool BrownOpenDwg()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            string tempFolder = Path.GetTempPath() + "\\FQUL";
            dialog.InitialDirectory = Path.GetFullPath(tempFolder);
            dialog.Title = "AutoCAD Drawing";
            dialog.Filter = "ACAD files (*.dwg)|*.dwg";
            dialog.FilterIndex = 1;
            dialog.RestoreDirectory = true;
            if (dialog.ShowDialog() == true)
            {
                PathX = dialog.FileName;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Set up exactly like BrownOpenDwg: it picks one .dwg file into PathX rather than a
        /// folder.
        /// </summary>
        public bool BrownOpenFolder()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            string tempFolder = Path.GetTempPath() + "\\FQUL";
            dialog.InitialDirectory = Path.GetFullPath(tempFolder);
            dialog.Title = "AutoCAD Drawing";
            dialog.Filter = "ACAD files (*.dwg)|*.dwg";
            dialog.FilterIndex = 1;
            dialog.RestoreDirectory = true;
            if (dialog.ShowDialog() == true)
            {
                PathX = dialog.FileName;
                return true;
            }
            return false;
        }

        /// <summary>
        /// multiFiles chooses both the selection mode and the target: true stores all chosen files
        /// in PathXs, and false stores one in PathX. Choosing a.png and b.jpg with true gives
        /// PathXs {a.png, b.jpg} and leaves PathX alone.
        /// </summary>
        public bool BrownOpenImg(bool multiFiles)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            string tempFolder = Path.GetTempPath() + "\\FQUL";
            dialog.InitialDirectory = Path.GetFullPath(tempFolder);
            dialog.Title = "Image Files";
            dialog.Filter = "Image Files|*.jpg;*.jpeg;*.png;*.bmp";
            dialog.FilterIndex = 1;
            dialog.RestoreDirectory = true;
            dialog.Multiselect = multiFiles;
            // Each condition tests multiFiles before calling ShowDialog, so the dialog is shown
            // exactly once: with true, a cancel makes the else branch fail on !multiFiles without
            // showing it again.
            if (multiFiles && dialog.ShowDialog() == true)
            {
                PathXs = dialog.FileNames;
                return true;
            }
            else if (!multiFiles && dialog.ShowDialog() == true)
            {
                PathX = dialog.FileName;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Save-side counterpart of BrownOpenSaveMlaFile; both write MlaPath, and checkExist works
        /// as in BrownSavePathX.
        /// </summary>
        public bool BrownSaveMlaFile(bool checkExist, string fileName)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            string tempFolder = Path.GetTempPath() + "\\FQUL";
            dialog.InitialDirectory = Path.GetFullPath(tempFolder);
            dialog.Title = "Save the file";
            dialog.CheckFileExists = checkExist;
            dialog.OverwritePrompt = true;
            dialog.CheckPathExists = true;
            dialog.DefaultExt = "mla";
            dialog.Filter = "MLA file (*.mla)|*.mla|All files (*.*)|*.*";
            dialog.FilterIndex = 1;
            dialog.RestoreDirectory = true;
            dialog.FileName = fileName;
            if (dialog.ShowDialog() == true)
            {
                MlaPath = dialog.FileName;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Picks an existing .mla file, or any file, into MlaPath.
        /// </summary>
        public bool BrownOpenSaveMlaFile()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            string tempFolder = Path.GetTempPath() + "\\FQUL";
            dialog.InitialDirectory = Path.GetFullPath(tempFolder);
            dialog.Title = "Parameter File";
            dialog.Filter = "MLA files (*.mla)|*.mla|All files (*.*)|*.*";
            dialog.FilterIndex = 1;
            dialog.RestoreDirectory = true;
            if (dialog.ShowDialog() == true)
            {
                MlaPath = dialog.FileName;
                return true;
            }
            return false;
        }
    }
}
