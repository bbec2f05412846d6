/*
 * Compares the last-write times of two paths, each of which may be a file or a directory.
 */
namespace IxreVex.Client.Common.Helpers
{
    public static class FileCompare
    {
        /// <summary>
        /// Returns true only when both paths exist and checkPath was written strictly earlier; a
        /// missing path or equal times give false. The task is already complete when it is
        /// returned.
        /// </summary>
        public static Task<bool> CheckIfOlder(string checkPath, string comparePath)
        {
            DateTime? checkTime = GetLastWriteTime(checkPath);
            DateTime? compareTime = GetLastWriteTime(comparePath);

            if (!checkTime.HasValue || !compareTime.HasValue)
            {
                return Task.FromResult(false);
            }

            if (checkTime < compareTime)
            {
                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Files are checked before directories, and null means the path is neither.
        /// </summary>
        private static DateTime? GetLastWriteTime(string path)
        {
            if (File.Exists(path))
            {
                return new FileInfo(path).LastWriteTime;
            }

            if (Directory.Exists(path))
            {
                return new DirectoryInfo(path).LastWriteTime;
            }

            return null;
        }
    }
}
