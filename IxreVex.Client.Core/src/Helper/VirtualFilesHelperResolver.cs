/*
 * Computes how deep each virtual file sits in its parent chain and builds display paths from a
 * file up to the share that holds it. Depth comes from following ParentId links through a lookup
 * keyed by Id. A file counts as a root when its parent is null, equals its ShareId, or cannot be
 * resolved. SortVirtualFilesByHierarchy and GroupVirtualFilesByDepth both build that lookup and
 * rank files by depth. GetPath and GetPaths pick between a regular path and a sub-share path. Both
 * path builders NFC-normalize names, trim trailing whitespace, and join them with Path.Combine, so
 * separators follow the platform.
 */
using IxreVex.Client.Data.Entities;
using System.Text;

namespace IxreVex.Client.Core.Controls.Helper;

public class VirtualFilesHelperResolver
{
    public VirtualFilesHelperResolver()
    {
    }

    public List<VirtualFile> SortVirtualFilesByHierarchy(List<VirtualFile> virtualFiles)
    {
        // ToDictionary throws ArgumentException if two files share an Id, so the input list must
        // have unique Ids.
        var virtualFileLookup = virtualFiles.ToDictionary(v => v.Id);


        // Depths are computed before ordering, and OrderBy is stable, so files at the same depth
        // keep their input order. Example: A's parent is the share, B's parent is A, C's parent is
        // B; A gets 0, B gets 1 and C gets 2. This path uses the uncached overload, so each file's
        // whole chain is walked again.
        var sortedFiles = virtualFiles
            .Select(v => new { VirtualFile = v, Depth = CalculateDepth(v, virtualFileLookup) })
            .ToList()
            .OrderBy(v => v.Depth)
            .Select(v => v.VirtualFile)
            .ToList();

        return sortedFiles;
    }

    public Dictionary<int, List<VirtualFile>> GroupVirtualFilesByDepth(List<VirtualFile> virtualFiles)
    {
        var virtualFileLookup = virtualFiles.ToDictionary(v => v.Id);

        // Memo of depth per file Id, filled as a side effect of the private CalculateDepth
        // overload, so each ancestor is resolved only once across the loop.
        var depthCache = new Dictionary<string, int>();

        foreach (var virtualFile in virtualFiles)
        {
            CalculateDepth(virtualFile, virtualFileLookup, depthCache);
        }

        // Every file got a cache entry in the loop above, so this indexer cannot miss. Keys are
        // depths, and each group keeps the input order.
        var filesGroupedByDepth = virtualFiles
            .GroupBy(v => depthCache[v.Id])
            .ToDictionary(g => g.Key, g => g.ToList());

        return filesGroupedByDepth;
    }

    /// <summary>
    /// Cached overload. It returns a stored depth when it has one; otherwise it recurses to the
    /// parent and stores the result for this file.
    /// </summary>
    private int CalculateDepth(VirtualFile virtualFile, Dictionary<string, VirtualFile> virtualFileLookup, Dictionary<string, int> depthCache)
    {
        if (depthCache.TryGetValue(virtualFile.Id, out int cachedDepth))
        {
            return cachedDepth;
        }

        int depth;
        // A parent that is missing from the lookup counts as a root, so a partial list still gets
        // depths instead of failing.
        if (virtualFile.ParentId == null || virtualFile.ParentId == virtualFile.ShareId || !virtualFileLookup.ContainsKey(virtualFile.ParentId))
        {
            depth = 0;
        }
        else
        {
            var parent = virtualFileLookup[virtualFile.ParentId];
            depth = 1 + CalculateDepth(parent, virtualFileLookup, depthCache);
        }

        // Ancestors reached during the recursion were already cached on the way back up, so later
        // files stop at the first cached ancestor.
        depthCache[virtualFile.Id] = depth;
        return depth;
    }

