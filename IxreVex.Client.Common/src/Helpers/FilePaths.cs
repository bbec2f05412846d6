/*
 * Builds paths to resource folders under a solution directory, found by searching upward from the
 * running assembly, and to per-user folders beside the app's local data.
 */
using Windows.Storage;

namespace IxreVex.Client.Common.Helpers;
public static class FilePaths
{
    /// <summary>
    /// Starts at the assembly's folder but tests only its ancestors, returning the first one that
    /// has a subfolder ending in IxreVex.Client.Windows.New, or null once the drive root has been
    /// passed. Example: with the assembly in C:\src\X\bin and C:\src holding that subfolder,
    /// C:\src\X fails the test and C:\src is returned.
    /// </summary>
    public static string? GetSolutionFolderPath()
    {
        string applicationPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)!;
        var solutionDir = new DirectoryInfo(path: applicationPath);

        do
        {
            solutionDir = solutionDir.Parent;
        }
        while (solutionDir != null && !solutionDir.GetDirectories("*IxreVex.Client.Windows.New").Any());

        return solutionDir?.FullName;
    }

    public static string GetStringsFolderPath()
    {
        // A null solution path makes this a relative path rather than an error; the two helpers
        // below start with a backslash instead.
        return Path.Combine($"{GetSolutionFolderPath()}", "Presentation", "IxreVex.Client.WinUI", "Strings");
    }

    public static string GetSkinningFolderPath()
    {
        return $"{GetSolutionFolderPath()}\\Presentation\\IxreVex.Client.WinUI\\Skinning";
    }

    public static string GetAssetsFolderPath()
    {
        return $"{GetSolutionFolderPath()}\\Presentation\\IxreVex.Client.WinUI\\Assets";
    }

    public static string GetProfilePicturePath()
    {
        // The picture lives under the app's local data folder, not under the solution tree.
        return Path.Combine(ApplicationData.Current.LocalFolder.Path, "Assets", "ProfilePicture.jpg");
    }

    /// <summary>
    /// Empty means not yet computed; once set, the value is returned as is, and because the field
    /// is public, outside code can also overwrite it.
    /// </summary>
    public static string _cachedApplicationFolder = string.Empty;

    public static string GetLocalUserApplicatonFolderPath()
    {
        if (!string.IsNullOrEmpty(_cachedApplicationFolder))
        {
            return _cachedApplicationFolder;
        }

        // Uses the parent of LocalFolder, falls back to the user profile when that is empty, then
        // appends the subfolder "f"; e.g. a parent of C:\P gives C:\P\f.
        string? basePath = Directory.GetParent(ApplicationData.Current.LocalFolder.Path)?.FullName;

        if (string.IsNullOrEmpty(basePath))
        {
            basePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        }

        _cachedApplicationFolder = Path.Combine(basePath, "f");
        return _cachedApplicationFolder;
    }
}
