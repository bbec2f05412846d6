/*
 * Toggles the lock state of a local virtual file when the user asks for it. It looks up the file
 * and its top-level share through mediator queries and shows an error toast if either is missing.
 * For shares tied to a company, it checks lock permissions and sends a lock or unlock command to
 * the server before changing anything locally. After that the IsLocked flag is flipped and saved,
 * file access is updated with the computed permissions, and a success or error toast is shown. It
 * returns false when it stops early and true once it reaches the local update.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.ApiClient.Helpers;
using IxreVex.Client.CloudDriveDelegates.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Common.Enums.Files;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Common.Interfaces;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.DTOs.Files;
using IxreVex.Client.Common.Models.Toasts;
using IxreVex.Client.Core.Controls.Commands.Files;
using IxreVex.Client.Core.Controls.Commands.Notification;
using IxreVex.Client.Core.Controls.Queries.Files;
using IxreVex.Client.Core.Controls.Queries.Shares;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Infrastructure.Interfaces;

namespace IxreVex.Client.CloudDriveDelegates.DelegateHandlers;

public class OnLockOrUnlockFileDelegate : IOnLockOrUnlockFileDelegate
{
    private readonly ILogger<OnLockOrUnlockFileDelegate> _logger;
    private readonly IAuthenticationService _authenticationService;
    private readonly ILockOrUnlockService _lockOrUnlockService;
    private readonly IConfigService _configService;
    private readonly IMediator _mediator;
    private readonly IMapper _mapper;
    /// <summary>
    /// Decides whether a failed server call is shown as a generic error or as a domain login
    /// failure.
    /// </summary>
    private readonly DomainBlocklist _domainBlockList;
    /// <summary>
    /// Supplies the translated text for the domain login failure message.
    /// </summary>
    private readonly ILanguageLabelService _languageLabelService;

    public OnLockOrUnlockFileDelegate(IMediator mediator, IMapper mapper, IAuthenticationService authenticationService,
        IConfigService configService, ILogger<OnLockOrUnlockFileDelegate> logger,
        ILockOrUnlockService lockOrUnlockService, DomainBlocklist domainBlocklist, ILanguageLabelService languageLabelService)
    {
        _configService = configService;
        _lockOrUnlockService = lockOrUnlockService;
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _mapper = mapper;
        _domainBlockList = domainBlocklist;
        _languageLabelService = languageLabelService;
    }

    public async Task<bool> HandleLockOrUnlock(string relativeFilePath, string fullPath)
    {
        var virtualFile = await _mediator.Send(new GetLocalVirtualFileByPathQuery { Path = relativeFilePath });

        // The log word and the toast label both come from the state before the toggle; a file that
        // was not found counts as unlocked and yields "Lock".
        var logString = virtualFile?.IsLocked == true ? "Unlock" : "Lock";
        var notificationLabel = virtualFile?.IsLocked == true ? "l_UnlockFile" : "l_LockFile";

        _logger.LogInformation("Starting " + logString + " operation for file: " + relativeFilePath);
        // The share is looked up by the top-level folder of the relative path, not by the file
        // itself.
        var sharePath = PathUtility.GetTopLevelFolder(relativeFilePath);

        var share = await _mediator.Send(new GetLocalShareByPathQuery { Path = sharePath });
        // The share is checked before the file, so a missing share is reported even when the file
        // is missing too.
        if (string.IsNullOrEmpty(share?.Id))
        {
            _logger.LogWarning("Share not found for path: " + sharePath);
            await _mediator.Send(new ShowNotificationCommand
            {
                Notification = new FileOperationError(notificationLabel, "l_sharenotfound", share?.Name ?? string.Empty, true)
            });
            return false;
        }

        if (string.IsNullOrEmpty(virtualFile?.Id))
        {
            _logger.LogWarning("Virtual file not found at path: " + relativeFilePath);
            await _mediator.Send(new ShowNotificationCommand
            {
                Notification = new FileOperationError(notificationLabel, "l_Program_error", true)
            });
            return false;
        }

        _logger.LogInformation($"Virtual file found: {virtualFile.Id}, Current Lock State: {virtualFile.IsLocked}");

        var rfVirtualFile = _mapper.Map<VirtualFileDto>(virtualFile);
        // The event type is fixed here from the state before the toggle: a locked file sends
        // UnlockFile.
        var clientJournalDto = new PutClientJournalDto
        {
            RfVirtualFile = rfVirtualFile,
            ClientJournalEventType = virtualFile.IsLocked ? ClientJournalEventType.UnlockFile : ClientJournalEventType.LockFile,
            DeviceId = _authenticationService.DeviceId,
        };

        Permissions permissions = null;
        // Only shares with a company go through the permission checks and the server call;
        // otherwise permissions stays null and the lock is toggled locally only.
        if (!string.IsNullOrEmpty(share.Company?.Id))
        {
            // check if the local user has permission for this request
            var userId = await _authenticationService.GetUserId();
            // An unlocked file counts as owned, so locking is judged only by association types; a
            // locked file is owned only when LockedBy equals the current user.
            var ownsLock = virtualFile.IsLocked ? virtualFile.LockedBy == userId : true;
            permissions = _lockOrUnlockService.GetFilePermissions(share.ShareAssociationType, share.Company.AssociationType, ownsLock);

            // A user with neither right is refused both locking and unlocking.
            if (!permissions.CanLockUnlockOwnFile && !permissions.CanUnlockAnyFile)
            {
                _logger.LogWarning($"User {userId} does not have permission to {logString} FileId: {virtualFile.Id}");
                var toast = new FileOperationWarning("l_LockFile", "l_Permissions","Error",true);
                await _mediator.Send(new ShowNotificationCommand() { Notification = toast });
                return false;
            }

            // Unlocking without the unlock-any right needs both the own-file right and ownership
            // of the lock; for example, a file locked by another user, with only
            // CanLockUnlockOwnFile granted, is refused here.
            if (virtualFile.IsLocked && !permissions.CanUnlockAnyFile)
            {
                if (!permissions.CanLockUnlockOwnFile || virtualFile.LockedBy != userId)
                {
                    _logger.LogWarning($"User {userId} is not allowed to unlock FileId: {virtualFile.Id}");
                    var toast = new FileOperationWarning("l_UnlockFile", "l_Permissions","Error",true);
                    await _mediator.Send(new ShowNotificationCommand() { Notification = toast });
                    return false;
                }
            }

            // LockedBy is set to the current user for both lock and unlock, after the journal DTO
            // was already mapped above.
            virtualFile.LockedBy = userId;

            _logger.LogInformation($"Sending {logString} command for FileId: {virtualFile.Id}");

            // The server call must succeed before local state changes; on failure no update
            // command is sent and the method returns false.
            var success = await _mediator.Send(new LockOrUnlockFileCommand { Dto = clientJournalDto, Share = share });

            if (!success)
            {
                // A domain the blocklist allows gets the generic error; any other domain gets the
                // translated login failure, with the domain put into it by string.Format.
                if (_domainBlockList.IsAllowed(share.Domain))
                {
                    await _mediator.Send(new ShowNotificationCommand
                    {
                        Notification = new FileOperationError(notificationLabel, "l_Program_error", true)
                    });
                    _logger.LogError($"Failed to {logString} file: {virtualFile.Id}");
                }
                else
                {
                    var message = _languageLabelService.GetTranslation("l_LoginToDomainFailed");
                    var messageWithDomain = string.Format(message, share.Domain);

                    await _mediator.Send(new ShowNotificationCommand
                    {
                        Notification = new FileOperationError(notificationLabel, messageWithDomain, true)
                    });
                    _logger.LogError($"Failed to {logString} file: {virtualFile.Id} {messageWithDomain}");
                }

                return false;
            }
        }

        // The flip happens after the server step, so the labels and journal event above use the
        // old state; for example, a locked file sends UnlockFile and ends with IsLocked false.
        virtualFile.IsLocked = !virtualFile.IsLocked;
        _logger.LogInformation($"Updating local virtual file after {logString}. New Lock State: {virtualFile.IsLocked}");

        var success2 = await _mediator.Send(new UpdateLockOrUnlockForVirtualFileCommand { VirtualFile = virtualFile });
        if (success2)
        {
            _logger.LogInformation("Local virtual file updated successfully. Updating file permissions.");

            // For shares without a company, FilePermissions is null here.
            await _mediator.Send(new UpdateVirtualFileAccessCommand
            {
                VirtualFile = virtualFile, FilePermissions = permissions
            });

            await _mediator.Send(new ShowNotificationCommand
            {
                Notification = new FileOperationSuccess(notificationLabel, virtualFile.PublicName,
                    "l_Success", true)
            });
        }
        else
        {
            await _mediator.Send(new ShowNotificationCommand
            {
                Notification = new FileOperationError(notificationLabel, "l_Program_error", true)
            });
            _logger.LogWarning($"Failed to update local virtual file after {logString} operation.");
        }

        // This point returns true even when the local update failed; that case is reported only
        // through the error toast and a warning log.
        return true;
    }
}
