/*
 * Renames a share's record in the local repository and then renames its folder under the local
 * root folder to match. The record is updated first. The directory is moved only when the returned
 * record has a non-empty name, and it goes from the old share name to that returned name. A
 * missing old folder is logged as a warning, not an error. Any exception, from the repository or
 * from the directory move, is logged and rethrown.
 */
using AutoMapper;
using IxreVex.Client.Common.Models.DTOs.Shares;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using MediatR;
using Microsoft.Extensions.Logging;
using System.IO;

namespace IxreVex.Client.Core.Controls.Commands.Shares;

public class UpdateLocalShareNameCommand : IRequest
{
    public required string ShareId { get; set; }
    public required string ShareName { get; set; }
    /// <summary>
    /// Name of the folder on disk before the rename, used to find the directory to move.
    /// </summary>
    public required string OldShareName { get; set; }
}

public class UpdateLocalShareNameCommandHandler : IRequestHandler<UpdateLocalShareNameCommand>
{
    private readonly IShareRepository _shareRepository;
    private readonly IConfigService _configService;
    private readonly ILogger<UpdateLocalShareNameCommandHandler> _logger;

    public UpdateLocalShareNameCommandHandler(IShareRepository shareRepository, IConfigService configService, ILogger<UpdateLocalShareNameCommandHandler> logger)
    {
        _shareRepository = shareRepository;
        _configService = configService;
        _logger = logger;
    }

    public async Task Handle(UpdateLocalShareNameCommand request, CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogInformation("UpdateLocalShareNameCommandHandler: Processing update for share name.");

            var result = await _shareRepository.UpdateLocalShareName(request.ShareId, request.ShareName);
            // The folder takes the name the repository returned, not the requested one. An empty
            // returned name leaves the folder untouched.
            if (!String.IsNullOrEmpty(result.Name))
            {
                RenameFolder(request.OldShareName, result.Name);
            }

            _logger.LogInformation("UpdateLocalShareNameCommandHandler: Successfully updated share name.");
        }
        catch (Exception ex)
        {
            _logger.LogError($"UpdateLocalShareNameCommandHandler: Exception occurred while updating share name. {ex.Message}");
            throw;
        }
    }

    private void RenameFolder(string oldShareName, string newShareName)
    {
        // Example: root C:\Drive with old name A and new name B moves C:\Drive\A to C:\Drive\B.
        string oldPath = Path.Combine(_configService.CloudDriveContext.LocalRootFolder, oldShareName);

        string newPath = Path.Combine(_configService.CloudDriveContext.LocalRootFolder, newShareName);

        if (Directory.Exists(oldPath))
        {
            // Directory.Move throws if newPath already exists, and the handler's catch logs that
            // and rethrows it.
            Directory.Move(oldPath, newPath);

            _logger.LogInformation("Rename share command. Directory renamed successfully: {OldPath} -> {NewPath}", oldPath, newPath);
        }
        else
        {
            _logger.LogWarning("Rename share command. Directory not found at path: {FullPath}", oldPath);
        }
    }
}
