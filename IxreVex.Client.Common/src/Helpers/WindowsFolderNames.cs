using System.Runtime.InteropServices;
using System.Text;

namespace IxreVex.Client.Common.Helpers;

public static class WindowsFolderNames
{
    /// <summary>
    /// Null until the first successful load; a failed load leaves it null, so the next call tries
    /// again.
    /// </summary>
    private static string? _cachedNewFolderName;

    // Win Vista+: localized base name for "New folder" (used by Explorer)
    // Example English: "New folder"
    // Localized example (German): "Neuer Ordner"
    // Loads "@shell32.dll,-30396" from shell32.dll
    /// <summary>
    /// This method calls the Windows SHLoadIndirectString API to fetch the Explorer string at shell32.dll,-30396
    /// Which corresponds to "New folder" in English
    /// </summary>
    [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
    private static extern int SHLoadIndirectString(string pszSource, StringBuilder pszOutBuf, int cchOutBuf, nint pvReserved);

    /// <summary>
    /// Returns the localized base name Explorer gives new folders and throws on any non-zero
    /// HRESULT.
    /// </summary>
    public static string GetNewFolderName()
    {
        if (_cachedNewFolderName != null)
        {
            return _cachedNewFolderName;
        }

        var sb = new StringBuilder(260);
        // The buffer holds at most 260 characters.
        int hr = SHLoadIndirectString("@shell32.dll,-30396", sb, sb.Capacity, nint.Zero);

        if (hr != 0)
        {
            throw new InvalidOperationException($"SHLoadIndirectString failed with 0x{hr:X8}");
        }

        _cachedNewFolderName = sb.ToString();
        return _cachedNewFolderName;
    }

    /// <summary>
    /// Method for checking <br/> "New folder" <br/> "New folder (2)" ... <br/> "New folder (n)" style names based on what is captured from windows file system.
    /// </summary>
    /// <param name="name">folder name</param>
    /// <returns></returns>
    public static bool IsDefaultNewFolderName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return false;
        }

        var baseName = GetNewFolderName(); // current culture
        if (string.Equals(name, baseName, StringComparison.CurrentCulture))
        {
            return true;
        }

        var prefix = baseName + " ";
        if (!name.StartsWith(prefix, StringComparison.CurrentCulture))
        {
            return false;
        }

        // Spaces after the first one are trimmed, so "base  (2)" also matches.
        var suffix = name[prefix.Length..].TrimStart();
        if (!suffix.StartsWith("(", StringComparison.CurrentCulture) || !suffix.EndsWith(")", StringComparison.CurrentCulture))
        {
            return false;
        }

        // Any text int.TryParse accepts inside the brackets counts, including signs and
        // surrounding spaces.
        return int.TryParse(suffix[1..^1].Trim(), out _);
    }
}
