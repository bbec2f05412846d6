/*
 * Wipes local state by first deleting every subdirectory under the configured local root folder
 * and then clearing the database through the repository. Each subdirectory is deleted
 * independently, so a folder that fails is logged and the rest are still removed. An exception
 * outside that per-folder handling, or from the database clear, is caught and logged by Handle. If
 * it comes from the folder sweep, the database is not cleared.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Domain.Interfaces;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.CommandRequests;

public class ClearDbAndSyncRootCommand : IRequest
{
}

public class ClearDbAndSyncRootCommandHandler : IRequestHandler<ClearDbAndSyncRootCommand>
{
    private readonly IDbRepository _dbRepository;
    private readonly IConfigService _configService;
    private readonly ILogger<ClearDbAndSyncRootCommandHandler> _logger;

    public ClearDbAndSyncRootCommandHandler(IDbRepository dbRepository, IConfigService configService, ILogger<ClearDbAndSyncRootCommandHandler> logger)
    {
        _dbRepository = dbRepository;
        _configService = configService;
        _logger = logger;
    }

    public async Task Handle(ClearDbAndSyncRootCommand request, CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogInformation("ClearDbCommandHandler: Starting clear all from db");
            ClearSyncRoot();

            await _dbRepository.ClearDatabaseAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError("ClearDbCommandHandler: Clear all from db exception: " + ex.Message);
        }
    }

    /// <summary>
    /// Only subdirectories are removed, so files sitting directly in the root folder stay in place.
    /// A missing root folder makes this a no-op.
    /// </summary>
    private void ClearSyncRoot()
    {
        string localRootFolder = _configService.CloudDriveContext.LocalRootFolder;
        if (Directory.Exists(localRootFolder))
        {
            string[] directories = Directory.GetDirectories(localRootFolder);
            foreach (string directory in directories)
            {
                try
                {
                    var directoryInfo = new DirectoryInfo(directory);
                    // Attributes are reset first because a recursive Directory.Delete fails on
                    // read-only files.
                    ClearAttributes(directoryInfo);
                    Directory.Delete(directory, true);
                }
                catch (Exception ex)
                {
                    _logger.LogError("Failed to delete " + directory + ": " + ex.Message);
                }
            }
        }
    }
    /// <summary>
    /// Works depth-first, resetting children before the directory itself, so every file and folder
    /// in the tree ends up Normal.
    /// </summary>
    private void ClearAttributes(DirectoryInfo dir)
    {
        foreach (var subDir in dir.GetDirectories())
        {
            ClearAttributes(subDir);
        }

        foreach (var file in dir.GetFiles())
        {
            file.Attributes = FileAttributes.Normal;
        }

        dir.Attributes = FileAttributes.Normal;
    }
}
