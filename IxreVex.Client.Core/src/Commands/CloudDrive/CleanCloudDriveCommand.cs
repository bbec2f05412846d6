/*
 * Marks the parent folder of the configured local sync root as hidden and system, and reports
 * success as a bool. The handler reads the root path from the config service, takes its parent
 * directory, and adds the two attributes if that folder exists. A missing parent still counts as
 * success, and any exception is logged and turns into false.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using System.IO;
using IxreVex.Client.Common.Configuration;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Core.Controls.Commands.CloudDrive
{
    /// <summary>
    /// CleanCloudDriveCommand
    /// </summary> 
    public class HideAndRemoveAccessCloudDriveCommand : IRequest<bool>
    {
    }

    public class CleanCloudDriveCommandHandler : IRequestHandler<HideAndRemoveAccessCloudDriveCommand, bool>
    {
        private readonly IConfigService _configService;
        private readonly ILogger<CleanCloudDriveCommandHandler> _logger;

        public CleanCloudDriveCommandHandler(
            IConfigService configService,
            ILogger<CleanCloudDriveCommandHandler> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _configService = configService;
        }


        public async Task<bool> Handle(HideAndRemoveAccessCloudDriveCommand request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Starting cloud drive to hide and remove access");

            try
            {
                // The root path is wrapped in a DirectoryInfo and its Parent is taken; Parent is
                // null for a drive root such as "C:\", so domainFolder is null and nothing is
                // changed. A null or empty root path makes the constructor throw, which the catch
                // turns into false.
                string domainFolder = new System.IO.DirectoryInfo(_configService.CloudDriveContext.LocalRootFolder)?.Parent?.FullName;

                if (!string.IsNullOrEmpty(domainFolder) && Directory.Exists(domainFolder))
                {
                    var dirInfo = new DirectoryInfo(domainFolder);
                    // The |= keeps existing attributes such as ReadOnly and adds Hidden and System
                    // on top of them.
                    dirInfo.Attributes |= FileAttributes.Hidden | FileAttributes.System;
                }

                // True is also returned when the parent folder is absent, so callers cannot tell
                // "marked" from "nothing to mark".
                return true;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the caller gets false instead of the
                // exception.
                _logger.LogError($"HideFolderAndRemoveAccess: Error: {ex.Message}");
                return false;
            }
        }
    }
}
