/*
 * Add-in entry point. On startup it hooks assembly resolution, starts the license check, and
 * builds one ribbon tab with a DWG Tools panel of five buttons, each bound by class name to a
 * command in the add-in's DLL. On shutdown it unhooks the resolver and runs the shutdown helper.
 * The resolver looks for a missing dependency as a DLL beside this assembly, so libraries shipped
 * with the add-in can load when the runtime does not find them elsewhere.
 */
using Autodesk.Revit.UI;
using LanvoRo.LicenseManager;
using LanvoRo.LanvoRoConnect;
using LanvoRo.Localization;
using LanvoRo.MultiLayout;
using LanvoRo.Settings;
using System;
using System.Diagnostics;
using System.Reflection;
using System.IO;

namespace LanvoRo.Ribbon
{
    public class RibbonApp : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication app)
        {
            // Hooked before anything else so that dependencies of the code below can already be
            // found.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            
            RibbonHelpers.OnStartupHelper(app);
            // Called without using any result, so ribbon creation does not wait on it.
            ReadLicHelper.CheckLicAsync();
            RibbonHelpers.CreateRibbonPanel(app);
            return Result.Succeeded;
        }
        
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                // Tên assembly cần tìm (ví dụ: "Ookii.Dialogs.Wpf")
                string assemblyName = new AssemblyName(args.Name).Name + ".dll";

                string currentAssemblyPath = Assembly.GetExecutingAssembly().Location;
                string dllDirectory = Path.GetDirectoryName(currentAssemblyPath);

                // Đường dẫn đầy đủ đến file .dll cần tải
                string assemblyPath = Path.Combine(dllDirectory, assemblyName);

                if (File.Exists(assemblyPath))
                    // If the DLL exists, attempt to load it
                    return Assembly.LoadFrom(assemblyPath);
            }
            catch (System.Exception)
            {
            }

            // Trả về null nếu không tìm thấy hoặc có lỗi
            return null;
        }
        
        public Result OnShutdown(UIControlledApplication app)
        {
            // Gỡ xóa nhận diện assembly khi đóng
            AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
            
            
            RibbonHelpers.OnShutdownHelper(app);
            return Result.Succeeded;
        }
    }
    
    public static class RibbonHelpers
    {
        public static void CreateRibbonPanel(UIControlledApplication a)
        {
            var ribbonUtils = new RibbonUtils();

            var dirModuleName = AppConfig.Instance.RibbonName;
            var tab =  AppConfig.Instance.RibbonName;
            // Creating a tab that already exists throws, so the error is ignored and the existing
            // tab is reused.
            try { a.CreateRibbonTab(tab); } catch { }
            var panelName = "DWG Tools";

            var panelBasic = a.CreateRibbonPanel(tab, panelName);

            // Command class names take the ribbon name as their root namespace, except the License
            // button, whose class name is fixed; a class name that does not match a command in
            // this DLL leaves its button unable to run.
            string dllFullPath = Path.Combine(AppConfig.Instance.DllFolder, AppConfig.Instance.AppName + ".dll");
            var pushExport1 = ribbonUtils.CreatePushButtonData(
                name: "ExportDWG",
                displayName: "Multiple Layouts",
                dllName: dllFullPath,
                fullClassName: $"{dirModuleName}.MultiLayout.SheetsTo1DwgMultiLayoutCmd",
                imageName: "Export DWG 32x32.png",
                tooltip: "Export multiple Revit sheets into a single DWG file with individual layouts for each sheet.",
                helperPath: AppConfig.Instance.HelperPath
            );
            panelBasic.AddItem(pushExport1);
            
            var pushExport3 = ribbonUtils.CreatePushButtonData(
                name: "QuickExportDWG",
                displayName: "Model Space",
                dllName: dllFullPath,
                fullClassName: $"{dirModuleName}.QuickMerge.QuickExportCmd",
                imageName: "QuickExport.png",
                tooltip: "Export multiple sheets into AutoCAD model space",
                helperPath: AppConfig.Instance.HelperPath
            );
            panelBasic.AddItem(pushExport3);
            
            var pushExport2 = ribbonUtils.CreatePushButtonData(
                name: "ViewToOneSheet",
                displayName: "Single Layout",
                dllName: dllFullPath,
                fullClassName: $"{dirModuleName}.OneLayout.PribenexSheetsTo1DwgCmd",
                imageName: "Views to sheet 32x32.png",
                tooltip: "Export multiple Revit sheets into a single DWG file, consolidating all sheets within one layout.",
                helperPath: AppConfig.Instance.HelperPath
            );
            panelBasic.AddItem(pushExport2);
            
            var pushExport4 = ribbonUtils.CreatePushButtonData(
                name: "LayerSettingDWG",
                displayName: "Transfer Settings",
                dllName: dllFullPath,
                fullClassName: $"{dirModuleName}.Settings.SettingDWGCmd",
                imageName: "ReserveLayer.png",
                tooltip: "Quick export import DWG layer settings",
                helperPath: AppConfig.Instance.HelperPath
            );
            panelBasic.AddItem(pushExport4);

            // Add License Management Button
            var pushKey = ribbonUtils.CreatePushButtonData(
                name: "LanvoroLicense",
                displayName: "License",
                dllName: dllFullPath,
                fullClassName: "LanvoRo.LicenseManager.LicManagerCmd",
                imageName: "LicenseIcon.png",
                tooltip: "License Manager"
            );
            panelBasic.AddItem(pushKey);
        }

        /// <summary>
        /// Loads the language saved by the language selector, as the AutoCAD add-in's start does;
        /// a failure is only written to the debug output, so the ribbon is still built.
        /// </summary>
        public static void OnStartupHelper(UIControlledApplication app)
        {
            try
            {
                TranslationManager.LoadLanguage(LanguageConfigHelper.LoadLanguage());
            }
            catch (System.Exception ex)
            {
                Debug.WriteLine(ex);
            }
        }

        /// <summary>
        /// Runs after the resolver has been removed, so anything it loads for the first time cannot
        /// come from the add-in folder through that handler.
        /// </summary>
        public static void OnShutdownHelper(UIControlledApplication app)
        {
            LanvoRo.MultiLayout.CreateAcadAddin.SilentRemoveBuiltin();
        }
    }
}
