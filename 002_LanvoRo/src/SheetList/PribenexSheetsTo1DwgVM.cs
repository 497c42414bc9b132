/*
 * View model for the merged-sheet export window. The constructor collects the active document's
 * sheet sets, DWG export setups and drawing sheets, then sets default options. Properties with
 * backing fields raise PropertyChanged for bindings. BrownSavePath chooses the output file,
 * WriteJson writes a subset of options to JSON, and ReadJson restores that subset. ReadJson relies
 * on SettingList, which the constructor has already filled. NumericComparer passes string pairs to
 * StringLogicalComparer.
 */
#region

using LanvoRo.Others;
using LanvoRo.Support;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Win32;
using LanvoRo.ThisApp;
using Newtonsoft.Json;

#endregion

namespace LanvoRo.SheetList;

public class PribenexSheetsTo1DwgVm : ViewModelBase
{
    /// <summary>
    /// Appended after the model's sheet set names, so it is always the last entry and the initial
    /// selection.
    /// </summary>
    private string _default = "-Default-";
    private string _percentFinish;

    public
        List<ViewSheet> AllView;

    public
        Application App;

    public
        bool ChangeLanguage;

    public
        Document Doc;

    public
        List<ExportDWGSettings> DWGSettings;

    public
        BrowserOrganization
        OrgSchedule;

    public
        UIApplication UiApp;

    public
        UIDocument UiDoc;

    public
        List<ViewSheetSet> ViewSheetSets;

    private double _percent;

    private string _pathx;

    private bool _viewTitle;

    private double _percent2;
    private int _opacityNumber;
    private bool _noMerging;
    private bool _turnOnPrinterSettings;
    private bool _alignHorizontal;
    private bool _alignVertical;
    private string _selectedSheetSet;

    /// <summary>
    /// Being observable, it notifies bound lists when items are added or removed.
    /// </summary>
    public ObservableCollection<ViewExtensionSheet> AllViewsExtension { get; set; } = [];
    public List<ViewExtensionSheet> SelectedViewsExtension { get; set; } = [];
    public List<string> SortedParaList { get; set; } = [];
    public List<string> SheetSetList { get; set; } = [];
    public List<string> ViewtitleLocations { get; set; } = ["Left", "Middle", "Right"];
    public string NewSettingName { get; set; } = "New Setup 1";
    public List<string> PaperSizeList { get; set; } = [];

    public PribenexSheetsTo1DwgVm(UIApplication uiApp)
    {
        UiApp = uiApp;
        App = uiApp.Application;
        UiDoc = uiApp.ActiveUIDocument;
        Doc = UiDoc.Document;

#region  ViewSheetSets
        // Names keep collector order; with no sheet sets, only "-Default-" remains.
        ViewSheetSets = new FilteredElementCollector(Doc).OfClass(typeof(ViewSheetSet)).Cast<ViewSheetSet>().ToList();
        foreach (var settings in ViewSheetSets)
        {
            var name = settings.Name;
            SheetSetList.Add(name);
        }

        SheetSetList.Add(_default);

        SelectedSheetSet = SheetSetList.LastOrDefault();

#endregion

#region  ExportDWGSettings
        DWGSettings = new FilteredElementCollector(Doc).OfClass(typeof(ExportDWGSettings))
            .Cast<ExportDWGSettings>().ToList();
        // SelectedSL starts as the last setup name, or null when the document has no export
        // setups.
        SettingList = DWGSettings.Select(settings => settings.Name).ToList();
        SelectedSL = SettingList.LastOrDefault();

#endregion

        SheetSymbol = true;
        SelectView = true;
        ViewTitle = true;

        // Templates are excluded and only drawing sheets kept. AllSheetViews is a separate
        // property and is not set here.
        AllView = new FilteredElementCollector(Doc)
            .OfClass(typeof(ViewSheet))
            .Cast<ViewSheet>().Where(v => !v.IsTemplate && v.ViewType == ViewType.DrawingSheet)
            .ToList();

        // A prompt text, not a path, until BrownSavePath or ReadJson replaces it.
        Pathx = "Please select a file path!";
        TextNoteValue = default;

        // Starts at "Left", the first of ViewtitleLocations.
        SeLocation = ViewtitleLocations.FirstOrDefault();

        OpacityNumber = 100;

        // ReadJson never restores these flags, so they keep these defaults each time the view
        // model is built.
        CombineText = true;
        NoAsIndicated = false;
        ChangeColorEntity = true;
        RunAcadVisible = true;
        OpenFile = true;
        OpenFile2 = true;
        ShowSettings = true;
        MergeLayers = true;
        AutoAudit = true;
        AlignHorizontal = true;
    }