    /// <summary>
    /// Uncached overload with no ContainsKey test: a missing parent makes the indexer throw, and
    /// the catch turns that level into depth 0. Example: C to B to A, where A's parent is missing,
    /// gives A 0, B 1 and C 2, the same as the cached overload.
    /// </summary>
    public int CalculateDepth(VirtualFile virtualFile, Dictionary<string, VirtualFile> virtualFileLookup)
    {
        if (virtualFile.ParentId == null || virtualFile.ShareId == virtualFile.ParentId)
        {
            return 0;
        }

        try
        {
            var parent = virtualFileLookup[virtualFile.ParentId];

            return 1 + CalculateDepth(parent, virtualFileLookup);
        }
        catch {
            return 0;
        }
    }

    /// <summary>
    /// isInSubShare selects the builder; neither branch checks the share type itself.
    /// </summary>
    public string? GetPath(VirtualFile virtualFile, Dictionary<string, VirtualFile> virtualFilesDict, Dictionary<string, Share> sharesDict, bool isInSubShare)
    {
        if (!isInSubShare)
        {
            return GetRegularPath(virtualFile, virtualFilesDict, sharesDict);
        }

        return GetSubSharePath(virtualFile, virtualFilesDict, sharesDict);
    }

    /// <summary>
    /// Returns null only when the file's share is unknown; otherwise the list may be empty. The
    /// regular path comes first, and a second path is added only for files in a sub-share.
    /// </summary>
    public List<string>? GetPaths(VirtualFile virtualFile, Dictionary<string, VirtualFile> virtualFilesDict, Dictionary<string, Share> sharesDict)
    {
        if (!sharesDict.TryGetValue(virtualFile.ShareId, out var share))
        {
            return null;
        }

        var paths = new List<string>();
        var regularPath = GetRegularPath(virtualFile, virtualFilesDict, sharesDict);
        if (!string.IsNullOrEmpty(regularPath))
        {
            paths.Add(regularPath);
        }

        if (share.ShareType == Common.Enums.Shares.ShareType.SubShare)
        {
            var subSharePath = GetSubSharePath(virtualFile, virtualFilesDict, sharesDict);
            if (!string.IsNullOrEmpty(subSharePath))
            {
                paths.Add(subSharePath);
            }
        }

        return paths;
    }

    private string? GetRegularPath(VirtualFile virtualFile, Dictionary<string, VirtualFile> virtualFilesDict, Dictionary<string, Share> sharesDict)
    {
        if (!sharesDict.TryGetValue(virtualFile.ShareId, out var share))
        {
            return null;
        }

        // A Normal share is its own top level; any other type falls back to its parent share via
        // ParentShareId. If neither resolves, no path can be built.
        var topLevelShare = share.ShareType == Common.Enums.Shares.ShareType.Normal ? share :
                            !string.IsNullOrEmpty(share.ParentShareId) && sharesDict.TryGetValue(share.ParentShareId, out var parentShare) ? parentShare :
                            null;

        if (topLevelShare == null)
        {
            return null;
        }

        var topLevelShareId = topLevelShare.Id;
        var path = virtualFile.PublicName.Normalize(NormalizationForm.FormC).TrimEnd();
        VirtualFile currentFile = virtualFile;

        VirtualFile? prevFile = virtualFile;
        // Walks upward until a file's parent is the top-level share's Id, prepending each
        // ancestor's name. Example: share "Team" with Id S, folder "Docs" whose parent is S, file
        // "a.txt" whose parent is Docs, gives Team/Docs/a.txt.
        while (currentFile.ParentId != topLevelShareId)
        {
            if (currentFile.ParentId == null)
            {
                return null;
            }

            // A failed TryGetValue sets currentFile to null, which is why prevFile keeps the last
            // resolved file. If the parent Id is a share instead of a file, the walk jumps to that
            // share's SharedVirtualFileId folder and continues from there.
            if (!virtualFilesDict.TryGetValue(currentFile.ParentId, out currentFile))
            {
                if (sharesDict.TryGetValue(prevFile.ParentId, out var parent))
                {
                    var rootFileId = parent.SharedVirtualFileId;
                    if (!virtualFilesDict.TryGetValue(rootFileId, out currentFile))
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }

            }
            path = Path.Combine(currentFile.PublicName.Normalize(NormalizationForm.FormC).TrimEnd(), path);
            prevFile = currentFile;
        }

        // The share name is prepended without the NFC or trim step applied to file names.
        path = Path.Combine(topLevelShare.Name, path);

        return path;
    }

