/*
 * Renames a local placeholder file or folder after its public name has changed. The handler looks
 * up the item's stored relative path and places it under the local root folder. That path's parent
 * is the folder in which the old name is renamed to the new one. Both names are normalized and
 * checked to be single path segments before anything on disk is touched. The result is true only
 * when the item existed under the old name and the move succeeded.
 */
using System.IO;
using System.Text;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Core.Controls.Commands.CloudDrive
{
    public class RenamePlaceHolderInParentShareCommandHandler : IRequestHandler<RenamePlaceHolderInParentShareCommand, bool>
    {
        private readonly IConfigService _configService;
        private readonly IVirtualFileRepository _virtualFileRepository;
        private readonly ILogger<RenamePlaceholderCommandHandler> _logger;
     

        public RenamePlaceHolderInParentShareCommandHandler(IConfigService configService, IVirtualFileRepository virtualFileRepository, ILogger<RenamePlaceholderCommandHandler> logger)
        {
            _configService = configService;
            _virtualFileRepository = virtualFileRepository;
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<bool> Handle(RenamePlaceHolderInParentShareCommand request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Rename placeholder command. Start processing for VirtualFile ID: {VirtualFileId}", request.VirtualFile.Id);

            var path = await _virtualFileRepository.GetPath(request.VirtualFile.Id);
            bool result = true;

            var oldFullPath = Path.Combine(_configService.CloudDriveContext.LocalRootFolder, path);
            // Names are normalized to Unicode composed form (NFC) and stripped of trailing
            // whitespace. For example, "Report.txt " with a decomposed accent moves as the
            // composed "Report.txt". OldName may be null, which IsSingleName then rejects.
            var oldName = request.OldName?.Normalize(NormalizationForm.FormC).TrimEnd();
            var newName = request.VirtualFile.PublicName.Normalize(NormalizationForm.FormC).TrimEnd();

            if (!IsSingleName(oldName) || !IsSingleName(newName))
            {
                _logger.LogWarning("Rename placeholder command. Invalid name for VirtualFile ID: {VirtualFileId}", request.VirtualFile.Id);
                return false;
            }

            // Only the parent of the stored path is used. The old and new names both come from the
            // request, so the two full paths differ only in their last segment.
            var oldNameFullPath = Path.Combine(Path.GetDirectoryName(oldFullPath)!, oldName);
            var newNameFullPath = Path.Combine(Path.GetDirectoryName(oldFullPath)!, newName);

            try
            {
                if (request.VirtualFile.IsFile)
                {
                    if (File.Exists(oldNameFullPath))
                    {
                        // File.Move and Directory.Move throw if the target already exists; the
                        // catch below reports that as false, like any other IO error.
                        File.Move(oldNameFullPath, newNameFullPath);
                        _logger.LogInformation("Rename placeholder command. File renamed successfully: {OldPath} -> {NewPath}", oldFullPath, newNameFullPath);
                    }
                    else
                    {
                        _logger.LogWarning("Rename placeholder command. File not found at path: {FullPath}", oldFullPath);
                        result = false;
                    }
                }
                else
                {
                    if (Directory.Exists(oldNameFullPath))
                    {
                        Directory.Move(oldNameFullPath, newNameFullPath);
                        _logger.LogInformation("Rename placeholder command. Directory renamed successfully: {OldPath} -> {NewPath}", oldFullPath, newNameFullPath);
                    }
                    else
                    {
                        _logger.LogWarning("Rename placeholder command. Directory not found at path: {FullPath}", oldFullPath);
                        result = false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                _logger.LogError("Rename placeholder command. Exception occurred while renaming. " + ex.Message);
                return false;
            }

            return result;
        }

        /// <summary>
        /// Accepts only a bare name: not null or empty, not "." or "..", not rooted, free of
        /// directory and volume separators, and unchanged by Path.GetFileName. For example, "a.txt"
        /// passes while "sub/a.txt" and ".." fail, which keeps a rename inside its own folder.
        /// </summary>
        private static bool IsSingleName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name != "."
                && name != ".."
                && !Path.IsPathRooted(name)
                && name.IndexOfAny(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, Path.VolumeSeparatorChar }) < 0
                && Path.GetFileName(name) == name;
        }
    }
}
