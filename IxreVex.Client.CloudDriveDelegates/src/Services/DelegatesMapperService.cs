/*
 * Builds one ExternalDelegates object that binds a method of each injected handler to a matching
 * callback property, then stores it on the external delegates service. The constructor keeps the
 * service and 22 handler instances in readonly fields and, as its last step, calls
 * ConfigureDelegates, which reads every handler field. The handlers themselves do the work; this
 * class only wires them together. The ExternalDelegates property on the service is the only state
 * it writes.
 */
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Models.DTOs;
using IxreVex.Client.CloudDriveDelegates.Interfaces;

namespace IxreVex.Client.CloudDriveDelegates.Services;

public class DelegatesMapperService : IDelegatesMapperService
 {
     /// <summary>
     /// The service that receives the finished delegate set; ConfigureDelegates writes to it and no
     /// other member does.
     /// </summary>
     private readonly IExternalDelegatesService _externalDelegatesService;
     /// <summary>
     /// Each handler field from here down is read only by ConfigureDelegates, which binds one of
     /// its methods into ExternalDelegates. Because the fields are readonly, a later call to
     /// ConfigureDelegates binds the same instances again.
     /// </summary>
     private readonly IOnFetchPlaceholdersDelegate _onFetchPlaceholdersDelegate;
     private readonly IOnFetchDataDelegate _onFetchDataDelegate;
     private readonly IOnRenameLocalDelegate _onRenameLocalDelegate;
     private readonly IOnDeleteLocalDelegate _onDeleteLocalDelegate;
     private readonly IOnMoveLocalDelegate _onMoveLocalDelegate;
     private readonly IOnFileCreateLocalDelegate _onFileCreateLocalDelegate;
     /// <summary>
     /// Holds the IOnFileUpdateDelegate handler; its HandleFileUpdating method is bound to
     /// OnFileUpdateDelegate.
     /// </summary>
     private readonly IOnFileUpdateDelegate _onFileUploadDelegate;
     private readonly IOnLockOrUnlockFileDelegate _onLockOrUnlockFileDelegate;
     private readonly IOnShareStartSyncDelegate _onShareStartSyncDelegate;
     private readonly IOnVirtualFileStartSyncDelegate _onVirtualFileStartSyncDelegate;
     private readonly IOnCreatePublicLinkDelegate _onCreatePublicLinkDelegate;
     private readonly IOnGetShareAndCompanyAssociationDelegate _onGetShareAndCompanyAssociationDelegate;
     private readonly IOnGetShareDelegate _onGetShareDelegate;
     private readonly IOnGetVirtualFileDelegate _onGetVirtualFileDelegate;
     private readonly IOnGetIsVirtualFileLockedDelegate _onGetIsVirtualFileLockedDelegate;
     private readonly IOnUpsertSessionLogEventDelegate _onUpsertSessionLogEventDelegate;
     private readonly IOnClearFileCacheDelegate _onClearFileCacheDelegate;
     private readonly IOnDeleteSessionLogEventDelegate _onDeleteSessionLogEventDelegate;
     private readonly IOnIsFileSyncStartedDelegate _onIsFileSyncStartedDelegate;
     /// <summary>
     /// Holds the IOnDownloadCountDelegate handler; its SendInformationForDownloadCount method is
     /// bound to OnDownloadCountDelegate.
     /// </summary>
     private readonly IOnDownloadCountDelegate _onDownloadFolderDelegate;
     private readonly IOnFetchDataCancelationDelegate _onFetchDataCancelationDelegate;
     private readonly IOnFetchDataSuccessfulDelegate _onFetchDataSuccessfulDelegate;
    
     /// <summary>
     /// When the arguments are typed as these interfaces, each parameter has its own type, so
     /// passing them out of order fails to compile rather than wiring the wrong handler. The
     /// parameter order differs from the field order, and that has no effect.
     /// </summary>
     public DelegatesMapperService(
         IExternalDelegatesService externalDelegatesService,
         IOnFetchDataDelegate onFetchDataDelegate,
         IOnFetchPlaceholdersDelegate onFetchPlaceholdersDelegate,
         IOnRenameLocalDelegate onRenameLocalDelegate,
         IOnMoveLocalDelegate onMoveLocalDelegate,
         IOnDeleteLocalDelegate onDeleteLocalDelegate,
         IOnFileCreateLocalDelegate onFileCreateLocalDelegate,
         IOnFileUpdateDelegate onFileUploadDelegate,
         IOnLockOrUnlockFileDelegate onLockOrUnlockFileDelegate,
         IOnShareStartSyncDelegate onShareStartSyncDelegate,
         IOnVirtualFileStartSyncDelegate onVirtualFileStartSyncDelegate,
         IOnCreatePublicLinkDelegate onCreatePublicLinkDelegate,
         IOnGetShareAndCompanyAssociationDelegate onGetShareAndCompanyAssociationDelegate,
         IOnGetShareDelegate onGetShareDelegate,
         IOnGetVirtualFileDelegate onGetVirtualFileDelegate,
         IOnGetIsVirtualFileLockedDelegate onGetIsVirtualFileLockedDelegate,
         IOnUpsertSessionLogEventDelegate onUpsertSessionLogEventDelegate,
         IOnClearFileCacheDelegate onClearFileCacheDelegate,
         IOnDeleteSessionLogEventDelegate onDeleteSessionLogEventDelegate,
         IOnIsFileSyncStartedDelegate onIsFileSyncStartedDelegate,
         IOnDownloadCountDelegate onDownloadFolderDelegate,
         IOnFetchDataCancelationDelegate onFetchDataCancelationDelegate,
         IOnFetchDataSuccessfulDelegate onFetchDataSuccessfulDelegate)
     {

         // The guard clauses run before ConfigureDelegates, so a missing dependency throws here,
         // naming the parameter, instead of surfacing later as a broken callback.
         _externalDelegatesService = externalDelegatesService ?? throw new ArgumentNullException(nameof(externalDelegatesService));
         _onFetchPlaceholdersDelegate = onFetchPlaceholdersDelegate ?? 
                                   throw new ArgumentNullException(nameof(onFetchPlaceholdersDelegate));
         _onFetchDataDelegate = onFetchDataDelegate ?? 
                                   throw new ArgumentNullException(nameof(onFetchDataDelegate));
         _onRenameLocalDelegate = onRenameLocalDelegate ?? 
                                   throw new ArgumentNullException(nameof(onRenameLocalDelegate));
         _onDeleteLocalDelegate = onDeleteLocalDelegate ?? 
                                   throw new ArgumentNullException(nameof(onDeleteLocalDelegate));
         _onMoveLocalDelegate = onMoveLocalDelegate ?? 
                                   throw new ArgumentNullException(nameof(onMoveLocalDelegate));
         _onFileCreateLocalDelegate = onFileCreateLocalDelegate ?? 
                                   throw new ArgumentException(nameof(onFileCreateLocalDelegate));
         _onFileUploadDelegate = onFileUploadDelegate ?? 
                                   throw new ArgumentNullException(nameof(onFileUploadDelegate));
         _onLockOrUnlockFileDelegate = onLockOrUnlockFileDelegate ?? 
                                   throw new ArgumentNullException(nameof(onLockOrUnlockFileDelegate));
         _onShareStartSyncDelegate = onShareStartSyncDelegate ?? 
                                   throw new ArgumentNullException(nameof(onShareStartSyncDelegate));
         _onVirtualFileStartSyncDelegate = onVirtualFileStartSyncDelegate ?? 
                                       throw new ArgumentNullException(nameof(onVirtualFileStartSyncDelegate));
         _onCreatePublicLinkDelegate = onCreatePublicLinkDelegate ?? 
                                   throw new ArgumentException(nameof(onCreatePublicLinkDelegate));
         _onGetShareAndCompanyAssociationDelegate = onGetShareAndCompanyAssociationDelegate ?? 
                                       throw new ArgumentNullException(nameof(onGetShareAndCompanyAssociationDelegate));
         _onGetShareDelegate = onGetShareDelegate ?? 
                                       throw new ArgumentNullException(nameof(onGetShareDelegate));
         _onGetVirtualFileDelegate = onGetVirtualFileDelegate ?? 
                                       throw new ArgumentNullException(nameof(onGetVirtualFileDelegate));
         _onGetIsVirtualFileLockedDelegate = onGetIsVirtualFileLockedDelegate ?? 
                                     throw new ArgumentNullException(nameof(onGetIsVirtualFileLockedDelegate));
        _onUpsertSessionLogEventDelegate = onUpsertSessionLogEventDelegate ?? 
                                    throw new ArgumentNullException(nameof(onUpsertSessionLogEventDelegate));
        _onClearFileCacheDelegate = onClearFileCacheDelegate ?? 
                                     throw new ArgumentNullException(nameof(onClearFileCacheDelegate));
        _onDeleteSessionLogEventDelegate = onDeleteSessionLogEventDelegate ?? 
                                     throw new ArgumentNullException(nameof(onDeleteSessionLogEventDelegate));
        _onIsFileSyncStartedDelegate = onIsFileSyncStartedDelegate ?? 
                                               throw new ArgumentNullException(nameof(onIsFileSyncStartedDelegate));
         _onDownloadFolderDelegate = onDownloadFolderDelegate ?? 
                                     throw new ArgumentNullException(nameof(onDownloadFolderDelegate));
         // These two are stored as they are passed in. ConfigureDelegates binds a method on each,
         // so a null argument makes construction throw there instead of at this line.
         _onFetchDataCancelationDelegate = onFetchDataCancelationDelegate;
         _onFetchDataSuccessfulDelegate = onFetchDataSuccessfulDelegate;
        // This call must stay after every assignment. It reads all the handler fields, so moving
        // it earlier would bind methods on fields that are still null and throw.
        ConfigureDelegates();
    }
    
    /// <summary>
    /// The method is public, so it can be called again. Each call builds a new ExternalDelegates
    /// from the same readonly handlers and replaces the one on the service, giving equivalent
    /// bindings.
    /// </summary>
    public void ConfigureDelegates()
    {
        // Each entry is a method group conversion, which creates a delegate bound to that handler
        // instance. For example, OnFetchDataDelegate ends up calling HandleFetchingData on the
        // injected _onFetchDataDelegate object, with that object's own dependencies. There are 22
        // entries, one for each handler field.
        var externalDelegates = new ExternalDelegates
        {
            OnFetchPlaceholderDelegate = _onFetchPlaceholdersDelegate.HandleFetchingPlaceholders,
            OnFetchDataDelegate =_onFetchDataDelegate.HandleFetchingData,
            OnRenameLocalDelegate = _onRenameLocalDelegate.HandleLocalRename,
            OnDeleteLocalDelegate =_onDeleteLocalDelegate.HandleLocalDelete,
            OnLockOrUnlockFileDelegate = _onLockOrUnlockFileDelegate.HandleLockOrUnlock,
            OnShareStartSyncDelegate = _onShareStartSyncDelegate.HandleShareStartSync,
            OnVirtualFileStartSyncDelegate = _onVirtualFileStartSyncDelegate.HandleVirtualFileStartSync, 
            OnMoveLocalDelegate = _onMoveLocalDelegate.HandleLocalMove,
            OnFileCreateLocalDelegate =_onFileCreateLocalDelegate.HandleFileLocalCreating,
            OnFileUpdateDelegate = _onFileUploadDelegate.HandleFileUpdating,
            OnCreatePublicLinkDelegate =_onCreatePublicLinkDelegate.HandleCreatePublicLink,
            OnGetShareAndCompanyAssociationDelegat = _onGetShareAndCompanyAssociationDelegate.HandleGetShareAndCompanyAssociationDelegate,
            OnGetShareDelegate = _onGetShareDelegate.HandleGetShareDelegate,
            OnGetVirtualFileDelegate = _onGetVirtualFileDelegate.HandleGetVirtualFileDelegate,
            OnGetIsVirtualFileLockedDelegate = _onGetIsVirtualFileLockedDelegate.HandleIOnGetIsVirtualFileLockedDelegate,
            OnUpsertSessionLogEventDelegate = _onUpsertSessionLogEventDelegate.UpsertSessionLogEventDelegate,
            OnClearFileCacheDelegate = _onClearFileCacheDelegate.ClearFileCacheDelegate,
            OnDeleteSessionLogEventDelegate =_onDeleteSessionLogEventDelegate.DeleteSessionLogEvent,
            OnIsFileSyncStartedDelegate = _onIsFileSyncStartedDelegate.IsFileSyncStarted,
            OnDownloadCountDelegate = _onDownloadFolderDelegate.SendInformationForDownloadCount,
            OnFetchDataCancalationDelegate = _onFetchDataCancelationDelegate.HandleFetchDataCancelation,
            OnFetchDataSuccessfulDelegate = _onFetchDataSuccessfulDelegate.HandleFetchSucessfulData
        };
        
        // The object initializer finishes before this assignment, so the service never holds a
        // half-filled set. Any set assigned earlier is replaced.
        _externalDelegatesService.ExternalDelegates = externalDelegates;
    }
 }
