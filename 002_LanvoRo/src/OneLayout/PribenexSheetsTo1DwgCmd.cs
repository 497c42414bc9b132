/*
 * A passed licence check gates the rest; a transaction group then wraps the settings setup and the
 * modal dialog, so a single rollback undoes whatever both committed. The normal path and the
 * exception path each create a PluginActivityService entry and return Cancelled; the exception
 * path first logs and shows the error.
 */
using System;
using System.Windows.Interop;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LanvoRo.LicenseManager;
using LanvoRo.LanvoRoConnect;
using LanvoRo.Settings;
using LanvoRo.SheetList;

namespace LanvoRo.OneLayout
{
    /// <summary>
    /// Manual mode lets this command open its own transaction group.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class PribenexSheetsTo1DwgCmd : IExternalCommand
    {
      
        public Result Execute(
            ExternalCommandData commandData,
            ref string message,
            ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Document doc = uidoc.Document;
            IntPtr revitWindow = uiapp.MainWindowHandle;
            AuthService _oLicenseManager = new AuthService(uiapp);

            // A failed check returns before any transaction or dialog, so no activity entry is
            // created.
            if (!_oLicenseManager.CheckLicenseAndLogin())
            {
                return Result.Cancelled;
            }

            try
            {
                using (TransactionGroup tGroup = new TransactionGroup(doc))
                {
                    tGroup.Start("Export DWG file");

                    // Transactions committed here join the group and are undone below.
                    ExportDWGoption.CreateAppExportSettings(doc);

                    PribenexSheetsTo1DwgVm viewModel = new PribenexSheetsTo1DwgVm(uiapp);
                    PribenexSheetsTo1DwgWd ModalWindow = new PribenexSheetsTo1DwgWd(viewModel);
                    // Owning the dialog by Revit's window keeps it above Revit.
                    new WindowInteropHelper(ModalWindow).Owner = revitWindow;
                    ModalWindow.ShowDialog();

                    // A null or empty error report gets a placeholder before logging.
                    if (string.IsNullOrEmpty(PluginActivityService.ReportError))
                    {
                        PluginActivityService.ReportError = "No Error ♥";
                    }

                    // Rolls back whatever the dialog returned.
                    tGroup.RollBack();
                }
                new PluginActivityService("1-layout");
                return Result.Cancelled;
            }
            catch (Exception e)
            {
                // The error is logged and shown, and the activity entry then carries it.
                new ShowError(e).Show();
                new PluginActivityService("1-layout");
                return Result.Cancelled;
            }
        }
    }
}
