/*
 * Runs the lifecycle of a cloud-files drive and turns local files into placeholders. Construction
 * builds a CloudDriveConfig from application configuration and gives it to the config service.
 * StartDriveAsync then makes the local root's parent folder visible, registers the shell
 * integration and the drive, connects, and starts the watchers. StopDriveAsync revokes the shell
 * registration using the cookies saved at start, stops the watchers and unregisters the drive. The
 * two SyncPlaceholder overloads pass placeholder conversion, and optionally identity assignment,
 * to the retry service and log failures instead of rethrowing them.
 */
using IxreVex.Client.CloudDriveManage.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Models.DTOs;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Common.Services;

namespace IxreVex.Client.CloudDriveManage.Managers
{
    public class CloudDriveManager : ICloudDriveManager
    {
        private readonly IConfigService _configService;
        private readonly IDriveService _driveService;
        private readonly IConfiguration _configuration;
        private readonly IWatcherService _watcherService;
        private readonly IShellService _shellService;
        private readonly IRetryService _retryService;
        private readonly ILogger<CloudDriveManager> _logger;
        /// <summary>
        /// Set by StartDriveAsync from the shell registration and passed back unchanged to Revoke
        /// in StopDriveAsync; it stays null if start never ran.
        /// </summary>
        private IReadOnlyList<uint> _cookies;
        /// <summary>
        /// The subfolder "s" of the local user application folder, which GetConfiguration reports
        /// as LocalDataPath.
        /// </summary>
        private readonly string _rootPath;
        /// <summary>
        /// Field initializers run before the constructor body, so this already holds a value when
        /// the constructor calls GetConfiguration.
        /// </summary>
        private readonly string _providerName = SkinningService.LoadConfig().ProductName;
        public CloudDriveManager(
            IConfigService configService,
            IDriveService driveService,
            IConfiguration configuration,
            IWatcherService watcherService,
            IShellService shellService,
            IRetryService retryService,
            ILogger<CloudDriveManager> logger)
        {
            _configService = configService ?? throw new ArgumentNullException(nameof(configService));
            _driveService = driveService ?? throw new ArgumentNullException(nameof(driveService));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _watcherService = watcherService ?? throw new ArgumentNullException(nameof(watcherService));
            _shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));
            _retryService = retryService ?? throw new ArgumentNullException(nameof(retryService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));


            // Must be assigned before the GetConfiguration call below, which copies it into the
            // config; moving this line after that call would leave LocalDataPath null.
            _rootPath = Path.Combine(FilePaths.GetLocalUserApplicatonFolderPath(), "s");
            var cloudDriveConfig = GetConfiguration();
            // The config service gets its configuration here, so it is set before any start call
            // reads its CloudDriveContext.
            _configService.Initialize(cloudDriveConfig);
        }

        /// <summary>
        /// Start CFAPI Drive Registering and start watchers
        /// </summary>
        public async Task StartDriveAsync()
        {
            ShowRootFolder();
            _cookies = _shellService.Register();
            // The drive is registered before Connect is called, and the watchers start only after
            // the drive is connected.
            await _driveService.RegisterAsync();
            _driveService.Connect();
            _watcherService.Initialize();
        }

        private void ShowRootFolder()
        {
            // Any exception here is swallowed, so failing to unhide the folder never stops
            // StartDriveAsync.
            try
            {
                // Acts on the parent of the local root, not on the root itself: for a root of
                // C:\A\B, the attributes of C:\A change. A drive root has no parent, so the result
                // is null and nothing is changed.
                var parentFolderPath = new DirectoryInfo(_configService.CloudDriveContext.LocalRootFolder)?.Parent?.FullName;

                if (!string.IsNullOrEmpty(parentFolderPath))
                {
                    // Only the two flags are cleared and every other attribute is kept:
                    // Directory|Hidden|System becomes Directory.
                    var directoryInfo = new DirectoryInfo(parentFolderPath);
                    // Take hidden and system flags off
                    directoryInfo.Attributes &= ~(System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unregister CFAPI Drive and stop watchers
        /// </summary>
        public async Task StopDriveAsync()
        {
            // The shell registration is revoked first, then the watchers stop before the drive is
            // unregistered.
            _shellService.Revoke(_cookies);
            _watcherService.Stop();
            await _driveService.UnregisterAsync();
        }

        public async Task SyncPlaceholder(string fullpath)
        {
            // A null or empty path returns at once, with nothing logged.
            if (string.IsNullOrEmpty(fullpath))
            {
                return;
            }

            try
            {
                // If creating the state throws, the outer catch logs it and the finally block is
                // never reached.
                ExtendedPlaceholderState localPlaceholder = new ExtendedPlaceholderState(fullpath);

                try
                {
                    // Conversion is passed to the retry service as a single delegate; its bool
                    // result goes back to the retry service and is not checked here.
                    await _retryService.ExecuteAsync(async () =>
                    {
                        return localPlaceholder.ConvertToPlaceholder(true, _logger);
                    });
                }
                finally
                {
                    // The state is disposed whether or not the retry call throws; any exception
                    // then reaches the outer catch.
                    localPlaceholder?.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged and nothing is rethrown, so a caller sees a failed
                // sync the same way as a successful one.
                _logger.LogError("CloudDriveManager: Error happened while syncing placeholder on path \"{Path}\". Message: {Message}", fullpath, ex.Message);
            }

        }

        public async Task SyncPlaceholder(string fullpath, string virtualFileId)
        {
            if (string.IsNullOrEmpty(fullpath))
            {
                return;
            }

            try
            {
                ExtendedPlaceholderState localPlaceholder = new ExtendedPlaceholderState(fullpath);

                try
                {
                    // Conversion and the identity update run in one delegate, so any repeat the
                    // retry service makes starts again from conversion.
                    await _retryService.ExecuteAsync(async () =>
                    {
                        var converted = localPlaceholder.ConvertToPlaceholder(true, _logger);
                        // When conversion returns false, the identity is not touched.
                        if (converted)
                        {
                            // The state is reloaded before and after the identity update, so the
                            // object is refreshed from the file around that change.
                            localPlaceholder.Reload();
                            localPlaceholder.UpdatePlaceholderIdentity(virtualFileId, _logger, false);
                            localPlaceholder.Reload();
                        }
                    });

                }
                finally
                {
                    localPlaceholder?.Dispose();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CloudDriveManager: Error happened while syncing placeholder on path \"{Path}\" and id \"{VirtualFileId}\". Message: {Message}", fullpath, virtualFileId, ex.Message);
            }

        }

        /// <summary>
        /// Get cloud drive configuration
        /// </summary>
        public CloudDriveConfig GetConfiguration()
        {
            // A missing AssemblyInfo:Guid key becomes an empty string, which Guid.Parse rejects
            // with a FormatException; because the constructor calls this method, construction then
            // fails too.
            var providerId = Guid.Parse(_configuration["AssemblyInfo:Guid"] ?? "");
            // Only the version has a fallback, 1.0.0.0.
            var providerVersion = _configuration["AssemblyInfo:Version"] ?? "1.0.0.0";

            return new CloudDriveConfig
            {
                ProviderId = providerId,
                ProviderName = _providerName,
                ProviderVersion = providerVersion,
                LocalDataPath = _rootPath
            };
        }
    }
}
