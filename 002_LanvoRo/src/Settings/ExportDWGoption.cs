/*
 * Exports a single sheet to its own DWG file, and creates or fetches a named DWG export setup in
 * the document. CreateAppExportSettings stores the found or created setup in the static
 * DwgSettings and returns its options. When it creates the setup, it fills in defaults inside a
 * transaction and calls ReadJson. ReadJson picks the setup's export unit from the document's display
 * units and then from a general settings JSON file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using LanvoRo.SheetList;
using LanvoRo.ThisApp;
using Newtonsoft.Json;

// ReSharper disable UseObjectOrCollectionInitializer

namespace LanvoRo.Settings
{
    public class ExportDWGoption                    //EXPORT VIEW TO DWG
    {
        public static string AppExportSettings = "<LanvoRo Settings>";    //Neu em muon tao Apps rieng thi phai rieng, or 2 apps de up len 1 view xung dot nhau
        public static ExportDWGSettings DwgSettings;
        private static ExportUnit targetUnit;
        private static int vpIndex;
        private static int dimIndex;
        private static int tbIndex;

        //Export View -> NOTE: (1 View 1 DWG)
        public ExportDWGoption(DWGExportOptions exportOptions, PribenexSheetsTo1DwgVm vm, ElementId viewSheetId, string pathx, string dwgname)
        {
            // Replaces characters that Windows file names do not allow, so "A/101: Plan" becomes
            // "A_101_ Plan".
            dwgname = Regex.Replace(dwgname, @"[\\/:*?""<>|]", "_");
            var view = vm.Doc.GetElement(viewSheetId) as View;
            exportOptions.MergedViews = true;
            // A false result from Export is turned into an exception; the view is looked up only
            // to name the sheet in its message.
            var result = vm.Doc.Export(pathx, dwgname, new List<ElementId> { viewSheetId }, exportOptions);
            if (!result)
                throw new InvalidOperationException("Revit failed " +
                                                        $"to export view '{view?.Name}' to DWG.");
        }
        
        /// <summary>
        /// Create Export DWG ActiveDoc
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static DWGExportOptions CreateAppExportSettings(Document doc)
        {
            DwgSettings = ExportDWGSettings.FindByName(doc, AppExportSettings);
            if (DwgSettings == null)                        //Create new Export DWG Options
            {
                // Creating the setup changes the document, so Revit needs an open transaction; an
                // existing setup is returned without one.
                using (var trans = new Transaction(doc))
                {
                    trans.Start("New DWG Export");
                    DwgSettings = ExportDWGSettings.Create(doc, AppExportSettings);
                    var exportOptions = DwgSettings.GetDWGExportOptions();

                    vpIndex = 3;
                    targetUnit = ExportUnit.Default;

                    exportOptions.MergedViews = true;
                    exportOptions.HideReferencePlane = true;
                    exportOptions.TextTreatment = TextTreatment.Approximate;
                    exportOptions.FileVersion = ACADVersion.R2018;
                    exportOptions.Colors = ExportColorMode.TrueColorPerView;

                    ReadJson(doc);
                    exportOptions.TargetUnit = targetUnit;
                    // The edited options are kept only once SetDWGExportOptions writes them back
                    // to the setup.
                    DwgSettings.SetDWGExportOptions(exportOptions);
                    trans.Commit();
                }
            }
            return DwgSettings.GetDWGExportOptions();
        }

        #region JSON SETTINGS
        public class EvvaliaMayMan            
        {
            public int VpIndex;
            public int DimIndex;
            public int TbIndex;
            public ExportUnit SeUnit;
        }

        #endregion

        public static void ReadJson(Document doc)
        {
            if (doc.DisplayUnitSystem == DisplayUnit.METRIC)         //Get Unit from Active Doc
            {
                targetUnit = ExportUnit.Millimeter;
            }
            else
            {
                targetUnit = ExportUnit.Inch;
            }

            try
            {
                string jsonData = System.IO.File.ReadAllText(AppConfig.Instance.Paths.GeneralSettingsFile);
                EvvaliaMayMan evvaliaMayMan = JsonConvert.DeserializeObject<EvvaliaMayMan>(jsonData);
                // A value from the settings file overrides the unit chosen from the display units.
                // If the file is missing or unreadable, the exception is caught and that earlier
                // choice stays.
                targetUnit = evvaliaMayMan.SeUnit;
            }
            catch (Exception)
            { }
        }
    }
}
