/*
 * Queues a download-and-pin of a virtual file's local copies once syncing has started for its
 * share or its direct parent folder. The handler loads the record and its share, and also the
 * parent record unless the item sits directly in the share. If either flag is set, every relative
 * path under the sync root is resolved. A HydratePin task is queued for each existing folder, and
 * for each existing file that has no local content yet. Nothing is returned, and exceptions are
 * logged and swallowed.
 */
using IxreVex.Client.Domain.Interfaces;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Models;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using Vanara.PInvoke;
using Vanara.Extensions;
using IxreVex.Client.CloudDriveLibrary;
using IxreVex.Client.CloudDriveLibrary.Services;
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.Core.Controls.Commands.CloudDrive
{
    /// <summary>
    /// A request with no result: callers learn only that handling finished, not whether anything
    /// was queued.
    /// </summary>
    public class HydrateIfSyncStartedCommand : IRequest
    {
        public string Id { get; set; }
    }

    public class HydrateIfSyncStartedCommandValidator : AbstractValidator<HydrateIfSyncStartedCommand>
    {
        public HydrateIfSyncStartedCommandValidator()
        {
            // A blank Id is rejected before the repository is queried.
            RuleFor(x => x.Id).NotEmpty();
        }
    }

    public class HydrateIfSyncStartedCommandHandler : IRequestHandler<HydrateIfSyncStartedCommand>
    {
        private readonly ILogger<HydrateIfSyncStartedCommandHandler> _logger;
        private readonly IVirtualFileRepository _virtualFileRepository;
        private readonly IShareRepository _shareRepository;
        private readonly IConfigService _configService;
        private readonly IDownloadQueueService _downloadQueueService;

        public HydrateIfSyncStartedCommandHandler(
            ILogger<HydrateIfSyncStartedCommandHandler> logger,
            IVirtualFileRepository virtualFileRepository,
            IShareRepository shareRepository,
            IConfigService configService,
            IDownloadQueueService downloadQueueService)
        {
            _logger = logger;
            _virtualFileRepository = virtualFileRepository;
            _shareRepository = shareRepository;
            _configService = configService;
            _downloadQueueService = downloadQueueService;
        }

        public async Task Handle(HydrateIfSyncStartedCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var virtualFile = await _virtualFileRepository.GetVirtualFileById(request.Id);
                if (virtualFile != null)
                {
                    var share = await _shareRepository.GetShareById(virtualFile.ShareId);

                    // This empty instance remains the parent when ParentId equals ShareId, meaning
                    // the item sits directly in the share root, so no parent record is read.
                    var parentVirtualFile = new VirtualFile();
                    if (virtualFile.ParentId != virtualFile.ShareId)
                    {
                        // The lookup may return null; the null check in the condition below covers
                        // that case.
                        parentVirtualFile = await _virtualFileRepository.GetVirtualFileById(virtualFile.ParentId);
                    }

                    // The && binds tighter than ||, so this reads share.SyncStarted || (parent !=
                    // null && parent.SyncStarted). If the share lookup returned null, the access
                    // throws and ends in the catch.
                    if (share.SyncStarted || parentVirtualFile != null && parentVirtualFile.SyncStarted)
                    {
                        // The paths are fetched by the requested Id, so every place the record
                        // appears is considered.
                        List<string> paths = await _virtualFileRepository.GetPaths(request.Id);
                        foreach (var path in paths)
                        {
                            string filePath = Path.Combine(_configService.CloudDriveContext.LocalRootFolder, path);
                            if (File.Exists(filePath))
                            {
                                // Files whose data is already present locally are skipped, so only
                                // content-less placeholders are queued for download.
                                if (!ExtendedPlaceholderState.HasContent(filePath))
                                {
                                    _downloadQueueService.EnqueueTask(new QueueTask()
                                    {
                                        Type = OperationType.HydratePin,
                                        FullPath = filePath,
                                    });
                                }
                            }
                            else if (Directory.Exists(filePath))
                            {
                                // Folders are queued without a content check, whenever they exist.
                                _downloadQueueService.EnqueueTask(new QueueTask()
                                {
                                    Type = OperationType.HydratePin,
                                    FullPath = filePath,
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is only logged; the caller sees a normal completion.
                _logger.LogError("Failed to HydrateIfSyncStartedCommand - " + request.Id, ex.Message);
            }
        }
    }
}
