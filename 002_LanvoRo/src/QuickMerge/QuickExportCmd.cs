/*
 * Ribbon command for model-space export. After the license check it makes sure the add-in's export
 * setups exist, then shows the quick export window modally over Revit. Afterwards it rolls back
 * everything done in the document and records the run. All document changes happen inside one
 * transaction group that is rolled back on the normal path, so they last only while the window is
 * open.
 */
using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using LanvoRo.LicenseManager;
using LanvoRo.LanvoRoConnect;
using LanvoRo.Settings;
using LanvoRo.SheetList;
using System.Windows.Interop;

namespace LanvoRo.QuickMerge;

[Transaction(TransactionMode.Manual)]
public class QuickExportCmd : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        UIApplication uiApp = commandData.Application;
        UIDocument uiDoc = uiApp.ActiveUIDocument;


        Document doc = uiDoc.Document;
        var auth = new AuthService(uiApp);
        if (!auth.CheckLicenseAndLogin()) return Result.Cancelled;


        try
        {
            using (TransactionGroup transGr = new TransactionGroup(doc))
            {
                // Groups every transaction made while the window is open, including the setup
                // creation just below, so the rollback further down undoes them together.
                transGr.Start("LTM");
                
                // neu la dau tien thi tao 
                ExportDWGoption.CreateAppExportSettings(doc);


                PribenexSheetsTo1DwgVm MyVm = new PribenexSheetsTo1DwgVm(uiApp);
                IntPtr revitParent = uiApp.MainWindowHandle;
                QuickExportWd wd = new QuickExportWd(MyVm);
                
                new WindowInteropHelper(wd)
                {
                    Owner = revitParent
                };
                wd.ShowDialog();
                
                // luu bao cao
                if (string.IsNullOrEmpty(PluginActivityService.ReportError))
                {
                    // An empty error report is replaced with a placeholder before the activity
                    // record is written.
                    PluginActivityService.ReportError = "No Error ♥";
                }
                transGr.RollBack();
                new PluginActivityService( "LTM" );
            }

            // Cancelled is returned on every path, including after a normal run.
            return Result.Cancelled;
        }
        catch (Exception ex)
        {
            // Logged and shown; the activity record then carries the error.
            new ShowError(ex).Show();
            new PluginActivityService( "LTM" );
            return Result.Cancelled;
        }
    }
}
