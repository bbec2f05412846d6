/*
 * Dehydrates locally cached cloud files whose last access is older than a configured keep period,
 * so the content goes but the placeholders stay. The handler parses the period in days and loads
 * the candidate files. It builds lookup tables of every file and share, resolves each candidate's
 * relative paths through VirtualFilesHelperResolver, and joins them to the local root folder. For
 * each existing file past the period it opens the placeholder state and dehydrates only when
 * content is present, no handle is open and the file is not pinned.
 */
using System;
using System.Text.Json;
using MediatR;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Core.Controls.Helper;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using Microsoft.Extensions.Logging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using IxreVex.Client.Infrastructure.Interfaces;
using Vanara.PInvoke;
using static Vanara.PInvoke.CldApi;

namespace IxreVex.Client.Core.Controls.Commands.CloudDrive;

public class CleanupHydratedFilesCommandHandler : IRequestHandler<CleanupHydratedFilesCommand>
{
    private readonly IVirtualFileRepository _virtualFileRepository;
    private readonly IShareRepository _shareRepository;
    private readonly IConfigService _configService;
    private readonly IKeepPeriodHandleService _keepPeriodHandleService;
    private readonly ILogger<CleanupHydratedFilesCommand> _logger;

    public CleanupHydratedFilesCommandHandler(IVirtualFileRepository virtualFileRepository, IShareRepository shareRepository, IConfigService configService, IKeepPeriodHandleService keepPeriodHandleService, ILogger<CleanupHydratedFilesCommand> logger)
    {
        _virtualFileRepository = virtualFileRepository;
        _shareRepository = shareRepository;
        _configService = configService;
        _keepPeriodHandleService = keepPeriodHandleService;
        _logger = logger;
    }
    public async Task Handle(CleanupHydratedFilesCommand request, CancellationToken cancellationToken)
    {
        // A keep period that is not a whole number cancels the run, so no file is dehydrated.
        if (!int.TryParse(_keepPeriodHandleService.KeepPeriodAsString, out var keepPeriodInDays))
        {
            return;
        }

        var localRootFolder = _configService.CloudDriveContext.LocalRootFolder;

        var virtualFiles = await _virtualFileRepository.GetAllFilesNotInSyncStartedState();
        _logger.LogInformation($"[CleanupHydratedFilesCommand] check {virtualFiles.Count} ");

        var allVirtualFiles = await _virtualFileRepository.GetAllFiles();
        var shares = await _shareRepository.GetShares();

        // The lookups cover all files and shares, not only the candidates, so path resolution can
        // reach records in any state; ToDictionary throws if two records share an Id.
        var virtualFilesById = allVirtualFiles
             .ToDictionary(v => v.Id);

        var sharesById = shares
            .ToDictionary(s => s.Id);

        var helper = new VirtualFilesHelperResolver();

        foreach (var virtualFile in virtualFiles)
        {
            var paths = helper.GetPaths(
               virtualFile,
               virtualFilesById,
                sharesById);
            // A file whose paths cannot be resolved is skipped, not treated as an error.
            if (paths == null)
            {
                continue;
            }

            foreach (var path in paths)
            {
                if (string.IsNullOrEmpty(path))
                {
                    continue;
                }

                var filePath = Path.Combine(localRootFolder, path);
                if (File.Exists(filePath))
                {
                    // Example: a keep period of 7 days with a last access 10 days ago gives an
                    // access plus 7 that lies 3 days in the past, so the file is dehydrated. With
                    // a period of 0 every existing file qualifies, whatever its access time.
                    var shouldDehydrate = File.GetLastAccessTime(filePath).AddDays(keepPeriodInDays) < DateTime.Now || keepPeriodInDays == 0;
                    if (shouldDehydrate)
                    {
                        using var extendedPlaceholderState = new ExtendedPlaceholderState(filePath);
                        var pinState = extendedPlaceholderState.PlaceholderInfoStandard.PinState;
                        // All three checks must hold: there is content to drop, no open handle
                        // would break, and a pinned file is kept hydrated.
                        if (ExtendedPlaceholderState.HasContent(filePath) &&
                            !extendedPlaceholderState.IsFileOpened() &&
                            pinState != Vanara.PInvoke.CldApi.CF_PIN_STATE.CF_PIN_STATE_PINNED)
                        {
                            extendedPlaceholderState.DehydratePlaceholder();
                        }
                    }
                }
            }
        }
    }
}
