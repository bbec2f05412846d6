/*
 * Moves a placeholder file or folder between two paths given relative to the local sync root, then
 * marks the moved item as in sync through the Windows cloud-files API. If the destination's parent
 * folder is missing, the source is deleted instead of moved. The result is false when nothing
 * exists at the old path or when any step throws, and true otherwise. The validator requires both
 * paths to be non-empty.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Domain.Interfaces;
using IxreVex.Client.Common;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IxreVex.Client.Common.Extensions;
using IxreVex.Client.Data.Entities;
using Vanara.PInvoke;

namespace IxreVex.Client.Core.Controls.Commands.CloudDrive
{
    /// <summary>
    /// MovePlaceholderCommand
    /// </summary>
    public class MovePlaceholderCommand : IRequest<bool>
    {
        /// <summary>
        /// Relative to LocalRootFolder; the handler joins both paths to that root before touching
        /// the disk.
        /// </summary>
        public string OldPathInSyncRoot { get; set; }
        public string NewPathInSyncRoot { get; set; }
    }

    public class MovePlaceholderCommandValidator : AbstractValidator<MovePlaceholderCommand>
    {
        public MovePlaceholderCommandValidator()
        {
            // Blank paths are rejected, since joining them to the root would point at the root
            // folder itself.
            RuleFor(x => x.OldPathInSyncRoot).NotEmpty();
            RuleFor(x => x.NewPathInSyncRoot).NotEmpty();
        }
    }

    public class MovePlaceholderCommandHandler : IRequestHandler<MovePlaceholderCommand, bool>
    {
        private readonly IConfigService _configService;
        private readonly ILogger<MovePlaceholderCommandHandler> _logger;

        public MovePlaceholderCommandHandler(
            IConfigService configService,
            ILogger<MovePlaceholderCommandHandler> logger)
        {
            _configService = configService;
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }


        public async Task<bool> Handle(MovePlaceholderCommand request, CancellationToken cancellationToken)
        {
            // For example, root "D:\Drive", old "A\x.txt" and new "B\x.txt" give
            // "D:\Drive\A\x.txt" and "D:\Drive\B\x.txt".
            string oldPath = Path.Combine(_configService.CloudDriveContext.LocalRootFolder, request.OldPathInSyncRoot);
            string newPath = Path.Combine(_configService.CloudDriveContext.LocalRootFolder, request.NewPathInSyncRoot);

            _logger.LogInformation($"Move placeholder command. Start processing: OldPath='{oldPath}', NewPath='{newPath}'");

            try
            {
                // Files are checked first; a directory fails File.Exists and falls to the branch
                // below.
                if (File.Exists(oldPath))
                {
                    _logger.LogInformation("Move placeholder command. Detected file at old path.");

                    // For "D:\Drive\B\x.txt" this yields "D:\Drive\B". It is null for a root path,
                    // and that case leads to deletion.
                    string directoryToMove = Path.GetDirectoryName(newPath);
                    if (directoryToMove != null && Directory.Exists(directoryToMove))
                    {
                        // File.Move throws if newPath already exists; the catch then returns false
                        // and the source stays in place.
                        File.Move(oldPath, newPath);
                        // The using disposes the placeholder wrapper once the state update is
                        // done.
                        using (var placeholder = new ExtendedPlaceholderState(newPath))
                        {
                            // Sets the cloud-files in-sync state on the item at its new location,
                            // then reloads the wrapper.
                            placeholder.SetInSyncState(CldApi.CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_IN_SYNC);
                            placeholder.Reload();

                            _logger.LogInformation("Move placeholder command. File moved successfully.");
                        }
                    }
                    else
                    {
                        // With no destination folder the source is removed rather than left at its
                        // old location, and the command still returns true.
                        File.Delete(oldPath);
                        _logger.LogWarning("Move placeholder command. Destination directory not found. File deleted.");
                    }
                }
                else if (Directory.Exists(oldPath))
                {
                    _logger.LogInformation("Move placeholder command. Detected directory at old path.");

                    string directoryToMove = Path.GetDirectoryName(newPath);
                    if (directoryToMove != null && Directory.Exists(directoryToMove))
                    {
                        // Directory.Move throws if the target already exists or is on another
                        // volume, which ends in the catch.
                        Directory.Move(oldPath, newPath);
                        using (var placeholder = new ExtendedPlaceholderState(newPath))
                        {
                            placeholder.SetInSyncState(CldApi.CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_IN_SYNC);
                            placeholder.Reload();

                            _logger.LogInformation("Move placeholder command. Directory moved successfully.");
                        }
                    }
                    else
                    {
                        // Recursive delete removes the folder together with everything inside it.
                        Directory.Delete(oldPath, true);
                        _logger.LogWarning("Move placeholder command. Destination directory not found. Directory deleted.");
                    }
                }
                else
                {
                    // This is the only failure path that is reached without an exception.
                    _logger.LogWarning("Move placeholder command. No file or directory found at old path.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Move placeholder command. Exception occurred while moving " + ex.Message);
                return false;
            }

            return true;
        }
    }

}
