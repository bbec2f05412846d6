/*
 * Renames every local copy of a virtual file to the PublicName carried in the request, keeping
 * each copy in its current folder. From the request only the Id and the new name are used; the
 * stored record decides file versus folder and supplies the paths. A missing record or an
 * exception returns false at once. A copy missing on disk is logged and makes the result false,
 * but the remaining copies are still renamed.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using IxreVex.Client.Common;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.CloudDrive
{
    /// <summary>
    /// RenamePlaceholderCommand
    /// </summary>
    public class RenamePlaceholderCommand : IRequest<bool>
    {
        /// <summary>
        /// Supplies the Id used to find the stored record and the new PublicName.
        /// </summary>
        public VirtualFile VirtualFile { get; set; }
    }

    public class RenamePlaceholderCommandValidator : AbstractValidator<RenamePlaceholderCommand>
    {
        public RenamePlaceholderCommandValidator()
        {
            // For this reference property, NotEmpty only requires a non-null object.
            RuleFor(x => x.VirtualFile).NotEmpty();
        }
    }

    public class RenamePlaceholderCommandHandler : IRequestHandler<RenamePlaceholderCommand, bool>
    {
        private readonly IConfigService _configService; 
        private readonly IVirtualFileRepository _virtualFileRepository;
        private readonly ILogger<RenamePlaceholderCommandHandler> _logger;

        public RenamePlaceholderCommandHandler(
            IConfigService configService,
            IVirtualFileRepository virtualFileRepository,
            ILogger<RenamePlaceholderCommandHandler> logger)
        {
            _configService = configService; 
            _virtualFileRepository = virtualFileRepository;
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }
        public async Task<bool> Handle(RenamePlaceholderCommand request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Rename placeholder command. Start processing for VirtualFile ID: {VirtualFileId}", request.VirtualFile.Id);
            
            // The stored record is read so that IsFile and the paths come from the repository, not
            // from the caller's object.
            var virtualFileFromDb = await _virtualFileRepository.GetVirtualFileById(request.VirtualFile.Id);
            if (virtualFileFromDb == null)
            {
                _logger.LogWarning("Rename placeholder command. Virtual file not found for ID: {VirtualFileId}", request.VirtualFile.Id);
                return false;
            }

            var paths = await _virtualFileRepository.GetPaths(virtualFileFromDb.Id);
            // Starts true, so an empty path list counts as success.
            var success = true;

            foreach (var path in paths)
            {
                var oldFullPath = Path.Combine(_configService.CloudDriveContext.LocalRootFolder, path);
                // Runs outside the try below, so a null PublicName throws to the caller instead of
                // returning false. For example, root "D:\Drive", path "Docs\old.txt" and
                // PublicName "new.txt " give "D:\Drive\Docs\new.txt": the name is NFC-normalized
                // and trailing whitespace is trimmed.
                var newFullPath = Path.Combine(Path.GetDirectoryName(oldFullPath)!, request.VirtualFile.PublicName.Normalize(NormalizationForm.FormC).TrimEnd());

                try
                {
                    if (virtualFileFromDb.IsFile)
                    {
                        if (File.Exists(oldFullPath))
                        {
                            // File.Move throws if a file already has the new name; the catch then
                            // ends the whole command with false.
                            File.Move(oldFullPath, newFullPath);
                            _logger.LogInformation("Rename placeholder command. File renamed successfully: {OldPath} -> {NewPath}", oldFullPath, newFullPath);
                        }
                        else
                        {
                            _logger.LogWarning("Rename placeholder command. File not found at path: {FullPath}", oldFullPath);
                            // The loop carries on after this, so other copies are still renamed
                            // even though the final result is false.
                            success = false;
                        }
                    }
                    else
                    {
                        if (Directory.Exists(oldFullPath))
                        {
                            Directory.Move(oldFullPath, newFullPath);
                            _logger.LogInformation("Rename placeholder command. Directory renamed successfully: {OldPath} -> {NewPath}", oldFullPath, newFullPath);
                        }
                        else
                        {
                            _logger.LogWarning("Rename placeholder command. Directory not found at path: {FullPath}", oldFullPath);
                            success = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("Rename placeholder command. Exception occurred while renaming. " + ex.Message);
                    // Returning here skips the remaining paths, and copies renamed earlier keep
                    // their new name.
                    return false;
                }
            }

            // True only when every path was found and renamed.
            return success;
        }
    }
}
