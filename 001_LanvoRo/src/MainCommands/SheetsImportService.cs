/*
 * Opens one DWG file in a side database and copies its model space and then its paper-space
 * layouts into the current drawing. The model space copy returns an offset and an
 * empty-model-space flag, which are passed to each layout copy. maxP is passed by reference, so
 * the model space copy can update it for the caller. WarningResultNumber decides whether layouts
 * are skipped, named after the file or the layout, or limited to the first.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.Lib;
using LanvoRo.Main;
using LanvoRo.Services;
using System.IO;
using static LanvoRo.SettingWindow.ManuallyMergeBox;

namespace LanvoRo.MainCommands
{
    public class SheetsImportService
    {
        private readonly CopyLayoutService _copyLayoutService;
        private readonly CopyModelSpaceService _copyModelSpaceService;
        public SheetsImportService()
        {
            _copyModelSpaceService = new();
            _copyLayoutService = new();
        }

        public void ImportSheets(string dwgFile, ref Point2d maxP, bool autorun)
        {
            using Database dwg = new(false, true);
            dwg.CloseInput(true);
            dwg.ReadDwgFile(dwgFile, FileShare.ReadWrite, true, string.Empty);


            // Import Model Space
            _copyModelSpaceService.Copy(dwg, ref maxP, out Vector3d newOffset, out bool isEmptyModelSpace);


            // Import Layout

            var sheetName = Path.GetFileNameWithoutExtension(dwgFile);

            // A value of 3 ends the import after model space, so no layout is copied.
            if (WarningResultNumber == 3)
            {
                return;
            }

            using (DBDictionary layouts = dwg.LayoutDictionaryId.OpenAs<DBDictionary>(false, false, true))
            {
                foreach (DBDictionaryEntry entry in layouts)
                {
                    using var layout = entry.Value.OpenAs<Layout>(false, false, true);

                    // The Model layout also sits in the layout dictionary; it is skipped because
                    // model space was already copied above.
                    if (layout.ModelType) continue;

                    if (!autorun)
                    {
                        if (WarningResultNumber == 2)
                        {
                            // With value 2, each layout is named by its own layout name instead of
                            // the file name; autorun always uses the file name.
                            sheetName = layout.LayoutName;
                        }
                    }

                    _copyLayoutService.Copy(layout,
                                            sheetName,
                                            newOffset,
                                            isEmptyModelSpace);

                    // With autorun, or with value 1, only the first paper-space layout in
                    // dictionary order is copied.
                    if (autorun || WarningResultNumber == 1) break;
                }
            }
        }
    }
}
