/*
 * Makes sure a MergeSheets folder exists under the configured LanvoRo path and builds the paths of
 * the JSON files kept in it. It also declares plain field-only classes for sheet export options,
 * layout scale options and printer choices.
 */
using System.IO;

namespace LanvoRo.Lib
{
    public class AcadAppFolder
    {
        /// <summary>
        /// Directory.CreateDirectory creates MergeSheets and any missing parent folders, or simply
        /// returns the folder if it already exists. It runs when the class is first touched, so
        /// reading any path below creates the folder. If it fails, the error surfaces as a
        /// TypeInitializationException.
        /// </summary>
        public static readonly DirectoryInfo AcaDirectoryInfo =
            Directory.CreateDirectory(Path.Combine(AppConfig.Instance.Paths.LanvoRoPath, "MergeSheets"));
        /// <summary>
        /// These paths are fixed at first use. A later change of LanvoRoPath does not move them.
        /// </summary>
        public static string AcadCmd = Path.Combine(AcaDirectoryInfo.FullName, "AutoAcadCmd.json");
        /// <summary>
        /// These only name the files; nothing here creates or reads them.
        /// </summary>
        public static string PrinterSettings = Path.Combine(AcaDirectoryInfo.FullName, "PrinterSettings.json");
        public static string OleCmd = Path.Combine(AcaDirectoryInfo.FullName, "OleCmd.json");
        public static string ScaleList = Path.Combine(AcaDirectoryInfo.FullName, "ScaleList.json");
        public static string ScaleSettings = Path.Combine(AcaDirectoryInfo.FullName, "ScaleSettings.json");
    }
    public class AppJsonClass
    {
    }
    public class ExportSheetsClassForAcad
    {
        /// <summary>
        /// Fields are public and have no defaults beyond the language's own, so a new instance has
        /// false flags, zero Offset and null strings and lists.
        /// </summary>
        public bool AutoAudit;
        public bool ChangeColorEntity;
        public string FilePath;
        public bool GenSheetSetManager;
        public bool HiddenViewport;
        public bool MergeLayers;
        public bool NoMerging;
        public double Offset;
        public string OffsetUnit;
        public bool OpenFile2;
        public System.Collections.Generic.List<string> OrientationList;
        public System.Collections.Generic.List<double> PaperHeightList;
        public System.Collections.Generic.List<double> PaperWidthList;
        public string PrinterName;
        public string ProjectDir;
        public bool RasterToOle;
        public bool RunAcadSilent;
        public bool RunAcadVisible;
        public System.Collections.Generic.List<string> SheetFiles;
        public System.Collections.Generic.List<string> SheetFolder;
        public bool ShowSettings;
    }
    public class LayoutScaleInfo
    {
        /// <summary>
        /// ScaleFactors starts out null, like the other reference fields, until a caller assigns
        /// it.
        /// </summary>
        public System.Collections.Generic.List<double> ScaleFactors;
        public string ExportedDirectory;
        public bool IsAuto;
        public bool KeepLayoutScale;
        public bool GetExactScale;
        public bool ForceScale;
        public string TemplatePath;
        public string ProjectDir;
        public string FileName;
    }
    public class AcadPrinters
    {
        /// <summary>
        /// SePrinter, SeMedia and SeSize are plain strings; nothing here checks that they appear in
        /// the matching lists.
        /// </summary>
        public System.Collections.Generic.List<string> MediaList;
        public System.Collections.Generic.List<string> PaperSizeList;
        public System.Collections.Generic.List<string> Printers;
        public string SeMedia;
        public string SePrinter;
        public string SeSize;
        public bool TurnOnPrinterSettings;
    }
}
