/*
 * Deletes every local copy of a virtual file identified by its repository ID. The handler loads
 * the record, asks the repository for all the relative paths where the record appears under the
 * sync root, and removes each one. The record's IsFile flag decides whether each path is deleted
 * as a single file or as a whole folder tree. Paths missing on disk are logged and skipped. A
 * missing record or any exception gives false; otherwise the result is true. The validator
 * requires a non-empty Id.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Common;
using IxreVex.Client.Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.CloudDrive
{
    /// <summary>
    /// Deletes a specific placeholder from the file system
    /// </summary>
    public class DeletePlaceholderCommand : IRequest<bool>
    {
        /// <summary>
        /// Key of the virtual file record in the repository, not a file system path.
        /// </summary>
        public string Id { get; set; }
    }

    public class DeletePlaceholderCommandValidator : AbstractValidator<DeletePlaceholderCommand>
    {
        public DeletePlaceholderCommandValidator()
        {
            // For a string, NotEmpty rejects null, "" and whitespace-only values before the
            // handler runs.
            RuleFor(x => x.Id).NotEmpty();
        }
    }

    public class DeletePlaceholderCommandHandler : IRequestHandler<DeletePlaceholderCommand, bool>
    {
        private readonly ILogger<DeletePlaceholderCommandHandler> _logger;
        private readonly IVirtualFileRepository _virtualFileRepository;
        private readonly IConfigService _configService;

        public DeletePlaceholderCommandHandler(
            IVirtualFileRepository virtualFileRepository,
            IConfigService configService,
            ILogger<DeletePlaceholderCommandHandler> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _virtualFileRepository = virtualFileRepository;
            _configService = configService;
        }


        public async Task<bool> Handle(DeletePlaceholderCommand request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Delete placeholder command. Start processing for ID: " + request.Id);

            try
            {
                // With no stored record there are no paths to resolve, so the command fails with a
                // warning instead of touching the disk.
                var virtualFileToDelete = await _virtualFileRepository.GetVirtualFileById(request.Id);
                if (virtualFileToDelete == null)
                {
                    _logger.LogWarning("Delete placeholder command. No virtual file found for ID: " + request.Id);
                    return false;
                }

                // One record can map to several relative paths, and each is handled in turn. An
                // empty list deletes nothing and still ends in true.
                List<string> paths = await _virtualFileRepository.GetPaths(virtualFileToDelete.Id);
                foreach (string relativePath in paths)
                {
                    _logger.LogInformation("Delete placeholder command. Resolved path: " + relativePath);

                    if (virtualFileToDelete.IsFile)
                    {
                        // Relative paths are joined to the sync root; for example, root "D:\Drive"
                        // and "Docs\a.txt" give "D:\Drive\Docs\a.txt".
                        string filePath = Path.Combine(_configService.CloudDriveContext.LocalRootFolder, relativePath);
                        _logger.LogInformation("Delete placeholder command. Target file path: " + filePath);

                        if (File.Exists(filePath))
                        {
                            // ReadOnly is cleared first, because File.Delete refuses read-only
                            // files.
                            File.SetAttributes(filePath, FileAttributes.Normal);
                            File.Delete(filePath);
                            _logger.LogInformation("Delete placeholder command. File deleted successfully.");
                        }
                        else
                        {
                            // A copy already missing on disk is not a failure; the loop moves on
                            // to the next path.
                            _logger.LogWarning("Delete placeholder command. File not found.");
                        }
                    }
                    else
                    {
                        string folderPath = Path.Combine(_configService.CloudDriveContext.LocalRootFolder, relativePath);
                        _logger.LogInformation("Delete placeholder command. Target folder path: " + folderPath);

                        if (Directory.Exists(folderPath))
                        {
                            File.SetAttributes(folderPath, FileAttributes.Normal);
                            // Recursive delete, so any placeholders inside the folder go with it.
                            Directory.Delete(folderPath, true);
                            _logger.LogInformation("Delete placeholder command. Folder deleted successfully.");
                        }
                        else
                        {
                            _logger.LogWarning("Delete placeholder command. Folder not found.");
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // An exception stops the loop at that path. Copies deleted before it stay deleted,
                // even though the result is false.
                _logger.LogError("Delete placeholder command failed. Exception: " + ex.Message);
                return false;
            }

            _logger.LogInformation("Delete placeholder command. Successfully completed");
            return true;
        }
    }
}
