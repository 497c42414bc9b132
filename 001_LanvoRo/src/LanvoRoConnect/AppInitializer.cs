/*
 * Creates the folder tree that AppPaths describes, so that later reads and writes of settings,
 * logs, usage and licence files find their folders.
 */
using System.IO;

namespace LanvoRo.LanvoRoConnect
{

    /// <summary>
    /// This must run before anything reads or writes the paths below. The folders are created in
    /// order so that each parent exists before its child, although CreateDirectory would also build
    /// any missing parents.
    /// </summary>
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

        /// <summary>
        /// CreateDirectory already does nothing when the folder exists, so the check only skips
        /// that call. It throws if the path names an existing file or is invalid.
        /// </summary>
        private static void CreateIfNotExist(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
    }
}
