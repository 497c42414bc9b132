/*
 * Ribbon command of the License button. It opens the licence window (LicenseManager2) over Revit,
 * modeless, as the AutoCAD add-in's licence command opens its own. Activating, starting a trial or
 * buying all happen in that window; the command itself checks no licence, so a user without one
 * can still reach it.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LanvoRo.LanvoRoConnect;
using System.Windows.Interop;

namespace LanvoRo.LicenseManager;

[Transaction(TransactionMode.Manual)]
public class LicManagerCmd : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            var licenseWindow = new LicenseManager2();
            // Revit's main window owns the licence window, so it stays above Revit while open.
            WindowInteropHelper helper = new WindowInteropHelper(licenseWindow)
            {
                Owner = commandData.Application.MainWindowHandle
            };
            licenseWindow.Show();
            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            new ShowError(ex).Show();
            return Result.Cancelled;
        }
    }
}
