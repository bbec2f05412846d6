/*
 * Deletes whatever file or folder tree sits at the absolute path carried by the request, clearing
 * its attributes first. A path that no longer exists counts as success, so repeated calls are
 * harmless. Any exception is logged and returned as false.
 */
using Microsoft.Extensions.Logging;
using Prism.Events;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.Domain.Interfaces;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace IxreVex.Client.Core.Controls.Commands.CloudDrive
{
    /// <summary>
    /// Deletes a placeholder file or folder by its full path
    /// </summary>
    public class DeletePlaceholderByPathCommandHandler : IRequestHandler<DeletePlaceholderByPathCommand, bool>
    {
        private readonly ILogger<DeletePlaceholderByPathCommandHandler> _logger;

        public DeletePlaceholderByPathCommandHandler(
            ILogger<DeletePlaceholderByPathCommandHandler> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<bool> Handle(DeletePlaceholderByPathCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // Nothing on disk means there is nothing left to remove, and that is treated as
                // success.
                if (!File.Exists(request.Path) && !Directory.Exists(request.Path))
                    return true;

                if (File.Exists(request.Path))
                {
                    // Resetting to Normal clears ReadOnly, which would otherwise make File.Delete
                    // throw.
                    File.SetAttributes(request.Path, FileAttributes.Normal);
                    File.Delete(request.Path);
                }
                else if (Directory.Exists(request.Path))
                {
                    //Setting the file or directory as normal before removing it.
                    File.SetAttributes(request.Path, FileAttributes.Normal);
                    // The true argument deletes the folder's whole contents as well as the folder
                    // itself.
                    Directory.Delete(request.Path, true);
                }
                return true;
            }
            catch (Exception ex)
            {
                // The ?. lets this log line run even when the request itself was null and caused
                // the exception.
                _logger.LogError($"Failed to delete placeholder {request?.Path}", ex);
                return false;
            }
        }
    }
}
