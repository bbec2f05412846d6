using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Models;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.CloudDriveLibrary.Models.DTOs
{
    /// <summary>
    /// Upserts a session log entry; the last two parameters are optional, as the callers use them.
    /// </summary>
    public delegate Task UpsertSessionLogEventDelegate(ActionType actionType, ActionStatus actionStatus, string fullPath, string customMessage = "", bool forceUpdate = false);

    /// <summary>
    /// The calls the library makes into the application (server and database). The application
    /// fills them in (CloudDriveDelegates' DelegatesMapperService); the names are the ones producer and consumers use.
    /// </summary>
    public class ExternalDelegates
    {
        public Func<string, string, Task<List<Placeholder>>> OnFetchPlaceholderDelegate { get; set; }
        public Func<string, long, int, string, string, Action<int>, CancellationToken, Task<string>> OnFetchDataDelegate { get; set; }
        public Func<string, string, string, string, string, string, Task<VirtualFile>> OnRenameLocalDelegate { get; set; }
        public Func<string, string, string, Task<FileLocalDeleteResultDto>> OnDeleteLocalDelegate { get; set; }
        public Func<string, string, Task<bool>> OnLockOrUnlockFileDelegate { get; set; }
        public Func<string, Task<bool>> OnShareStartSyncDelegate { get; set; }
        public Func<string, Task<bool>> OnVirtualFileStartSyncDelegate { get; set; }
        public Func<string, string, string, string, Task<FileLocalMoveResultDto>> OnMoveLocalDelegate { get; set; }
        public Func<string, string, Task<FileLocalCreateResultDto>> OnFileCreateLocalDelegate { get; set; }
        public Func<string, string, Task> OnFileUpdateDelegate { get; set; }
        public Func<string, bool, Task<bool>> OnCreatePublicLinkDelegate { get; set; }
        public Func<string, Task<ShareAndCompanyAssociation>> OnGetShareAndCompanyAssociationDelegat { get; set; }
        public Func<string, Task<Share>> OnGetShareDelegate { get; set; }
        public Func<string, string, Task<VirtualFile>> OnGetVirtualFileDelegate { get; set; }
        public Func<string, Task<bool>> OnGetIsVirtualFileLockedDelegate { get; set; }
        public UpsertSessionLogEventDelegate OnUpsertSessionLogEventDelegate { get; set; }
        public Func<string, string, Task> OnClearFileCacheDelegate { get; set; }
        public Func<ActionType, ActionStatus, string, Task> OnDeleteSessionLogEventDelegate { get; set; }
        public Func<string, Task<bool>> OnIsFileSyncStartedDelegate { get; set; }
        public Func<string, int, Task> OnDownloadCountDelegate { get; set; }
        public Func<string, string, long, int, string, Task> OnFetchDataCancalationDelegate { get; set; }
        public Func<string, string, long, int, string, Task> OnFetchDataSuccessfulDelegate { get; set; }
    }
}
