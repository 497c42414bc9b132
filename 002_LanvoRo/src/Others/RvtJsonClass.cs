/*
 * The JSON shapes the Revit windows save their options in: OneLayoutClass is the view model's
 * saved subset (ExportDWG.json), ExportSettingsRvtClass the export windows' AutoCAD options
 * (AppSettings.json in the MergeSheets folder). Public fields are stored under their names.
 */
namespace LanvoRo.Others
{
    public class OneLayoutClass
    {
        public bool BarOnTop;
        public string DirPath;
        public bool ExportSetting;
        public bool NoAsIndicated;
        public bool OpenFile;
        public string Pathx;
        public int SeFileName;
        public string SelectedSL;
        public bool SelectView;
        public int SePortraitIndex;
        public string SheetName;
        public string SheetNumber;
        public string SheetScale;
        public bool SheetSymbol;
        public int TextNoteValue;
        public bool ViewSet;
    }

    public class ExportSettingsRvtClass
    {
        public string AcadPath;
        public bool AutoAudit;
        public string CadPath;
        public bool ChangeColorEntity;
        public bool GenSheetSetManager;
        public bool MergeLayers;
        public bool NoMerging;
        public bool OpenFile2;
        public bool RasterToOle;
        public bool RunAcadSilent;
        public bool RunAcadVisible;
        public string SaveFolder;
        public bool ShowSettings;
    }
}
