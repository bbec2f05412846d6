/*
 * Toggles the sync-started flag of a local share, which the repository finds by share name. The
 * handler returns the repository's result, or false if the repository throws.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Data;
using IxreVex.Client.Domain.Interfaces;
using System;
using System.Threading.Tasks;


namespace IxreVex.Client.Core.Controls.Commands.Shares;
public class ToggleLocalShareSyncStartedByPathCommand : IRequest<bool>
{
    /// <summary>
    /// Passed unchanged to the repository as the name to look up.
    /// </summary>
    public string ShareName { get; set; }
}

public class ToggleLocalShareSyncStartedByPathCommandHandler : IRequestHandler<ToggleLocalShareSyncStartedByPathCommand, bool>
{
    private readonly IShareRepository _shareRepository;
    private readonly ILogger<ToggleLocalShareSyncStartedByPathCommandHandler> _logger;


    public ToggleLocalShareSyncStartedByPathCommandHandler(IShareRepository shareRepository, ILogger<ToggleLocalShareSyncStartedByPathCommandHandler> logger)
    {
        _shareRepository = shareRepository;
        _logger = logger;
    }

    public async Task<bool> Handle(ToggleLocalShareSyncStartedByPathCommand request, CancellationToken cancellationToken)
    {
        try
        {
            return await _shareRepository.ToggleSyncStartedByName(request.ShareName);
        }
        catch (Exception ex)
        {
            _logger.LogError("Failed to Toggle SyncStarted for share - " + request.ShareName, ex.Message);
            // False here stands for an exception, and so does a false result from the repository.
            return false;
        }


    }


}
