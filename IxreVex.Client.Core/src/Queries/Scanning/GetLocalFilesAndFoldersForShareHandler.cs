/*
 * Scans one share's local folder and reconciles it with the virtual file records passed in the
 * request. Disk paths are collected in parallel. Each path is resolved to a record by walking
 * per-parent name maps from the share root, jumping into another share where a record is that
 * share's shared item. Paths with no record and changed files are returned as DTOs. Next, each
 * record's expected path that the scan did not find is checked on disk, and on a first run a
 * missing placeholder is created through the Cloud Files API. Errors are logged and the entries
 * gathered so far are returned.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using MediatR;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Models;
using IxreVex.Client.CloudDriveLibrary.Models.DTOs;
using IxreVex.Client.CloudDriveManage.Interfaces;
using IxreVex.Client.Common.Models.DTOs.Scanning;
using IxreVex.Client.Core.Controls.Helper;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using Vanara.PInvoke;

namespace IxreVex.Client.Core.Controls.Queries.Scanning
{
    public class GetLocalFilesAndFoldersForShareHandler : IRequestHandler<GetLocalFilesAndFoldersForShareQuery, List<LocalVirtualFileForScanningDTO>>
    {
        private readonly IConfigService _configService;
        private readonly ILogger<GetLocalFilesAndFoldersForShareHandler> _logger;
        private readonly ICloudDriveManager _cloudDriveManager;
        private readonly IMapper _mapper;
        private readonly IVirtualFileRepository _virtualFileRepository;

        public GetLocalFilesAndFoldersForShareHandler(
            IConfigService configService,
            ILogger<GetLocalFilesAndFoldersForShareHandler> logger,
            ICloudDriveManager cloudDriveManager,
            IMapper mapper,
            IVirtualFileRepository virtualFileRepository)
        {
            _configService = configService;
            _logger = logger;
            _cloudDriveManager = cloudDriveManager;
            _mapper = mapper;
            _virtualFileRepository = virtualFileRepository;
        }

        /// <summary>
        /// Only local entries that need work are returned: paths with no matching record, and files
        /// whose size or write time differ from their record. Unchanged files and matched
        /// directories are left out. Placeholder creation is a side effect and adds nothing to the
        /// list.
        /// </summary>
        public async Task<List<LocalVirtualFileForScanningDTO>>
            Handle(GetLocalFilesAndFoldersForShareQuery request, CancellationToken cancellationToken)
        {
            var scanLocalFilesAndFoldersDto = new List<LocalVirtualFileForScanningDTO>();
            try
            {
                var totalStopwatch = Stopwatch.StartNew();
                _logger.LogInformation($"Starting GetLocalFilesAndFoldersForShareHandler for share {request.ShareId} at {DateTime.Now:HH:mm:ss}");
                // A ShareId missing from request.Shares yields an empty list without scanning.
                var share = request.Shares.FirstOrDefault(s => s.Id == request.ShareId);

                if (share is null)
                    return scanLocalFilesAndFoldersDto;

                var shareFolderPath = Path.Combine(_configService.CloudDriveContext.LocalRootFolder, share.Name);

                var stopwatch = Stopwatch.StartNew();
                List<string> allFilePaths = GetAllFilePathsParallel(shareFolderPath, _logger);
                _logger.LogInformation(
                    "Directory scan took {Elapsed}ms. Found {Count} entries.",
                    stopwatch.ElapsedMilliseconds,
                    allFilePaths.Count);

               

                // 1) ParentId -> (NormalizedName -> VirtualFile)
                var vfByParent_ByName = request.VirtualFiles
                    .Where(v => v.ParentId != null)
                    .GroupBy(v => v.ParentId)
                    .ToDictionary(
                        g => g.Key,
                        g =>
                        {
                            // Keys compare ordinally and ignore case after KeyOf trims them and
                            // normalises them to Form C, so "Report.docx " and "report.docx" share
                            // one key. Records with a null ParentId are not indexed, so no path
                            // can ever resolve to them.
                            var dict = new Dictionary<string, VirtualFile>(StringComparer.OrdinalIgnoreCase);
                            foreach (var v in g)
                            {
                                var key = KeyOf(v.PublicName);
                                if (!dict.TryAdd(key, v))
                                {
                                    // zasady: pozostaw pierwsze lub loguj duplikat
                                    _logger.LogWarning("Duplicate PublicName under ParentId {ParentId}: '{Name}'", g.Key, v.PublicName);
                                }
                            }
                            return dict;
                        });

                // 2) SharedVirtualFileId -> Share
                var sharedVfToShare = request.Shares
                    .Where(s => s.SharedVirtualFileId != null)
                    .ToDictionary(s => s.SharedVirtualFileId, s => s);

                // 3) zbiór relatywnych ścieżek naszych znalezionych
                var foundRelativePaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);               

                //  Our files/folders

                foreach (var file in allFilePaths)
                {
                    var relativePath = PathHelper.GetRelativePath(_configService.CloudDriveContext, file);
                    var matchingVirtualFile = GetVirtualFileByPath(relativePath, share, vfByParent_ByName, sharedVfToShare);

                    // Every scanned path is recorded, matched or not, so the cloud pass below only
                    // looks at record paths the disk scan did not produce.
                    foundRelativePaths.Add(relativePath);

                    var prepareFileDto = new LocalVirtualFileForScanningDTO { FullPath = file };

                    //  VirtualFile doesn't exist in local db
                    if (matchingVirtualFile == null)
                    {
                        // Unknown paths, files and directories alike, get a fresh id in format "N"
                        // (32 hex digits, no hyphens).
                        prepareFileDto.Id = Guid.NewGuid().ToString("N");
                        prepareFileDto.ExistInLocalDB = false;
                        scanLocalFilesAndFoldersDto.Add(prepareFileDto);
                        continue;
                    }

                    // A matched directory is never reported; only files can come back as updated.
                    var attributes = File.GetAttributes(file);

                    // exclude directories
                    if ((attributes & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        continue;
                    }

                    // Size must equal EndOfFile and the UTC write time must equal the record's to
                    // the tick. For example, equal sizes with write times one tick apart still
                    // report the file as updated.
                    var fileInfo = new FileInfo(file);

                    // check that there are no difference between existing file and existing virtual file (LastWriteTime and file size)
                    if (fileInfo.Length == matchingVirtualFile.EndOfFile && fileInfo.LastWriteTimeUtc.Ticks == matchingVirtualFile.LastWriteTime.Ticks)
                    {
                        continue;
                    }

                    // A changed file reuses the matched record's Id rather than a new one.
                    prepareFileDto.Id = matchingVirtualFile.Id;
                    prepareFileDto.ExistInLocalDB = true;
                    prepareFileDto.IsUpdated = true;
                    scanLocalFilesAndFoldersDto.Add(prepareFileDto);

                }

                // Cloud files/folders
                var virtualFilesHelperResolver = new VirtualFilesHelperResolver();

                // ToDictionary throws on a duplicate Id, and the same holds for share Ids below
                // and for SharedVirtualFileId above. The catch then returns the entries already
                // gathered, and the cloud pass is cut short.
                var virtualFilesDict = request.VirtualFiles.Where(v => v.Id != null).ToDictionary(v => v.Id);
                var sharesDict = request.Shares.ToDictionary(s => s.Id);

                foreach (var virtualFile in request.VirtualFiles)
                {
                    // One record may yield more than one relative path. Each path is tested
                    // against the same case-insensitive set the scan filled.
                    var paths = virtualFilesHelperResolver.GetPaths(virtualFile, virtualFilesDict, sharesDict);

                    foreach (var path in paths)
                    {
                        //  if our list does not contains cloud path, that means that there is a place holder that is unsynced
                        if (!foundRelativePaths.Contains(path))
                        {
                            // check is the place holder exists in the sync root
                            var parentPath = await _virtualFileRepository.GetPath(virtualFile.Id, false);

                            // The repository path is checked first, so an item present there is
                            // left alone even if the resolver's path is absent.
                            var fullPath = Path.Combine(_configService.CloudDriveContext.LocalRootFolder, parentPath);

                            if (virtualFile.IsFile)
                            {
                                if (File.Exists(fullPath))
                                    continue;
                            }
                            else if (Directory.Exists(fullPath))
                                continue;

                            // Outside the first run a missing item is only skipped; recreation
                            // happens only when IsFirstRun is set.
                            if (!request.IsFirstRun)
                                continue;
                            else
                                _logger.LogInformation("IMPORTANT SCAN service -  Check is need to recreate place holder for path: {path}", path);

                            // The placeholder goes at the resolver's path under the local root,
                            // not at the repository path checked above.
                            var folderFullPath = Path.Combine(_configService.CloudDriveContext.LocalRootFolder, path);


                            // Every false result has already been logged inside CreatePlaceholder,
                            // so only success is logged here.
                            var isPlaceHolderCreatedSuccessfully = await CreatePlaceholder(virtualFile, folderFullPath);


                            if (isPlaceHolderCreatedSuccessfully)
                            {
                                _logger.LogInformation("IMPORTANT SCAN service - Place holder has been created for path: {path}", path);
                            }
                        }
                    }
                }

                _logger.LogInformation("Total GetLocalFilesAndFoldersForShareHandler time: {Elapsed}ms", totalStopwatch.ElapsedMilliseconds);

                return scanLocalFilesAndFoldersDto;
            }
            catch (Exception ex)
            {
                // Nothing is rethrown: the caller receives whatever entries were collected before
                // the failure.
                _logger.LogError($"GetLocalFilesAndFoldersForShareHandler: Exception occurred for share  '{request.ShareId}'. {ex.Message}");
                return scanLocalFilesAndFoldersDto;
            }            
        }

        /// <summary>
        /// Walks the relative path one segment at a time. parts[0] is skipped, parts[1] is looked
        /// up among records whose ParentId is share.Id, and each later segment is looked up among
        /// the children of the current record. For example, "S\A\b.txt" finds A under share.Id,
        /// then b.txt under A's Id. Returns null as soon as a segment has no match.
        /// </summary>
        private VirtualFile? GetVirtualFileByPath(
         string relativePath,
         Share share,
         Dictionary<string, Dictionary<string, VirtualFile>> virtualFileMap,
         Dictionary<string, Share> sharedVirtualFileToShareMap)
        {
            var parts = relativePath.Split('\\', StringSplitOptions.RemoveEmptyEntries);
            // Paths with fewer than two segments match nothing.
            if (parts.Length <= 1) return null;

            // root
            if (!virtualFileMap.TryGetValue(share.Id, out var firstMap))
                return null;

            if (!firstMap.TryGetValue(KeyOf(parts[1]), out var current))
                return null;

            for (int i = 2; i < parts.Length; i++)
            {
                if(current == null) return null;

                // When the current record is some share's SharedVirtualFileId, the next segment is
                // searched among that share's top-level records, keyed by the share Id instead of
                // the record's own Id.
                if (current.Id != null && sharedVirtualFileToShareMap.TryGetValue(current.Id, out var nextShare))
                {
                    // jump to other share ID
                    if (!virtualFileMap.TryGetValue(nextShare.Id, out var nextMap))
                        return null;

                    nextMap.TryGetValue(KeyOf(parts[i]), out current);
                }
                else
                {
                    // A record without a server Id has its children looked up under
                    // LocalVirtualFileId. A record with neither ends the walk.
                    string nextKey = current.Id ?? current.LocalVirtualFileId;

                    if (nextKey == null)
                       return null;
                    
                    if (!virtualFileMap.TryGetValue(nextKey, out var nextMap))
                        return null;                   

                    // A miss sets current to null, which the check at the top of the next pass, or
                    // the final return, passes on.
                    nextMap.TryGetValue(KeyOf(parts[i]), out current);
                }
            }

            return current;
        }

        /// <summary>
        /// Lists every directory under rootFolder up front, then enumerates each directory's files
        /// on parallel workers. Kept files are added to a thread-safe bag, followed by the
        /// directory itself. The result is unordered, mixes files and directories, and excludes
        /// rootFolder. File paths are normalised to Form C, while directory paths are added as
        /// enumerated.
        /// </summary>
        public static List<string> GetAllFilePathsParallel(string rootFolder, ILogger logger)
        {
            var allFilePaths = new ConcurrentBag<string>();

            // This listing is not inside the try block. Inaccessible subfolders anywhere under
            // the root are skipped.
            var directories = Directory.EnumerateDirectories(rootFolder, "*", new EnumerationOptions
                                       {
                                           RecurseSubdirectories = true,
                                           IgnoreInaccessible = true,
                                           AttributesToSkip = 0,
                                           MatchType = MatchType.Win32
                                       })
                                       .ToList();

            // The root is prepended so its own files are listed too; it is taken out of the result
            // at the end. AttributesToSkip = 0 keeps hidden and system directories, which
            // enumeration skips by default.
            directories.Insert(0, rootFolder);

            var options = new ParallelOptions
            {
                MaxDegreeOfParallelism = 2 // Adjust as needed
            };

            Parallel.ForEach(directories, options, dir =>
            {
                // A failure in one directory is logged and skipped. Files added before the failure
                // stay, but the directory itself is not added.
                try
                {
                    foreach (var file in Directory.EnumerateFiles(dir))
                    {
                        // Files with the System or Temporary attribute are dropped first; then the
                        // name, extension and path-fragment rules apply.
                        var attributes = File.GetAttributes(file);
                        if (IsExcludedFile(file, attributes) || IsTemporaryFile(file))
                            continue;

                        allFilePaths.Add(file.Normalize(NormalizationForm.FormC));
                    }

                    // Add folder after processing all its files
                    allFilePaths.Add(dir);
                }
                catch (Exception ex)
                {
                    logger.LogWarning(ex, "Failed to enumerate directory: {dir}", dir);
                }
            });

            // Remove root folder path
            var paths = allFilePaths.ToList();
            // Remove deletes a single occurrence, matching the one time the root was added.
            paths.Remove(rootFolder);
            return paths;
        }

        /// <summary>
        /// Compared against the file name only, ignoring case.
        /// </summary>
        private static readonly string[] fileNameExclusions = new[]
        {
            "Thumbs.db",
            "Desktop.ini"
        };

        /// <summary>
        /// Matched as substrings anywhere in the full path. Any file under a folder whose name
        /// contains "~" or "Recycle.Bin" is excluded, and so is a file whose own name contains
        /// them, e.g. "C:\Root\Docs\~draft.txt".
        /// </summary>
        private static readonly string[] directoryFragmentsToExclude = new[]
        {
            "Recycle.Bin",
            "~"
        };

        private static readonly string[] excludedExtensions = new[]
        {
            ".tmp"
        };

        /// <summary>
        /// A case-insensitive suffix test, so "A.TMP" counts.
        /// </summary>
        private static bool IsTemporaryFile(string filePath)
        {
            return excludedExtensions.Any(ext =>
                filePath.EndsWith(ext, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns true at the first rule that matches: exact file name, excluded extension, or an
        /// excluded fragment anywhere in the path.
        /// </summary>
        private static bool IsExcludedFile(string filePath)
        {
            var fileName = Path.GetFileName(filePath);

            if (fileNameExclusions.Any(name => fileName.Equals(name, StringComparison.OrdinalIgnoreCase)))
                return true;

            if (excludedExtensions.Any(ext => filePath.EndsWith(ext, StringComparison.OrdinalIgnoreCase)))
                return true;

            if (directoryFragmentsToExclude.Any(fragment =>
                filePath.IndexOf(fragment, StringComparison.OrdinalIgnoreCase) >= 0))
                return true;

            return false;
        }

        private static bool IsExcludedFile(string filePath, FileAttributes attributes)
        {
            // Skip system/temp attributes
            if (attributes.HasFlag(FileAttributes.System) ||
                attributes.HasFlag(FileAttributes.Temporary))
                return true;

            // Existing logic for name/extension/folder exclusions
            return IsExcludedFile(filePath);
        }

        /// <summary>
        /// Returns true when the item already exists, after re-syncing it with SyncPlaceholder
        /// under the record's Id, or when the Cloud Files API creates it. Returns false, with the
        /// reason logged, when the parent folder is missing, the API call fails, or anything
        /// throws.
        /// </summary>
        private async Task<bool> CreatePlaceholder(VirtualFile virtualFile, string fullPath)
        {
            try
            {
                if (virtualFile.IsFile)
                {
                    if (System.IO.File.Exists(fullPath))
                    {
                        _logger.LogInformation($"File {virtualFile.Id} already exists in syncRoot");
                        await _cloudDriveManager.SyncPlaceholder(fullPath, virtualFile.Id);
                        return true;
                    }
                }
                else
                {
                    if (Directory.Exists(fullPath))
                    {
                        _logger.LogInformation($"Folder {virtualFile.Id} already exists in syncRoot");
                        await _cloudDriveManager.SyncPlaceholder(fullPath, virtualFile.Id);
                        return true;
                    }
                }

                var placeHolder = _mapper.Map<Placeholder>(virtualFile);

                // The record is mapped to a Placeholder and turned into a single native entry. The
                // using block disposes the list once the call is done.
                var placeHolders = new SafePlaceHolderList { CloudDriveHelper.CreatePlaceholderInfo(placeHolder) };

                using (placeHolders)
                {
                    var arrHolders = placeHolders.ToArray();

                    // when we are creating placeholders we need to use directoryPath, not whole path to the folder 
                    var directoryPath = Path.GetDirectoryName(fullPath)?.TrimEnd().TrimStart();


                    // CfCreatePlaceholders creates entries under the given base directory, so a
                    // missing parent folder gives a false result.
                    if (Directory.Exists(directoryPath))
                    {
                        // One entry is passed. Only the returned HRESULT is checked, not
                        // entriesProcessed.
                        var result = CldApi.CfCreatePlaceholders(directoryPath, arrHolders, (uint)arrHolders.Length,
                       CldApi.CF_CREATE_FLAGS.CF_CREATE_FLAG_NONE, out var entriesProcessed);

                        if (result.Failed)
                        {
                            _logger.LogError($"Failed to create placeholder for {virtualFile.Id}, {result.Code}");
                            return false;
                        }

                        return true;
                    }
                    else
                    {
                        _logger.LogError("Folder path doesn't exist " + directoryPath + $" - Failed to create placeholder for {virtualFile.Id}");
                        return false;
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.LogError($"Exception occurred while creating placeholder for virtual file - {virtualFile?.Id}. {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Null becomes an empty key and surrounding whitespace is trimmed. Characters are composed
        /// to Form C, so a name written with "e" plus a combining accent matches one written with
        /// the single "é" character.
        /// </summary>
        private static string KeyOf(string name) => (name ?? "").Trim().Normalize(NormalizationForm.FormC);
    }
}
