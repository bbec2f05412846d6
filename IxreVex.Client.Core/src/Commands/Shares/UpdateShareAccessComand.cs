/*
 * Applies a share's association type to the access settings of its local folder. The folder path
 * is built by joining the local root folder with the share name. The path and association type go
 * to the share access service, which decides what access that means on disk. Exceptions are logged
 * and rethrown.
 */
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Infrastructure.Interfaces;
using MediatR;
using Microsoft.Extensions.Logging;
using System.IO;

namespace IxreVex.Client.Core.Controls.Commands.Shares;

public class UpdateShareAccessComand : IRequest
{
    /// <summary>
    /// Only Name and ShareAssociationType of this entity are read.
    /// </summary>
    public Share Share { get; set; }
}

public class UpdateSharesAccessComandHandler : IRequestHandler<UpdateShareAccessComand>
{
    private readonly IConfigService _configService;
    private readonly IShareAccessService _shareAccessService;
    private readonly ILogger<UpdateSharesAccessComandHandler> _logger;

    public UpdateSharesAccessComandHandler(IConfigService configService, IShareAccessService shareAccessService, ILogger<UpdateSharesAccessComandHandler> logger)
    {
        _configService = configService;
        _shareAccessService = shareAccessService;
        _logger = logger;
    }

    public async Task Handle(UpdateShareAccessComand request, CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogInformation($"UpdateSharesAccessComandHandler: Processing share access update for '{request.Share.Name}'.");

            // Example: root D:\Cloud and share name Team give D:\Cloud\Team.
            var folderPath = Path.Combine(_configService.CloudDriveContext.LocalRootFolder, request.Share.Name);

            await _shareAccessService.UpdateShareAccess(folderPath, request.Share.ShareAssociationType);

            _logger.LogInformation($"UpdateSharesAccessComandHandler: Successfully updated share access for '{request.Share.Name}'.");
        }
        catch (Exception ex)
        {
            _logger.LogError($"UpdateSharesAccessComandHandler: Exception occurred while updating share access for '{request.Share.Name}'. {ex.Message}");
            // Rethrown so the caller learns the access update did not happen.
            throw;
        }
    }
}
