/*
 * Handles the MediatR request that stops the cloud drive through the drive manager's
 * StopDriveAsync. The request has no response, so errors are only logged and then swallowed.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveManage.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.CloudDrive
{
    public class StopCloudDriveCommand : IRequest { }

    public class StopCloudDriveCommandHandler : IRequestHandler<StopCloudDriveCommand>
    {
        private readonly ICloudDriveManager _cloudDriveManager;
        private readonly ILogger<StopCloudDriveCommandHandler> _logger;

        public StopCloudDriveCommandHandler(ICloudDriveManager cloudDriveManager, ILogger<StopCloudDriveCommandHandler> logger)
        {
            _cloudDriveManager = cloudDriveManager ?? throw new ArgumentNullException(nameof(cloudDriveManager));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// The handler never throws and returns no value, so a sender cannot tell whether stopping
        /// succeeded; the log is the only record of a failure.
        /// </summary>
        public async Task Handle(StopCloudDriveCommand request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("StopCloudDriveCommandHandler: Stopping cloud drive...");

            try
            {
                await _cloudDriveManager.StopDriveAsync();
                _logger.LogInformation("StopCloudDriveCommandHandler: Cloud drive stopped successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError("StopCloudDriveCommandHandler: Error occurred while stopping cloud drive " + ex.Message);
            }
        }
    }
}
