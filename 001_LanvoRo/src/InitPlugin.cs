using System;
using System.IO;
using System.Reflection;
using Autodesk.AutoCAD.Runtime;

namespace LanvoRo
{
    /// <summary>
    /// Entry point the host calls when it loads and unloads the add-in.
    /// </summary>
    public class InitPlugin : IExtensionApplication
    {
        public void Initialize()
        {
            // Lets dependent DLLs that sit next to this add-in load even when the host's probing
            // paths do not include that folder.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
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
