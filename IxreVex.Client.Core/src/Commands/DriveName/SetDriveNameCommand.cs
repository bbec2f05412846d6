/*
 * Renames the drive by passing the requested name to the drive name service and reports success as
 * a bool.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Infrastructure.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.DriveName;

public class SetDriveNameCommand : IRequest<bool>
{
    /// <summary>
    /// The name is passed through as given, with no check for null or empty here.
    /// </summary>
    public SetDriveNameCommand(string newDriveName)
    {
        NewDriveName = newDriveName;
    }

    public string NewDriveName { get; set; }
}

public class SetDriveNameCommandHandler : IRequestHandler<SetDriveNameCommand, bool>
{
    private readonly IDriveNameHandleService _driveNameHandleService;
    private readonly ILogger<SetDriveNameCommandHandler> _logger;

    public SetDriveNameCommandHandler(IDriveNameHandleService _driveNameHandleService, ILogger<SetDriveNameCommandHandler> _logger)
    {
        // The parameters share the fields' names, so this. is needed to assign the fields.
        this._driveNameHandleService = _driveNameHandleService;
        this._logger = _logger;
    }

    public async Task<bool> Handle(SetDriveNameCommand request, CancellationToken cancellationToken)
    {
        _logger.LogInformation($"SetDriveNameCommandHandler: Attempting to set drive name to '{request.NewDriveName}'");

        try
        {
            // True is returned only after the service call completes without throwing.
            await _driveNameHandleService.SetDriveNameAsync(request.NewDriveName);
            _logger.LogInformation($"SetDriveNameCommandHandler: Drive name successfully set to '{request.NewDriveName}'");
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError("SetDriveNameCommandHandler: Failed to set drive name. " + ex.Message);
            return false;
        }
    }
}
