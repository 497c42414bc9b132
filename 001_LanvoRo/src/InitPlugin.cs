using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.Localization;
using LanvoRo.Ribbon;

namespace LanvoRo
{
    /// <summary>
    /// Entry point the host calls when it loads and unloads the add-in: it loads the saved
    /// language and starts the background licence refresh.
    /// </summary>
    public class InitPlugin : IExtensionApplication
    {
        public void Initialize()
        {
            // Lets dependent DLLs that sit next to this add-in load even when the host's probing
            // paths do not include that folder.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            // Neither the saved language nor the licence refresh may keep the commands from
            // loading, so a failure of either is only written to the debug output.
            try
            {
                LoadSavedLanguage();
            }
            catch (System.Exception ex)
            {
                Debug.WriteLine(ex);
            }

            try
            {
                // Not awaited, so loading does not wait on the network.
                CheckLicenseBg.BackgroundLicenseCheckAsync();
            }
            catch (System.Exception ex)
            {
                Debug.WriteLine(ex);
            }
        }

        /// <summary>Loads the language that the language selector (MsLanguage) saved last.</summary>
        private static void LoadSavedLanguage()
        {
            TranslationManager.LoadLanguage(LanguageConfigHelper.LoadLanguage());
        }

        public void Terminate()
        {
            // Unhooked on shutdown, so the handler does not outlive the add-in.
            AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
        }

        /// <summary>
        /// Looks only in this assembly's own folder. Returning null lets other handlers or the
        /// default loader fail normally; any exception is swallowed for the same reason.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                string dllName = new AssemblyName(args.Name).Name + ".dll";
                string assemblyLocation = Assembly.GetExecutingAssembly().Location;
                string assemblyFolder = Path.GetDirectoryName(assemblyLocation);
                string dllPath = Path.Combine(assemblyFolder, dllName);
                if (File.Exists(dllPath))
                {
                    return Assembly.LoadFrom(dllPath);
                }
            }
            catch
            {
            }
            return null;
        }
    }
}