    public List<ViewSheet> AllSheetViews { get; set; }

    public string OffsetUnit { get; set; }

    public bool NoMerging
    {
        get => _noMerging;
        set
        {
            // The equality guard means bindings get no notice when the value is unchanged.
            if (value == _noMerging) return;
            _noMerging = value;
            OnPropertyChanged(nameof(NoMerging));
        }
    }

    public bool OpenFile2 { get; set; }

    /// <summary>
    /// Shows a save dialog that starts in a FQUL folder under the temp directory and suggests the
    /// document title plus "_" and a MMddyy stamp. The chosen path goes to Pathx, and the method
    /// returns true only when the user confirms.
    /// </summary>
    public bool BrownSavePath()
    {
        var Today = DateTime.Now.ToString("MMddyy");
        var saveFileDialog = new SaveFileDialog();
        var path = Path.GetTempPath() + "\\FQUL";
        saveFileDialog.InitialDirectory = Path.GetFullPath(path);
        saveFileDialog.Title = "Save DWG File";
        saveFileDialog.CheckFileExists = false;
        // CheckFileExists off allows a new file name, while CheckPathExists still requires an
        // existing folder.
        saveFileDialog.CheckPathExists = true;
        saveFileDialog.DefaultExt = "dwg";
        saveFileDialog.Filter = "DWG files (*.dwg)|*.dwg|All files (*.*)|*.*";
        saveFileDialog.FilterIndex = 1;
        // RestoreDirectory puts the process's current directory back after the dialog closes.
        saveFileDialog.RestoreDirectory = true;
        saveFileDialog.FileName = Doc.Title + "_" + Today;

        // ShowDialog returns a nullable bool, so cancel and null both lead to false.
        if (saveFileDialog.ShowDialog() == true)
        {
            Pathx = saveFileDialog.FileName;
            return true;
        }

        return false;
    }

    public List<string> CadPaths { get; set; }

    public string CadPath { get; set; }

    public List<string> SettingList { get; set; }

    public string SelectedSheetSet
    {
        get => _selectedSheetSet;
        set
        {
            if (value == _selectedSheetSet) return;
            _selectedSheetSet = value;
            OnPropertyChanged(nameof(SelectedSheetSet));
        }
    }

    public string SeLocation { get; set; }

    public string SelectedSL { get; set; }

    public bool SelectView { get; set; }

    public bool ViewSet { get; set; }

    public bool SeVtPr { get; set; }

    /// <summary>
    /// AlignHorizontal and AlignVertical are independent; setting one does not clear the other in
    /// this class.
    /// </summary>
    public bool AlignHorizontal
    {
        get => _alignHorizontal;
        set
        {
            if (value == _alignHorizontal) return;
            _alignHorizontal = value;
            OnPropertyChanged(nameof(AlignHorizontal));
        }
    }
    
    public bool AlignVertical
    {
        get => _alignVertical;
        set
        {
            if (value == _alignVertical) return;
            _alignVertical = value;
            OnPropertyChanged(nameof(AlignVertical));
        }
    }       

    public bool OpenFile { get; set; }

    public bool CombineText { get; set; }

    public bool TurnOnPrinterSettings
    {
        get => _turnOnPrinterSettings;
        set
        {
            if (value == _turnOnPrinterSettings) return;
            _turnOnPrinterSettings = value;
            OnPropertyChanged(nameof(TurnOnPrinterSettings));
        }
    }

    public bool ShowSettings { get; set; }

    public bool MergeLayers { get; set; }

    public bool AutoAudit { get; set; }

    public bool GenSheetSetManager { get; set; }

    public bool ChangeColorEntity { get; set; }

    public bool RasterToOle { get; set; }

    /// <summary>
    /// Raises PropertyChanged on every set, even when the value is the same, unlike the guarded
    /// setters above.
    /// </summary>
    public bool ViewTitle
    {
        get => _viewTitle;
        set
        {
            _viewTitle = value;
            OnPropertyChanged(nameof(ViewTitle));
        }
    }

    public bool SheetSymbol { get; set; }

    public bool ExportSetting { get; set; }

    public bool BarOnTop { get; set; }

    public bool NoAsIndicated { get; set; }

    public string SheetNumber { get; set; }

    public string SheetName { get; set; }

    public string SheetScale { get; set; }

    public string ImagePath { get; set; }

    public string DirPath { get; set; }

    public int SeFileName { get; set; }