    private string? GetSubSharePath(VirtualFile virtualFile, Dictionary<string, VirtualFile> virtualFilesDict, Dictionary<string, Share> sharesDict)
    {
        if (!sharesDict.TryGetValue(virtualFile.ShareId, out var share))
        {
            return null;
        }

        // For a file inside a sub-share, the walk stops at files whose parent is the sub-share's
        // own Id, and the sub-share name becomes the first segment.
        if (share.ShareType == Common.Enums.Shares.ShareType.SubShare)
        {
            var topLevelShareId = share.Id;

            if (!string.IsNullOrEmpty(share.SharedVirtualFileId) && virtualFilesDict.ContainsKey(share.SharedVirtualFileId))
            {
                topLevelShareId = share.Id; 
            }

            var path = SanitizeName(virtualFile.PublicName);
            VirtualFile currentFile = virtualFile;

            // An empty or unresolvable parent before reaching the sub-share returns null.
            while (currentFile.ParentId != topLevelShareId)
            {
                if (string.IsNullOrEmpty(currentFile.ParentId) || !virtualFilesDict.TryGetValue(currentFile.ParentId, out currentFile))
                {
                    return null;
                }

                path = Path.Combine(SanitizeName(currentFile.PublicName), path);
            }

            return Path.Combine(share.Name, path);
        }

        // For a file in a parent share, collects the root folder Ids of its direct sub-shares; the
        // path is then built relative to whichever of those folders encloses the file.
        var subShareVirtualFileIds = sharesDict.Values
      .Where(s => s.ParentShareId == share.Id && !string.IsNullOrEmpty(s.SharedVirtualFileId))
      .Select(s => s.SharedVirtualFileId!)
      .ToHashSet();

        if (!subShareVirtualFileIds.Any())
        {
            return null;
        }

        var currentFileWithSubShare = virtualFile;
        var subSharePath = SanitizeName(currentFileWithSubShare.PublicName);

        // Climbs until the parent is one of those root folders or the chain ends. An unknown
        // parent Id returns null.
        while (!string.IsNullOrEmpty(currentFileWithSubShare.ParentId) && !subShareVirtualFileIds.Contains(currentFileWithSubShare.ParentId))
        {
            if (!virtualFilesDict.TryGetValue(currentFileWithSubShare.ParentId, out var parent))
            {
                return null;
            }

            subSharePath = Path.Combine(SanitizeName(parent.PublicName), subSharePath);
            currentFileWithSubShare = parent;
        }

        // The root folder's own name is not added; the sub-share name takes its place. If no root
        // folder was reached, the path built so far is returned with no share prefix.
        if (!string.IsNullOrEmpty(currentFileWithSubShare.ParentId) && subShareVirtualFileIds.Contains(currentFileWithSubShare.ParentId))
        {
            var rootVirtualFileId = currentFileWithSubShare.ParentId;
            var subShare = sharesDict.Values.FirstOrDefault(s => s.ParentShareId == share.Id && s.SharedVirtualFileId == rootVirtualFileId);
            if (subShare != null)
            {
                subSharePath = Path.Combine(subShare.Name, subSharePath);
            }
        }

        return subSharePath;
    }

    /// <summary>
    /// Same NFC-plus-TrimEnd step that GetRegularPath applies inline, so both builders produce
    /// matching segments.
    /// </summary>
    internal static string SanitizeName(string name)
    {
        return name.Normalize(NormalizationForm.FormC).TrimEnd();
    }
}
