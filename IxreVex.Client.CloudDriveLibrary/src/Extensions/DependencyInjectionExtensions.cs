/*
 * Registers the library in a ServiceCollection. Shared state is held in singletons (configuration,
 * host delegates, drive, callbacks manager, the file, folder and download queues, and the shell
 * service), so every consumer gets the same instance. Each callback and each queue task handler is
 * transient, so every resolution builds a new object. Shell class objects are added through the
 * common class-object helper.
 */
using Microsoft.Extensions.DependencyInjection;
using IxreVex.Client.CloudDriveLibrary.Callbacks;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks;
using IxreVex.Client.CloudDriveLibrary.Services;
using IxreVex.Client.Common.Extensions;

namespace IxreVex.Client.CloudDriveLibrary.Extensions;

public static class DependencyInjectionExtensions
{
    /// <summary>
    /// Takes and returns the concrete ServiceCollection so calls can be chained, which means a
    /// caller holding only IServiceCollection cannot use it.
    /// </summary>
    public static ServiceCollection AddCloudDriveLibraryServices(this ServiceCollection services)
    {
        services.AddSingleton<IConfigService, ConfigService>();
        services.AddSingleton<IExternalDelegatesService, ExternalDelegatesService>();
        services.AddSingleton<IDriveService, DriveService>();
        services.AddSingleton<ICallbacksManager, CallbacksManager>();
        services.AddSingleton<IFileOperationsQueueService, FileOperationsQueueService>();
        services.AddSingleton<IFolderOperationsQueueService, FolderOperationsQueueService>();
        services.AddSingleton<IDownloadQueueService, DownloadQueueService>();

        services.AddTransient<ICallbackFetchPlaceholders, CallbackFetchPlaceholders>();

        services.AddTransient<ICallbackFetchData, CallbackFetchData>();
        // Queue handlers are keyed by IQueueTaskHandler of the callback type they process, so each
        // queue resolves its handler from the item type.
        services.AddTransient<IQueueTaskHandler<CallbackFetchData>, CallbackFetchDataHandler>();

        services.AddTransient<ICallbackRenameOrMove, CallbackRenameOrMove>();

        services.AddTransient<ICallbackFileCreate, CallbackFileCreate>();
        services.AddTransient<IQueueTaskHandler<CallbackFileCreate>, CallbackFileCreateHandler>();

        services.AddTransient<ICallbackDelete, CallbackDelete>();

        services.AddTransient<ICallbackFileUpdate, CallbackFileUpdate>();
        services.AddTransient<IQueueTaskHandler<CallbackFileUpdate>, CallbackFileUpdateHandler>();

        services.AddTransient<ICallbackFolderCreate, CallbackFolderCreate>();
        services.AddTransient<IQueueTaskHandler<CallbackFolderCreate>, CallbackFolderCreateHandler>();

        // PlaceholderUpdateHandler is both the key's type argument and the implementation.
        services.AddTransient<IQueueTaskHandler<PlaceholderUpdateHandler>, PlaceholderUpdateHandler>();

        services.AddTransient<IWatcherService, WatcherService>();
        services.AddTransient<IRetryService, RetryService>();

        // Called as a static method; its return value is ignored because it adds to this same
        // collection.
        ServiceCollectionExtensions.AddCommonClassObjects(services);

        services.AddSingleton<IShellService, ShellService>();

        return services;
    }
}
