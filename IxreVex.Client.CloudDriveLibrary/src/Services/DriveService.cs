/*
 * Registers a local folder as a Windows cloud sync root, connects the provider's callbacks to it,
 * and undoes both on shutdown. RegisterAsync does nothing when a root with the configured
 * SyncRootId already exists. Otherwise it checks that the context is set and that the OS supports
 * sync roots, then prepares the folder and registers it through the retry service. Connect passes
 * the callbacks table to CfConnectSyncRoot and writes the resulting connection key into the shared
 * CloudDriveContext, where DisconnectSyncRoot and TerminateSyncProvider later read it.
 * UnregisterAsync disconnects, marks the provider terminated and unregisters, in that order,
 * logging errors instead of throwing.
 */
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using System.Runtime.InteropServices;
using Vanara.PInvoke;
using Windows.Security.Cryptography;
using Windows.Storage;
using Windows.Storage.Provider;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using static IxreVex.Client.CloudDriveLibrary.Services.ExternalDelegatesService;
using CldApi = Vanara.PInvoke.CldApi;
using HRESULT = Vanara.PInvoke.HRESULT;

namespace IxreVex.Client.CloudDriveLibrary.Services
{
	public class DriveService : IDriveService
	{
		private readonly IConfigService _configService;
		private readonly ICallbacksManager _callbacksManager;
		private readonly IRetryService _retryService;
		private readonly ILogger<DriveService> _logger;

		public DriveService(IConfigService configService, ICallbacksManager callbacksManager, IRetryService retryService, ILogger<DriveService> logger)
		{
			_configService = configService ?? throw new ArgumentNullException(nameof(configService));
			_callbacksManager = callbacksManager ?? throw new ArgumentNullException(nameof(callbacksManager));
			_retryService = retryService ?? throw new ArgumentNullException(nameof(retryService));
			_logger = logger;
		}

		/// <summary>
		/// Returns without error both when the root already exists and when the context is null.
		/// Only an unsupported OS throws, from CanRegister, and registration failures are rethrown
		/// from RegisterSyncRootAsync.
		/// </summary>
		public async Task RegisterAsync()
		{
			if (IsAlreadyRegistered())
			{
				_logger.LogInformation($"SyncRoot {_configService.SyncRootId} is already registered in DriveService, Skipping...");
				return;
			}

			if (!CanRegister())
			{
				return;
			}

			await RegisterSyncRootAsync();
		}
        public void Connect()
        {
            // The flags ask the platform to supply the full file path and the calling process
            // details in callback data. The key is written straight into the context field through
            // out, so the later disconnect and status calls rely on Connect having run first.
            var result = CldApi.CfConnectSyncRoot(
                _configService.CloudDriveContext.LocalRootFolder,
                _callbacksManager.CallbacksTable,
                IntPtr.Zero,
                CldApi.CF_CONNECT_FLAGS.CF_CONNECT_FLAG_REQUIRE_FULL_FILE_PATH
                | CldApi.CF_CONNECT_FLAGS.CF_CONNECT_FLAG_REQUIRE_PROCESS_INFO,
                out _configService.CloudDriveContext.ConnectionKey
                );

            // A failed HRESULT is only logged, so callers get no exception or return value to
            // detect it.
            if (result.Succeeded)
            {
                _logger.LogInformation("Connected with CfConnectSyncRoot() in DriveService");
            }
            else
            {
                _logger.LogError("Connection failed with CfConnectSyncRoot() in DriveService");
            }
         }

        /// <summary>
        /// Exceptions from every step end here and are logged, so the caller always sees the task
        /// complete. Failures inside UnregisterSyncRoot are already caught there and never reach
        /// these handlers.
        /// </summary>
        public async Task UnregisterAsync()
        {
            try
            {
                DisconnectSyncRoot();
                TerminateSyncProvider();
                await UnregisterSyncRoot();
            }
            catch (COMException ex)
            {
                _logger.LogError($"COMException during Unregister in DriveService: {ex.Message}", ex);
            }
            catch (Exception ex)
            {
                _logger.LogError($"Unexpected error during Unregister in DriveService: {ex.Message}", ex);
            }
        }

        private async Task RegisterSyncRootAsync()
        {
            try
            {
                // The folder is prepared before StorageFolder.GetFolderFromPathAsync resolves it,
                // since that call needs an existing path.
                FileSystemHelper.PrepareFolder(_configService.CloudDriveContext.LocalRootFolder);

                var folder = await StorageFolder.GetFolderFromPathAsync(_configService.CloudDriveContext.LocalRootFolder);

                var syncRootInfo = CreateSyncRootInfo(folder);

                // With the RetryService defaults, Register is tried up to five times with 500 ms
                // between attempts. After that, its last exception reaches the catch below and is
                // rethrown.
                await _retryService.ExecuteAsync(() =>
                {
                    StorageProviderSyncRootManager.Register(syncRootInfo);
                    return Task.CompletedTask;
                });

                //// Add a 1-sec delay here to allow the registration to complete.
                Thread.Sleep(1000);
                var storageProviderSyncRootInfos = StorageProviderSyncRootManager.GetCurrentSyncRoots();
                _logger.LogInformation($"Registered SyncRoot in DriveService {_configService.SyncRootId}.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error registering SyncRoot in DriveService: {ex.Message}");
                throw;
            }
        }

