/*
 * Ribbon command for the multi-layout export. After the license check it makes sure the add-in's
 * export setup exists, then shows the multi-layout export window modally over Revit. Afterwards it
 * rolls back everything done in the document and records the run. All document changes happen
 * inside one transaction group that is rolled back on the normal path, so they last only while the
 * window is open.
 */
using System;
using System.Windows.Interop;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LanvoRo.LanvoRoConnect;
using LanvoRo.LicenseManager;
using LanvoRo.Settings;
using LanvoRo.SheetList;

namespace LanvoRo.MultiLayout;

[Transaction(TransactionMode.Manual)]
public class SheetsTo1DwgMultiLayoutCmd : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        UIApplication uiApp = commandData.Application;
        Document doc = uiApp.ActiveUIDocument.Document;
        if (!new AuthService(uiApp).CheckLicenseAndLogin()) return Result.Cancelled;

        try
        {
            using (TransactionGroup transGr = new TransactionGroup(doc))
            {
                transGr.Start("Multi-layout");
                ExportDWGoption.CreateAppExportSettings(doc);

                var wd = new SheetsTo1DwgMultiLayoutWd(new PribenexSheetsTo1DwgVm(uiApp));
                new WindowInteropHelper(wd) { Owner = uiApp.MainWindowHandle };
                wd.ShowDialog();

                if (string.IsNullOrEmpty(PluginActivityService.ReportError))
                {
                    PluginActivityService.ReportError = "No Error ♥";
                }
                transGr.RollBack();
                new PluginActivityService("Multi-layout");
            }

            // Cancelled is returned on every path, as the other export commands do.
            return Result.Cancelled;
        }
        catch (Exception ex)
        {
            new ShowError(ex).Show();
            new PluginActivityService("Multi-layout");
            return Result.Cancelled;
        }
    }
}
