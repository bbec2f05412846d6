/*
 * Returns the local data path from the cloud drive manager's current configuration and logs the
 * request and the result. The path is read synchronously and returned as an already completed
 * task.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveManage.Interfaces;
using System.IO;

namespace IxreVex.Client.Core.Controls.Queries.DriveName
{
    public class GetDrivePathQuery : IRequest<string> { }

    public class GetDrivePathQueryHandler : IRequestHandler<GetDrivePathQuery, string>
    {
        private readonly ICloudDriveManager _cloudDriveManager;
        private readonly ILogger<GetDrivePathQueryHandler> _logger;

        public GetDrivePathQueryHandler(ICloudDriveManager cloudDriveManager, ILogger<GetDrivePathQueryHandler> logger)
        {
            _cloudDriveManager = cloudDriveManager;
            _logger = logger;
        }

        public Task<string> Handle(GetDrivePathQuery request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Handling GetDrivePathQuery request.");
            var cloudDriveConfig = _cloudDriveManager.GetConfiguration();
            // Path.Combine with one argument returns that argument unchanged, so the result is
            // exactly the configured LocalDataPath.
            string drivePath = Path.Combine(cloudDriveConfig.LocalDataPath);
            _logger.LogInformation($"Retrieved DrivePath: {drivePath}");
            return Task.FromResult(drivePath);
        }
    }
}
