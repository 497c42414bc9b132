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
        public static void Initialize(AppPaths paths)
        {
            EnsureFoldersExist(paths);
        }

        private static void EnsureFoldersExist(AppPaths paths)
        {
            CreateIfNotExist(paths.MergeSheetsPath);
            CreateIfNotExist(paths.LanvoRoPath);
            CreateIfNotExist(paths.AppFolderPath);
            CreateIfNotExist(paths.AboutPath);
            CreateIfNotExist(paths.LanguagePath);
            CreateIfNotExist(paths.LicenseFolderPath);
            CreateIfNotExist(paths.DonateFolderPath);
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
