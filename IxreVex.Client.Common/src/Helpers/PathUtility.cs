/*
 * Derives folder names from paths: the first segment of a relative path, and a file's parent
 * either absolute or relative to a root.
 */
namespace IxreVex.Client.Common.Helpers;

public static class PathUtility
{
    /// <summary>
    /// Both slash kinds count and empty segments are dropped, so "/a//b/c.txt" gives "a" and an
    /// empty path gives empty.
    /// </summary>
    public static string GetTopLevelFolder(string relativePath)
    {
        string[] parts = relativePath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);
        return parts.Length == 0 ? string.Empty : parts[0];
    }

    /// <summary>
    /// Returns empty unless fullpath is an existing file, so directories also give empty.
    /// </summary>
    public static string GetParentDirectory(string fullpath)
    {
        if (!File.Exists(fullpath))
        {
            return string.Empty;
        }

        var fileInfo = new FileInfo(fullpath);
        return fileInfo.DirectoryName ?? string.Empty;
    }

    /// <summary>
    /// The file need not exist, and the root must be followed by a separator in fullpath. With root
    /// C:\Root\, C:\Root\A\f.txt gives A, a file directly in the root gives empty, and C:\RootX\f
    /// gives empty.
    /// </summary>
    public static string GetParentDirectory(string fullpath, string rootPath)
    {
        var fileInfo = new FileInfo(fullpath);
        var parent = fileInfo.DirectoryName ?? string.Empty;

        if (string.Equals(fullpath, rootPath, StringComparison.CurrentCultureIgnoreCase))
        {
            return string.Empty;
        }

        var root = rootPath.TrimEnd('\\', '/');
        return fullpath.StartsWith(root, StringComparison.CurrentCultureIgnoreCase) == true
               && fullpath.Length > root.Length && (fullpath[root.Length] == '\\' || fullpath[root.Length] == '/') ?
               parent[root.Length..].TrimStart('\\', '/') : string.Empty;
    }
}
