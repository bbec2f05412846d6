/*
 * Brings the shell state and file-system access of every local copy of a virtual file in line with
 * its lock state and permissions. The handler loads the file's share and all of its stored paths.
 * For each path it checks for a failed session event matching that path, then sets the item's
 * shell states under the local root folder. It takes permissions from the request or derives them
 * from the share and company association types and from whether the current user holds the lock.
 * It then updates file access with a change flag. Each path has its own try, so one failing path
 * is logged and the loop goes on.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Shell;
using IxreVex.Client.Common.Enums.Shares;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using IxreVex.Client.Infrastructure.Interfaces;
using System.IO;

namespace IxreVex.Client.Core.Controls.Commands.Files
{
    public class UpdateVirtualFileAccessCommand : IRequest<bool>
    {
        public VirtualFile VirtualFile { get; set; }

        public Permissions FilePermissions { get; set; }
    }

    public class UpdateVirtualFileAccessCommandValidator : AbstractValidator<UpdateVirtualFileAccessCommand>
    {
        public UpdateVirtualFileAccessCommandValidator()
        {
            // For a reference property, NotEmpty fails on null.
            RuleFor(x => x.VirtualFile)
                .NotEmpty();
        }
    }

    public class UpdateVirtualFileAccessCommandHandler : IRequestHandler<UpdateVirtualFileAccessCommand, bool>
    {
        private readonly IFileAccessService _fileAccessService;
        private readonly ILockOrUnlockService _lockOrUnlockService;
        private readonly IAuthenticationService _authenticationService;
        private readonly ILogger<UpdateVirtualFileAccessCommandHandler> _logger;
        private readonly IVirtualFileRepository _virtualFileRepository;
        private readonly IShareRepository _shareRepository;
        private readonly ISessionEventRepository _sessionEventRepository;
        private readonly IConfigService _configService;

        public UpdateVirtualFileAccessCommandHandler(
            IFileAccessService fileAccessService,
            ILogger<UpdateVirtualFileAccessCommandHandler> logger, IVirtualFileRepository virtualFileRepository,
            IConfigService configService, ILockOrUnlockService lockOrUnlockService, IAuthenticationService authenticationService, IShareRepository shareRepository,
            ISessionEventRepository sessionEventRepository)
        {
            _fileAccessService = fileAccessService;
            _lockOrUnlockService = lockOrUnlockService;
            _authenticationService = authenticationService;
            _virtualFileRepository = virtualFileRepository;
            _shareRepository = shareRepository;
            _sessionEventRepository = sessionEventRepository;
            _configService = configService;
            _logger = logger;
        }

        public async Task<bool> Handle(UpdateVirtualFileAccessCommand request, CancellationToken cancellationToken)
        {

            // These two lookups are outside the per-path try, so their exceptions, or a null
            // VirtualFile, leave Handle uncaught.
            var virtualFileShare = await _shareRepository.GetShareById(request.VirtualFile.ShareId);
            var virtualFilePath = await _virtualFileRepository.GetPaths(request.VirtualFile.Id);
            // Stays false when the file has no paths.
            var result = false;
            foreach (var path in virtualFilePath)
            {
                try
                {
                    // The relative path is used as the message to match, and its result goes into
                    // the shell state call below.
                    var failedSessionEvent =await _sessionEventRepository.CheckIfFailedByMessage(path);
                    // Stored paths are relative to the local root. Example: root C:\Drive and path
                    // a\b.txt give C:\Drive\a\b.txt. A rooted path would replace the root
                    // entirely.
                    var fullPath = Path.Combine(_configService.CloudDriveContext.LocalRootFolder, path);


                    await new CustomStateProvider().SetItemStatesAsync(fullPath, request.VirtualFile.IsLocked,
                        failedSessionEvent, false);
              
                    var filePermissions = request.FilePermissions;
                    // Taken from the request's own Share navigation, which can be null; that
                    // leaves change false unless the branch below runs.
                    ShareAssociationType? currentAssociationType = request?.VirtualFile?.Share?.ShareAssociationType;
                    if (filePermissions == null)
                    {
                        // This branch also switches the association to the loaded share's type, so
                        // the Write/Owner check uses it.
                        var userId = await _authenticationService.GetUserId();
                        currentAssociationType = virtualFileShare.ShareAssociationType;

                        filePermissions = _lockOrUnlockService
                        .GetFilePermissions(virtualFileShare.ShareAssociationType,
                        virtualFileShare.Company.AssociationType, request.VirtualFile.LockedBy == userId);

                    }

                    // Only Write and Owner associations set the change flag.
                    var change = currentAssociationType == ShareAssociationType.Write || currentAssociationType == ShareAssociationType.Owner;

                    // Overwritten on every path, so the final value reflects the last path whose
                    // update completed.
                    result = await _fileAccessService.UpdateVirtualFileAccess(fullPath, request.VirtualFile.IsLocked, filePermissions, change);


                }
                catch (Exception ex)
                {
                    // Only the message is logged, and result keeps whatever an earlier path set.
                    _logger.LogError(ex.Message);
                }


            }

            // Example: with two paths, if the first update returns true and the second throws,
            // Handle returns true.
            return result;


        }

    }

}
