/*
 * Decides from path patterns and file attributes whether a path should be skipped by the cloud
 * callbacks, and expands short Windows paths to their long form. Both checks are case-insensitive
 * regex searches over a list, returning true on the first match.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Vanara.PInvoke;

namespace IxreVex.Client.CloudDriveLibrary.Callbacks;

public class BaseCallback
{
    /// <summary>
    /// The patterns are unanchored, so a match anywhere counts: "C:\dir\Thumbs.db.old" matches the
    /// first pattern, and any path containing "~" is excluded by the last.
    /// </summary>
    private readonly string[] fileExclusions = new string[]
    {
        ".*\\\\Thumbs\\.db", // Match "Thumbs.db" file
        ".*\\\\Desktop\\.ini", // Match "Desktop.ini" file
        ".*\\.tmp", // Match "~$example.tmp"
        ".*Recycle\\.Bin.*", // Matches any path containing "Recycle.Bin" directory
        ".*\\~.*"
    };

    public bool IsTemporaryFile(string relativeOrFullPath)
    {
        foreach (var regexPattern in temporaryExtensions)
        {
            if (Regex.IsMatch(relativeOrFullPath, regexPattern, RegexOptions.IgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Every pattern here also appears in fileExclusions, so a path that IsTemporaryFile accepts is
    /// also excluded by IsExcludedFile.
    /// </summary>
    private readonly string[] temporaryExtensions = new string[]
    {
        ".*\\.tmp", // Match "~$example.tmp"
    };

    public bool IsExcludedFile(string relativeOrFullPath)
    {
        foreach (var regexPattern in fileExclusions)
        {
            if (Regex.IsMatch(relativeOrFullPath, regexPattern, RegexOptions.IgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    public bool IsExcludedFile(string relativeOrFullPath, FileAttributes attributes)
    {
        // An attribute value of -1 is treated as unknown, so only the path patterns decide;
        // otherwise a System or Temporary flag excludes the path.
        if(attributes != (FileAttributes)(-1) && ((attributes & FileAttributes.System) == FileAttributes.System || 
            (attributes & FileAttributes.Temporary) == FileAttributes.Temporary))
        {
            return true;
        }

        return IsExcludedFile(relativeOrFullPath);
    }

    // Import GetLongPathName from kernel32.dll
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern uint GetLongPathName(string shortPath, StringBuilder longPathBuffer, uint bufferLength);

    public static string GetLongPath(string shortPath)
    {
        StringBuilder longPathBuilder = new StringBuilder(1024);
        // GetLongPathName returns 0 on failure, or the required size when the buffer is too small,
        // so only a result below capacity is a complete path; anything else yields the input
        // unchanged.
        uint result = GetLongPathName(shortPath, longPathBuilder, (uint)longPathBuilder.Capacity);

        // Check for success
        if (result > 0 && result < longPathBuilder.Capacity)
        {
            return longPathBuilder.ToString();
        }
        else
        {
            // Handle error or return the original path
            return shortPath;
        }
    }
}