    /// <summary>
    /// Like ViewTitle, PercentFinish, OpacityNumber, Pathx, Percent and Percent2 notify on every
    /// assignment.
    /// </summary>
    public string PercentFinish
    {
        get => _percentFinish;
        set
        {
            _percentFinish = value;
            OnPropertyChanged(nameof(PercentFinish));
        }
    }

    public int TextNoteValue { get; set; }

    public int OpacityNumber
    {
        get => _opacityNumber;
        set
        {
            _opacityNumber = value;
            OnPropertyChanged(nameof(OpacityNumber));
        }
    }

    public string Pathx
    {
        get => _pathx;
        set
        {
            _pathx = value;
            OnPropertyChanged(nameof(Pathx));
        }
    }

    public double Percent
    {
        get => _percent;
        set
        {
            _percent = value;
            OnPropertyChanged(nameof(Percent));
        }
    }

    public double Percent2
    {
        get => _percent2;
        set
        {
            _percent2 = value;
            OnPropertyChanged(nameof(Percent2));
        }
    }

    public string SePaperSize { get; set; }
    public int SePortraitIndex { get; set; }
    public bool RunAcadVisible { get; set; }

    /// <summary>
    /// Copies the saved subset of options into a OneLayoutClass and writes it as indented JSON to
    /// OneLayoutFtFile, replacing the file's earlier content. Every exception is caught and
    /// ignored, so the caller never learns whether the file was written.
    /// </summary>
    public void WriteJson()
    {
        try
        {
            var oneLay = new OneLayoutClass
            {
                SelectView = SelectView,
                ViewSet = ViewSet,
                OpenFile = OpenFile,
                Pathx = Pathx,
                SheetSymbol = SheetSymbol,
                SheetNumber = SheetNumber,
                SheetName = SheetName,
                SheetScale = SheetScale,
                ExportSetting = ExportSetting,
                TextNoteValue = TextNoteValue,
                SelectedSL = SelectedSL,
                BarOnTop = BarOnTop,
                NoAsIndicated = NoAsIndicated,
                DirPath = DirPath,
                SeFileName = SeFileName,
                SePortraitIndex = SePortraitIndex
            };
            var json = JsonConvert.SerializeObject(oneLay, Formatting.Indented);
            File.WriteAllText(AppConfig.Instance.Paths.OneLayoutFtFile, json);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Restores what WriteJson saved, one assignment at a time inside a single try. An exception
    /// partway through, such as a missing file or a bad DirPath, keeps the options already restored
    /// and leaves the later ones, including SeFileName, SePortraitIndex and SelectedSL, unchanged.
    /// </summary>
    public void ReadJson()
    {
        try
        {
            var jsonRead = File.ReadAllText(AppConfig.Instance.Paths.OneLayoutFtFile);
            var mtNames = JsonConvert.DeserializeObject<OneLayoutClass>(jsonRead);
            SelectView = mtNames.SelectView;
            ViewSet = mtNames.ViewSet;
            OpenFile = mtNames.OpenFile;
            Pathx = mtNames.Pathx;
            SheetSymbol = mtNames.SheetSymbol;
            SheetNumber = mtNames.SheetNumber;
            SheetScale = mtNames.SheetScale;
            SheetName = mtNames.SheetName;
            ExportSetting = mtNames.ExportSetting;
            TextNoteValue = mtNames.TextNoteValue;
            BarOnTop = mtNames.BarOnTop;
            NoAsIndicated = mtNames.NoAsIndicated;
            DirPath = mtNames.DirPath;

            // Recreates the saved output folder if it no longer exists; a folder never set is
            // skipped.
            var dI = string.IsNullOrEmpty(DirPath) ? null : new DirectoryInfo(DirPath);
            if (dI?.Exists == false) Directory.CreateDirectory(dI.FullName);

            SeFileName = mtNames.SeFileName;
            SePortraitIndex = mtNames.SePortraitIndex;

            // The saved setup is used only if the document still has one by that name; otherwise
            // the constructor's choice stays.
            if (SettingList.Contains(mtNames.SelectedSL)) SelectedSL = mtNames.SelectedSL;
        }
        catch
        {
        }
    }
}

/// <summary>
/// Non-generic comparer: two strings go to StringLogicalComparer, and any other pair returns -1.
/// </summary>
public class NumericComparer : System.Collections.IComparer
{
    public int Compare(object x, object y)
    {
        if (x is string xString && y is string yString)
            return StringLogicalComparer.Compare(xString, yString);

        return -1;
    }
}
