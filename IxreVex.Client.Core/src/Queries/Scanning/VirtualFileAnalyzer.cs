using IxreVex.Client.Common.Models.DTOs;

namespace IxreVex.Client.Core.Controls.Queries.Scanning
{
    /// <summary>
    /// Finds orphaned records and their descendants. Records are keyed by InternalName, and
    /// ParrentId refers to another record's InternalName.
    /// </summary>
    public class VirtualFileAnalyzer
    {
        private readonly List<VirtualFileDto> _allFiles;
        private readonly Dictionary<string, VirtualFileDto> _fileById;

        public VirtualFileAnalyzer(List<VirtualFileDto> allFiles)
        {
            _allFiles = allFiles;
            // Throws on duplicate InternalName values. Records with an empty InternalName are left
            // out of the lookup but still count as candidates.
            _fileById = _allFiles.Where(f => !string.IsNullOrEmpty(f.InternalName))
                                 .ToDictionary(f => f.InternalName);
        }

        /// <summary>
        /// Finds files with no parent and then finds all of their children recursively.
        /// </summary>
        public List<VirtualFileDto> FindVirtualFilesWithoutParentWithChildren(string shareId)
        {
            var filesWithoutParent = FindVirtualFilesWithoutParent(shareId);
            var result = new HashSet<VirtualFileDto>();

            foreach (var file in filesWithoutParent)
            {
                FindDescendantsRecursive(file, result);
            }

            return result.ToList();
        }

        /// <summary>
        /// Finds all top-level files (files that don't have a parent).
        /// </summary>       
        private List<VirtualFileDto> FindVirtualFilesWithoutParent(string shareId)
        {
            var allIds = new HashSet<string>(_fileById.Keys);

            // The share id counts as a valid parent, so direct children of the share root are not
            // treated as orphans.
            if (!string.IsNullOrEmpty(shareId))
            {
                allIds.Add(shareId);
            }

            return _allFiles
                .Where(f => string.IsNullOrEmpty(f.ParrentId) || !allIds.Contains(f.ParrentId))
                .ToList();
        }

        /// <summary>
        /// Recursively finds all descendants of a given parent.
        /// </summary>
        private void FindDescendantsRecursive(VirtualFileDto parent, HashSet<VirtualFileDto> result)
        {
            // The visited set stops cycles and repeated parents. Each record appears once in the
            // result.
            if (!result.Add(parent))
            {
                return; // Already added, stop recursion to prevent infinite loops
            }

            // This is a linear scan for every node, so the cost grows as O(n²) with the number of
            // records.
            foreach (var child in _allFiles.Where(f => f.ParrentId == parent.InternalName))
            {
                FindDescendantsRecursive(child, result);
            }
        }
    }
}
