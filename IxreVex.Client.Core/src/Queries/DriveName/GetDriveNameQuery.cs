/*
 * Returns the drive name currently held by the drive name service and logs both the request and
 * the value. Nothing is awaited: the value is read synchronously and wrapped in a completed task.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Infrastructure.Interfaces;

namespace IxreVex.Client.Core.Controls.Queries.DriveName
{
    public class GetDriveNameQuery : IRequest<string> { }

    public class GetDriveNameQueryHandler : IRequestHandler<GetDriveNameQuery, string>
    {
        private readonly IDriveNameHandleService _driveNameHandleService;
        private readonly ILogger<GetDriveNameQueryHandler> _logger;

        public GetDriveNameQueryHandler(IDriveNameHandleService driveNameHandleService, ILogger<GetDriveNameQueryHandler> logger)
        {
            _driveNameHandleService = driveNameHandleService;
            _logger = logger;
        }

        public Task<string> Handle(GetDriveNameQuery request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Handling GetDriveNameQuery request.");
            string driveName = _driveNameHandleService.DriveName;
            _logger.LogInformation($"Retrieved DriveName: {driveName}");
            // Task.FromResult meets the async handler contract without an async state machine, so
            // each call reads the service's current value.
            return Task.FromResult(driveName);
        }
    }
}
