// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.Windows and Windows.Data), written for this
// project's build and tests; it is not Autodesk's library. See stubs/README.md.
using System;
using System.IO;
using System.Linq;

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>The host's main window; no window is drawn here, so its handle is zero.</summary>
    public class Window
    {
        public IntPtr Handle => IntPtr.Zero;
    }

    /// <summary>
    /// The host's file dialog, on the console: it writes its title and reads the picked paths from
    /// one line of standard input, separated by ';'. An empty line or the end of input is Cancel.
    /// </summary>
    public class OpenFileDialog
    {
        private readonly string _title;
        private readonly OpenFileDialogFlags _flags;
        private string[] _fileNames = new string[0];

        public OpenFileDialog(string title, string defaultName, string extension, string dialogName, OpenFileDialogFlags flags)
        {
            _title = title;
            _flags = flags;
        }

        [Flags]
        public enum OpenFileDialogFlags
        {
            AllowMultiple = 1
        }

        /// <summary>True when files were picked; without AllowMultiple only the first is taken.</summary>
        public bool? ShowModal()
        {
            Console.Write($"\n{_title}: ");
            string line = Console.ReadLine();
            _fileNames = (line ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(name => name.Trim().Trim('"'))
                .Where(name => name.Length > 0)
                .Select(Path.GetFullPath)
                .Take(_flags.HasFlag(OpenFileDialogFlags.AllowMultiple) ? int.MaxValue : 1)
                .ToArray();
            return _fileNames.Length > 0;
        }

        public string[] GetFilenames() => (string[])_fileNames.Clone();
    }
}

namespace Autodesk.AutoCAD.Windows.Data
{
    /// <summary>The hatch patterns the host offers.</summary>
    public class HatchPatterns
    {
        internal static readonly string[] Names = { "ANGLE", "ANSI31", "ANSI32", "ANSI37", "AR-CONC", "AR-SAND", "BRICK", "CROSS", "DOTS", "EARTH", "GRASS", "LINE", "NET", "SOLID" };

        public static HatchPatterns Instance { get; } = new HatchPatterns();

        public HatchRibbonItem[] AllPatterns => Names.Select(name => new HatchRibbonItem(name)).ToArray();
    }

    public class HatchRibbonItem
    {
        private readonly string _name;

        internal HatchRibbonItem(string name)
        {
            _name = name;
        }

        /// <summary>The pattern's name.</summary>
        public override string ToString() => _name;
    }
}
