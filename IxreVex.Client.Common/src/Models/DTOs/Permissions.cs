namespace IxreVex.Client.Common.Models.DTOs;

// Permissions record is a helper class to set permissions on a file
public record Permissions(
    bool CanDownload,
    bool CanPreview,
    bool CanOpenReadOnly,
    bool CanCreatePublicLink,
    bool CanSeeHistory,
    bool CanCopy,
    bool CanRename,
    bool CanMove,
    bool CanDelete,
    bool CanLockUnlockOwnFile,
    bool CanUnlockAnyFile,
    bool CanOpenInEditMode,
    bool CanUpdateFiles);
