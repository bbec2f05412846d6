using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Common;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using Vanara.PInvoke;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxreVex.Client.Data;

namespace IxreVex.Client.Core.Controls.Commands.CloudDrive
{
    public class MovePlaceHolderInParentShareCommand : IRequest<bool>
    {
        // New VirtualFile data for the file whose share.name has changed.
        public VirtualFile VirtualFile { get; set; }

        // The parent share of the direct subfolder of your sync root.
        //(The share that contains the shared folder within it)
        public Share ParentShare { get; set; }

        public string OldPath { get; set; }
    }


    /// <summary>
    /// Fixes local paths after a shared folder is renamed. The old path's first segment under the
    /// root is swapped for the shared item's current public name, then the parent share's name is
    /// put in front, and the move is done through MovePlaceholderCommand.
    /// </summary>
    public class MovePlaceHolderInParentShareCommandHandler : IRequestHandler<MovePlaceHolderInParentShareCommand, bool>
    {
        private readonly IVirtualFileRepository _virtualFileRepository;
        private readonly ILogger<MovePlaceHolderInParentShareCommandHandler> _logger;
        private readonly IMediator _mediator;
        private readonly IConfigService _configService;

        public MovePlaceHolderInParentShareCommandHandler(
            IVirtualFileRepository virtualFileRepository,
            IShareRepository shareRepository,
            ILogger<MovePlaceHolderInParentShareCommandHandler> logger,
            IMediator mediator,
            IConfigService configService)
        {
            _virtualFileRepository = virtualFileRepository;
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _mediator = mediator;
            _configService = configService;
        }
        
         // Example:
         // In the parent share "MyRoot" we store the "virtualfile" that points to the share name Projects.
         // This handler is called by the parent of the folder that was renamed.
         // The parent share points to the parentVirtualFile.PublicName: Projects
         //
         // Mounted IxreVexCloudDrive
         // └───MyRoot <---------------------------------------------- user root folder
         //     │   placeholder1_sceneparent_file.mp4
         //     │
         //     └───Projects_v1.0_masterfile <---------------------- sharedFolderPlaceholder (director + name)
         //         placeholder1_file.mp4
         //
         // To update the parent share, we need to move the folder to
         // Projects_v1.0_masterfile         <- New name
         // └──Projects                      <-- Parent share root
         //    placeholder1_sceneparent_file.mp4
         // The oldPath should be different from null, since it should be the parameter of the placeholder that was renamed.
         //  Projects_v1.0_masterfile/placeholder1_file.mp4  
        public async Task<bool> Handle(MovePlaceHolderInParentShareCommand request, CancellationToken cancellationToken)
        {
            // VirtualFile, ParentShare and OldPath are dereferenced without checks, so all three
            // must be set.
            _logger.LogInformation("Move placeholder command in parent share. Start processing for VirtualFile ID: {VirtualFileId} in share {ShareName}", request.VirtualFile.Id, request.VirtualFile.Share?.Name);
            
            // New VirtualFile data for the directory whose share.name is to be changed.
            string newPathInSyncRoot = await _virtualFileRepository.GetPath(request.VirtualFile.Id);

            // We search for the sharedVirtualFileId of the share so that we can update the parent share to reflect the new folder name.
            string? sharedVirtualFileId = request.VirtualFile.Share?.SharedVirtualFileId;

            // Without a shared-item id the new folder name cannot be found, so nothing is moved.
            if (string.IsNullOrEmpty(sharedVirtualFileId))
            {
                return false;
            }

            VirtualFile? parentVirtualFile = await _virtualFileRepository.GetVirtualFileById(sharedVirtualFileId);
            if(parentVirtualFile == null)
            {
                return false;
            }

            //Use the updated public name of the shared virtual file.
            string relativePath = Path.GetRelativePath(_configService.CloudDriveContext.LocalRootFolder, request.OldPath);
            // Example: old relative path Old\a\b.mp4 with public name New gives New\a\b.mp4, and
            // with parent share MyRoot this becomes MyRoot\New\a\b.mp4.
            string updatedRelativePath = ReplaceFirstPathSegment(relativePath, parentVirtualFile.PublicName);
            string fullPath = Path.Combine(request.ParentShare.Name, updatedRelativePath);

            bool moveResult = await _mediator.Send(new MovePlaceholderCommand { OldPathInSyncRoot = fullPath, NewPathInSyncRoot = newPathInSyncRoot });

            return moveResult;
        }

        /// <summary>
        /// Both separator kinds are accepted and empty segments dropped, so a\\b/ splits as a and
        /// b; the result uses only the platform separator.
        /// </summary>
        private static string ReplaceFirstPathSegment(string relativePath, string newFirstSegment)
        {

            string[] segments = relativePath.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar })
                                            .Where(s => !string.IsNullOrEmpty(s))
                                            .ToArray();

            // A path with no segments comes back unchanged, so no name replacement happens.
            if (segments.Length == 0)
                return relativePath;

            segments[0] = newFirstSegment;

            return Path.Combine(segments);
        }
    }


}
