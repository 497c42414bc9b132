/*
 * Creates the folder tree that AppPaths describes, so that later reads and writes of settings,
 * logs, usage and licence files find their folders.
 */
using System.IO;

namespace LanvoRo.LanvoRoConnect
{
    public static class AppInitializer
    {
        /// <summary>
        /// Initializes the application environment (Folders, etc.)
        /// </summary>
        public static void Initialize(AppPaths paths)
        {
            EnsureFoldersExist(paths);
        }

        private static void EnsureFoldersExist(AppPaths paths)
        {
            // CreateDirectory also makes any missing parents, so creating MergeSheets before
            // LanvoRo still works. Nothing is caught here, so an access failure reaches the
            // caller of Initialize.
            CreateIfNotExist(paths.MergeSheetsPath);
            CreateIfNotExist(paths.LanvoRoPath);
            CreateIfNotExist(paths.AppFolderPath);
            CreateIfNotExist(paths.AboutPath);
            CreateIfNotExist(paths.LanguagePath);
            CreateIfNotExist(paths.LicenseFolderPath);
            CreateIfNotExist(paths.DonateFolderPath);
            CreateIfNotExist(paths.LogPath);
        }

        private static void CreateIfNotExist(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
    }
}
