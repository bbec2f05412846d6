/*
 * Tracks which file paths have an upload reserved, so that only one caller holds a path until it
 * is released.
 */
using System.Collections.Concurrent;

namespace IxreVex.Client.Common.Helpers;

public static class UploadInFlightTracker
{
    /// <summary>
    /// Keys compare case-insensitively, so C:\A.txt and c:\a.txt share one reservation; only the
    /// keys matter, and each value is 0.
    /// </summary>
    private static readonly ConcurrentDictionary<string, byte> _inFlight
        = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Returns false for an empty path or one already reserved; a true result must be paired with
    /// Release, or the path stays blocked.
    /// </summary>
    public static bool TryReserve(string fullPath)
    {
        if (string.IsNullOrEmpty(fullPath))
        {
            return false;
        }

        return _inFlight.TryAdd(fullPath, 0);
    }

    public static void Release(string fullPath)
    {
        if (string.IsNullOrEmpty(fullPath))
        {
            return;
        }

        _inFlight.TryRemove(fullPath, out _);
    }
}
