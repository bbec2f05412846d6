/*
 * Creates a folder when it is missing and tests whether a path names an existing file or
 * directory. A null or empty path makes PrepareFolder do nothing.
 */
using System.IO;

namespace IxreVex.Client.CloudDriveLibrary.Helpers
{
    public static class FileSystemHelper
    {
        public static void PrepareFolder(string path)
        {
            if (string.IsNullOrEmpty(path))
                return;

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public static bool FileOrFolderExists(string fullPath)
        {
            return File.Exists(fullPath) || Directory.Exists(fullPath);
        }


    }
}