        private bool CanRegister()
        {
            if (_configService.CloudDriveContext == null)
            {
                _logger.LogError("Configuration context is null in DriveService registartion attempt");
                return false;
            }

            if (!StorageProviderSyncRootManager.IsSupported())
            {
                var exception = new NotSupportedException("SyncRoot registration is not supported on this OS.");
                _logger.LogCritical("The current OS does not support SyncRoot registration {DriveService}", exception);
                throw exception;
            }

            return true;
        }

        private bool IsAlreadyRegistered()
        {
            // Matches by exact Id equality against every sync root currently registered on the
            // system.
            return StorageProviderSyncRootManager.GetCurrentSyncRoots().Any(root => root.Id == _configService.SyncRootId);
        }

        private StorageProviderSyncRootInfo CreateSyncRootInfo(StorageFolder path)
        {
            // A custom Icon.ico under the app's local cache Skinning folder is used when present;
            // otherwise the system resource string below is used.
            var iconFilePath = Path.Combine(ApplicationData.Current.LocalCacheFolder.Path, "Skinning", "Icon.ico");
            var defaultIconPath = @"C:\WINDOWS\system32\imageres.dll,-1043";

            // Hydration is partial, with streaming and automatic dehydration allowed, and pinning
            // is enabled. The sync root's Context blob is the SyncRootId encoded as UTF-8 bytes.
            return new StorageProviderSyncRootInfo
            {
                Id = _configService.SyncRootId,
                AllowPinning = true,
                DisplayNameResource = _configService.CloudDriveContext.CloudDriveConfig.ProviderName,
                HardlinkPolicy = StorageProviderHardlinkPolicy.None,
                HydrationPolicy = StorageProviderHydrationPolicy.Partial,
                HydrationPolicyModifier = StorageProviderHydrationPolicyModifier.AutoDehydrationAllowed
                   | StorageProviderHydrationPolicyModifier.StreamingAllowed,
                InSyncPolicy = StorageProviderInSyncPolicy.FileCreationTime | StorageProviderInSyncPolicy.DirectoryCreationTime,
                Path = path,
                PopulationPolicy = StorageProviderPopulationPolicy.Full,
                ProtectionMode = StorageProviderProtectionMode.Unknown,
                ProviderId = _configService.CloudDriveContext.CloudDriveConfig.ProviderId,
                Version = _configService.CloudDriveContext.CloudDriveConfig.ProviderVersion,
                IconResource = File.Exists(iconFilePath) ? iconFilePath : defaultIconPath,
                ShowSiblingsAsGroup = false,
                RecycleBinUri = null,
                Context = CryptographicBuffer.ConvertStringToBinary(_configService.SyncRootId, BinaryStringEncoding.Utf8),
                StorageProviderItemPropertyDefinitions =
                {
                    new StorageProviderItemPropertyDefinition
                    {
                        DisplayNameResource = "Locked",
                        Id = 1006,
                    },
                    new StorageProviderItemPropertyDefinition
                    {
                        DisplayNameResource = "Description",
                        Id = 0,
                    }
                }
            };
        }

        private async Task UnregisterSyncRoot()
        {
            // Unregister runs on a thread-pool thread and its exceptions are logged inside the
            // lambda, so the awaited task completes normally even when unregistration fails.
            await Task.Run(() =>
            {
                try
                {
                    StorageProviderSyncRootManager.Unregister(_configService.SyncRootId);
                    _logger.LogWarning($"Unregistered SyncRoot in DriveService: {_configService.SyncRootId}");
                }
                catch (Exception ex)
                {
                    _logger.LogError($"Error during unregistration SyncRoot in DriveService: {_configService.SyncRootId}, message: {ex.Message}");
                }
            });
        }

        private void DisconnectSyncRoot()
        {
            // The HRESULT is logged but not checked, so a failed disconnect does not stop the
            // status update and unregistration that follow.
            HRESULT result = CldApi.CfDisconnectSyncRoot(_configService.CloudDriveContext.ConnectionKey);
            _logger.LogInformation($"DisconnectSyncRoot result in DriveService: {result}");
        }

        private void TerminateSyncProvider()
        {
            // Uses the key stored by Connect, and the returned result is discarded.
            CldApi.CfUpdateSyncProviderStatus(_configService.CloudDriveContext.ConnectionKey, CldApi.CF_SYNC_PROVIDER_STATUS.CF_PROVIDER_STATUS_TERMINATED);
            _logger.LogInformation($"Sync provider status set to 'Terminated' in DriveService");
        }
}
}
