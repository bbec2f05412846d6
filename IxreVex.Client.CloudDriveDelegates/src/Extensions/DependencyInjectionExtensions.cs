/*
 * Registers the cloud-drive delegate handlers with the dependency-injection container and adds a
 * startup step that creates the delegate mapper. The mapper is registered as a singleton and every
 * handler as transient, so each resolution of a handler builds a new instance with its own
 * dependencies. Once the provider is built, InitializeDelegateMapperService resolves the mapper at
 * that point instead of waiting for its first use.
 */
using Microsoft.Extensions.DependencyInjection;
using IxreVex.Client.CloudDriveDelegates.DelegateHandlers;
using IxreVex.Client.CloudDriveDelegates.Interfaces;
using IxreVex.Client.CloudDriveDelegates.Services;
using System;

namespace IxreVex.Client.CloudDriveDelegates.Extensions;

public static class DependencyInjectionExtensions
{
    /// <summary>
    /// Returns the same collection so calls can be chained. Calling it twice adds duplicate
    /// descriptors, and resolving a single service then gives the last registration.
    /// </summary>
    public static IServiceCollection AddCloudDriveDelegatesServices(this IServiceCollection services)
    {
        #region Delegate mapper
        // As a singleton, one mapper instance lives for the whole lifetime of the root provider.
        services.AddSingleton<IDelegatesMapperService, DelegatesMapperService>();

        #endregion

        #region Delegate handlers
        // Transient lifetime means a handler holds no state between calls.
        services.AddTransient<IOnFetchPlaceholdersDelegate, OnFetchPlaceholdersDelegate>();

        services.AddTransient<IOnFetchDataDelegate, OnFetchDataDelegate>();

        services.AddTransient<IOnRenameLocalDelegate, OnRenameLocalDelegate>();

        services.AddTransient<IOnDeleteLocalDelegate, OnDeleteLocalDelegate>();

        services.AddTransient<IOnMoveLocalDelegate, OnMoveLocalDelegate>();

        services.AddTransient<IOnFileCreateLocalDelegate, OnFileCreateLocalDelegate>();

        services.AddTransient<IOnFileUpdateDelegate, OnFileUpdateDelegate>();

        services.AddTransient<IOnLockOrUnlockFileDelegate, OnLockOrUnlockFileDelegate>();

        // These handlers are qualified with ShellDelegateHandlers rather than taken from the
        // DelegateHandlers namespace imported above.
        services.AddTransient<IOnShareStartSyncDelegate, ShellDelegateHandlers.OnShareStartSyncDelegate>();

        services.AddTransient<IOnVirtualFileStartSyncDelegate, ShellDelegateHandlers.OnVirtualFileStartSyncDelegate>();

        services.AddTransient<IOnCreatePublicLinkDelegate, ShellDelegateHandlers.OnCreatePublicLinkDelegate>();

        services.AddTransient<IOnGetShareAndCompanyAssociationDelegate, ShellDelegateHandlers.OnGetShareAndCompanyAssociationDelegate>();
        services.AddTransient<IOnGetShareDelegate, ShellDelegateHandlers.OnGetShareDelegate>();

        services.AddTransient<IOnGetVirtualFileDelegate, ShellDelegateHandlers.OnGetVirtualFileDelegate>();
        services.AddTransient<IOnGetIsVirtualFileLockedDelegate, ShellDelegateHandlers.OnGetIsVirtualFileLockedDelegate>();

        services.AddTransient<IOnUpsertSessionLogEventDelegate, OnUpsertSessionLogEventDelegate>();

        services.AddTransient<IOnClearFileCacheDelegate, OnClearFileCacheDelegate>();
        
        services.AddTransient<IOnDeleteSessionLogEventDelegate, OnDeleteSessionLogEventDelegate>();
        
        services.AddTransient<IOnIsFileSyncStartedDelegate, OnIsFileSyncStartedDelegate>();
        
        services.AddTransient<IOnDownloadCountDelegate, OnDownloadCountDelegate>();

        services.AddTransient<IOnFetchDataCancelationDelegate, OnFetchDataCancelationDelegate>();

        services.AddTransient<IOnFetchDataSuccessfulDelegate, OnFetchDataSuccessfulDelegate>();
        
        #endregion

        return services;
    }

    /// <summary>
    /// GetService returns null instead of throwing when the service is not registered. Exceptions
    /// thrown while building the mapper reach the catch, which rethrows them unchanged.
    /// </summary>
    public static IServiceProvider InitializeDelegateMapperService(this IServiceProvider provider)
    {
        try
        {
            //This wiil initialize the singleton instance of service
            //and then call the constructor inside the class
            _ = provider.GetService<IDelegatesMapperService>();
        }
        catch (Exception)
        {
            throw;
        }
        // Returns the provider so startup calls can be chained.
        return provider;
    }
}
