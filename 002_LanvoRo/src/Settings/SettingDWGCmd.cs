/*
 * Ribbon command that checks the license and login, then shows the DWG layers window modally over
 * Revit's main window, backed by a fresh view model for the active document, and records the use
 * afterwards under the command's own name. Any exception while building or showing the window is
 * shown in an error dialog, and the command reports Cancelled.
 */
using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using LanvoRo.LicenseManager;
using LanvoRo.LanvoRoConnect;
using LanvoRo.SheetList;
using System.Windows;
using System.Windows.Interop;

namespace LanvoRo.Settings;

[Transaction(TransactionMode.Manual)]
public class SettingDWGCmd : IExternalCommand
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
            PribenexSheetsTo1DwgVm MyVm = new PribenexSheetsTo1DwgVm(uiApp);
            SetLayers dialog = new SetLayers(MyVm);

            IntPtr revitParent = uiApp.MainWindowHandle;
            // Setting Revit's window handle as owner keeps the dialog above Revit and modal to it.
            WindowInteropHelper helper = new WindowInteropHelper(dialog)
            {
                Owner = revitParent
            };
            dialog.ShowDialog();
            // Reached only when the dialog closed without throwing.
            new PluginActivityService("Transfer-settings");
            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            new ShowError(ex).Show();
            return Result.Cancelled;
        }
    }
}
