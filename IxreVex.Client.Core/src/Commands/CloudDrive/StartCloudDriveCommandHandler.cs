/*
 * Handles the MediatR request that starts the cloud drive. It awaits the drive manager's
 * StartDriveAsync and reports true on completion, or false if it throws, with the exception
 * message logged.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveManage.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.CloudDrive
{
    public class StartCloudDriveCommand : IRequest<bool> { }

    public class StartCloudDriveCommandHandler : IRequestHandler<StartCloudDriveCommand, bool>
    {
        private readonly ICloudDriveManager _cloudDriveManager;
        private readonly ILogger<StartCloudDriveCommandHandler> _logger;

        public StartCloudDriveCommandHandler(ICloudDriveManager cloudDriveManager, ILogger<StartCloudDriveCommandHandler> logger)
        {
            _cloudDriveManager = cloudDriveManager ?? throw new ArgumentNullException(nameof(cloudDriveManager));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<bool> Handle(StartCloudDriveCommand request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("StartCloudDriveCommandHandler: Starting cloud drive...");

            try
            {
                // The request's cancellation token is not forwarded to StartDriveAsync. Any
                // exception is caught below, so callers never see it and must rely on the returned
                // flag.
                await _cloudDriveManager.StartDriveAsync();
                _logger.LogInformation("StartCloudDriveCommandHandler: Cloud drive started successfully.");
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("StartCloudDriveCommandHandler: Error occurred while starting cloud drive " + ex.Message);
                return false;
            }
        }
    }
}
