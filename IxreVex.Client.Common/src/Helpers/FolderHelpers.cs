/*
 * Sums the file sizes in a folder tree, counting either only locally present files or all files.
 */
namespace IxreVex.Client.Common.Helpers;

public static class FolderHelpers
{
    /// <summary>
    /// Files marked Offline are left out; sizes are logical file lengths, not allocated space.
    /// </summary>
    public static long GetFolderSizeOnDisk(string folderPath)
    {
        if (string.IsNullOrWhiteSpace(folderPath) || !Directory.Exists(folderPath))
        {
            return 0;
        }

        try
        {
            var directoryInfo = new DirectoryInfo(folderPath);

            // Enumeration is lazy, so an access error in any subfolder surfaces during Sum and
            // turns the whole result into 0 rather than a partial total.
            return directoryInfo.EnumerateFiles("*", SearchOption.AllDirectories)
                .Where(file => (file.Attributes & FileAttributes.Offline) == 0) // local
                .Sum(file => file.Length);
        }
        catch (DirectoryNotFoundException)
        {
            return 0;
        }
        catch (UnauthorizedAccessException)
        {
            return 0;
        }
    }

    /// <summary>
    /// Uses the same walk and error handling, but offline files count too.
    /// </summary>
    public static long GetFolderSize(string folderPath)
    {
        if (string.IsNullOrWhiteSpace(folderPath) || !Directory.Exists(folderPath))
        {
            return 0;
        }

        try
        {
            var directoryInfo = new DirectoryInfo(folderPath);

            return directoryInfo.EnumerateFiles("*", SearchOption.AllDirectories)
                .Sum(file => file.Length);
        }
        catch (DirectoryNotFoundException)
        {
            return 0;
        }
        catch (UnauthorizedAccessException)
        {
            return 0;
        }
    }
}
