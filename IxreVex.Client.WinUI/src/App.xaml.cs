/*
 * Sets up and runs the WinUI desktop client. The constructor builds configuration from
 * appsettings.json plus runtime values, builds one service provider and hands it to Ioc.Default,
 * applies the UI language, and creates the tray monitor window. OnLaunched keeps a single primary
 * instance through the "main" AppInstance key. That instance builds the root window and tray icon,
 * starts background services, and handles later protocol and toast activations, including ones
 * redirected from other launches. Static fields hold the shared windows and tray icon, which event
 * handlers rebuild or dispose when the language changes or the window closes.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Prism.Events;
using IxreVex.Client.ApiClient.Helpers;
using IxreVex.Client.ApiClient.Interfaces;
using IxreVex.Client.ApiClient.Services;
using IxreVex.Client.Common.Configuration;
using IxreVex.Client.Common.Extensions;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Common.Interfaces;
using IxreVex.Client.Common.Models.DTOs.Skinning;
using IxreVex.Client.CloudDriveDelegates.Extensions;
using IxreVex.Client.Common.Models.Toasts;
using IxreVex.Client.Common.Services;
using IxreVex.Client.Core;
using IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers.Handlers;
using IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers.Interfaces;
using IxreVex.Client.Core.Controls.Queries.Registry;
using IxreVex.Client.Core.Services;
using IxreVex.Client.Data.DataContext;
using IxreVex.Client.Domain.Interfaces;
using IxreVex.Client.Domain.Repositories;
using IxreVex.Client.HubClient.Interfaces;
using IxreVex.Client.HubClient.Services;
using IxreVex.Client.HubClientHandler.Interfaces;
using IxreVex.Client.HubClientHandler.Services;
using IxreVex.Client.Infrastructure.Helpers;
using IxreVex.Client.Infrastructure.Interfaces;
using IxreVex.Client.Infrastructure.Services;
using IxreVex.Client.WinUI.Events;
using IxreVex.Client.WinUI.Helpers;
using IxreVex.Client.WinUI.Interfaces;
using IxreVex.Client.WinUI.Services;
using IxreVex.Client.WinUI.Views;
using IxreVex.Client.WinUI.Views.Windows;
using IxreVex.Client.WinUI.ViewModels;
using IxreVex.Client.WinUI.ViewModels.LeftOrientedElements;
using IxreVex.Client.WinUI.ViewModels.RightOrientedElements;
using Serilog.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Resources.Core;
using Windows.Storage;
using Windows.System.Profile;
using WinUIEx;
using WinRT.Interop;
using Microsoft.Windows.AppLifecycle;
using IdentityModel.OidcClient.Browser;
using IxreVex.Client.Core.Extensions;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace IxreVex.Client.WinUI
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    public partial class App : Microsoft.UI.Xaml.Application
    {
        /// <summary>
        /// The provider built in the constructor; Ioc.Default is given this same instance, so both
        /// lookups resolve the same singletons.
        /// </summary>
        private IServiceProvider _serviceProvider;
        /// <summary>
        /// One shared root window for the process; the getter-only property always returns the same
        /// instance.
        /// </summary>
        public static Window RootWindow { get; } = new RootWindow();
        /// <summary>
        /// Stays null until OnLaunched assigns the frame that hosts ShellView.
        /// </summary>
        public static Frame RootFrame;

        private static MonitorWindow _monitorWindow;
        /// <summary>
        /// Raised with a null sender each time MonitorWindow is assigned, both in the constructor
        /// and when OpenMonitorWindow recreates the window.
        /// </summary>
        public static event EventHandler MonitorWindowInitialized;

        public static MonitorWindow MonitorWindow
        {
            get => _monitorWindow;
            // Assignment goes through this setter so subscribers learn of each new window right
            // after the field changes.
            private set
            {
                _monitorWindow = value;
                MonitorWindowInitialized?.Invoke(null, EventArgs.Empty);
            }
        }

        public static Microsoft.UI.Xaml.UIElement AppTitlebar { get; set; }
        /// <summary>
        /// Created in CreateNotifyIcon and disposed in DeleteNotifyIcon; the language-change and
        /// window-close handlers reuse this field.
        /// </summary>
        public static NotifyIcon NotifyIcon;

        private readonly ILogger<App> _logger;

        public App()
        {
            // appsettings.json is required, so Build throws if the file is missing. reloadOnChange
            // re-reads it when it is edited.
            var configurationBuilder = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true);

            // Added after the JSON source, so these keys override any JSON value with the same
            // name; LocalState:Path later binds into the LocalState options.
            configurationBuilder.AddInMemoryCollection(new Dictionary<string, string>
            {
                ["AssemblyInfo:Guid"] = AssemblyHelper.GetAssemblyGUID(),
                ["AssemblyInfo:Version"] = AssemblyHelper.GetProductVersion(),
                ["LocalState:Path"] = ApplicationData.Current.LocalFolder.Path
            });
            var configuration = configurationBuilder.Build();
            var serviceCollection = BuildServiceCollection(configuration);
            this._serviceProvider = serviceCollection.BuildServiceProvider();

            // Ioc.Default accepts a provider only once and throws if configured again, so this
            // runs once per App instance.
            Ioc.Default.ConfigureServices(this._serviceProvider);

            _logger = _serviceProvider.GetRequiredService<ILogger<App>>();

            var pv = Windows.ApplicationModel.Package.Current.Id.Version;
            _logger.LogInformation(
                "[VERSION] App started — version {Version}, package {Package}",
                $"{pv.Major}.{pv.Minor}.{pv.Build}.{pv.Revision}",
                Windows.ApplicationModel.Package.Current.Id.FullName);
            
            var tag = Windows.Globalization.ApplicationLanguages.PrimaryLanguageOverride;
            _logger.LogInformation("Language from OS is {tag}", tag);

            // An empty override falls back to the user's first preferred language, and to "en-US"
            // if that list is empty.
            if (string.IsNullOrEmpty(tag))
            {
                // If not available use the first one in user's languages.
                tag = Windows.Globalization.ApplicationLanguages.Languages.FirstOrDefault() ?? "en-US";
                _logger.LogInformation("First language from OS is {tag}", tag);
            }

            // A tag such as "cs-CZ" becomes "cs" before it reaches the localization service.
            var language = GetTwoLetterLang(tag);
            _logger.LogInformation("Language after two letter lang is {language}", language);

            this._serviceProvider.GetRequiredService<ILocalizationService>().SetLanguage(language);
            _logger.LogInformation("Localization has applied");

            // A failure here is logged as critical and startup continues without the delegate
            // mapper.
            try
            {
                this._serviceProvider.InitializeDelegateMapperService();
            }
            catch (Exception ex)
            {
                _logger.LogCritical($"Error occured while delegates mapper initialization. Error: {ex.Message}", ex);
            }

            // The XAML resources load before the notification handlers are wired and before
            // MonitorWindow is built.
            this.InitializeComponent();
            RegisterForNotificationEvents();

            // Goes through the setter, so MonitorWindowInitialized fires during construction.
            MonitorWindow = new MonitorWindow();
        }
        /// <summary>
        /// Registers every service as a single shared instance, so each one keeps its state for the
        /// app's lifetime.
        /// </summary>
        private static void AddSingletons(IServiceCollection services)
        {
            services.AddSingleton<IEventAggregator, EventAggregator>();
            services.AddSingleton<IPageService, PageService>();
            services.AddSingleton<IThemeSelectorService, ThemeSelectorService>();
            services.AddSingleton<INavigationService, NavigationService>();

            services.AddSingleton<IAuthenticationService, AuthenticationService>();
            services.AddSingleton<IWindowsCredentialService, WindowsCredentialService>();
            services.AddSingleton<IBrowser, SystemBrowser>();
            services.AddSingleton<IWindowsProcessHandlerService, WindowsProcessHandlerService>();
            services.AddSingleton<IFileService, FileService>();
            services.AddSingleton<ILocalSettingsService, LocalSettingsService>();
            services.AddSingleton<ILocalizationService, LocalizationService>();

            services.AddSingleton<ISystemTrayService, SystemTrayService>();
            services.AddSingleton<INotificationHandleService, NotificationHandleService>();
            services.AddSingleton<INotificationMappingService, NotificationMappingService>();
            services.AddSingleton<INotificationService, NotificationService>();

            services.AddSingleton<IEncodedFileService, EncodedFileService>();

            services.AddSingleton<IAppSettingsService, AppSettingsService>();
            services.AddSingleton<IZipFileService, ZipFileService>();

            services.AddSingleton<IDialogWindowService, DialogWindowService>();
            services.AddSingleton<IThemeSelectorService, ThemeSelectorService>();

            services.AddSingleton<IDriveNameHandleService, DriveNameHandleService>();
            services.AddSingleton<IFileMessagesDisabledHandleService, FileMessagesDisabledHandleService>();
            services.AddSingleton<IKeepPeriodHandleService, KeepPeriodHandleService>();
            services.AddSingleton<IPinSysTrayHandleService, PinSysTrayHandleService>();
            services.AddSingleton<IRegistryService, RegistryService>();

            services.AddSingleton<IShareAccessService, ShareAccessService>();
            services.AddSingleton<IFileAccessService, FileAccessService>();
            services.AddSingleton<ILockOrUnlockService, LockOrUnlockService>();
            services.AddSingleton<IClientGatewayService, ClientGatewayService>();
            services.AddSingleton<IFileCacheService, FileCacheService>();

            services.AddSingleton<IHubClient, SignalRClient>();
            services.AddSingleton<IHubClientHandler, SignalRClientHandler>();

            services.AddSingleton<IInternetConnectionMonitorService, InternetConnectionMonitorService>();
            services.AddSingleton<IHubConnectionMonitorService, HubConnectionMonitorService>();

            services.AddSingleton<ISyncSchedulerService, SyncSchedulerService>();
            services.AddSingleton<ICleanupSchedulerService, CleanupSchedulerService>();
            services.AddSingleton<IExecuteCommandRequestSchedulerService, ExecuteCommandRequestSchedulerService>();
            services.AddSingleton<IxreVex.Client.Core.Interfaces.INotificationHandlerService, NotificationHandlerService>();
            services.AddSingleton<ILanguageLabelService, LanguageLabelService>();
            services.AddSingleton<IConflictFileService, ConflictFileService>();

            services.AddSingleton<ICheckAuthorizationSchedulerService, CheckAuthorizationSchedulerService>();
            services.AddSingleton<ILocalScanningForUploadFilesAndFoldersBackgroundService, LocalScanningForUploadFilesAndFoldersBackgroundService>();
            services.AddSingleton<ILocalScanningCompletionNotifier, LocalScanningCompletionNotifier>();
            services.AddSingleton<IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers.Interfaces.ICommandHandlerFactory, IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers.CommandHandlerFactory>();
            // Four ICommandRequestHandler registrations: resolving
            // IEnumerable<ICommandRequestHandler> yields all four in this order, while resolving a
            // single one yields the last, Move.
            services.AddSingleton<IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers.Interfaces.ICommandRequestHandler, IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers.Handlers.DeleteCommandRequestHandler>();
            services.AddSingleton<IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers.Interfaces.ICommandRequestHandler, IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers.Handlers.UploadCommandRequestHandler>();
            services.AddSingleton<IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers.Interfaces.ICommandRequestHandler, IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers.Handlers.RenameCommandRequestHandler>();
            services.AddSingleton<IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers.Interfaces.ICommandRequestHandler, IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers.Handlers.MoveCommandRequestHandler>();
            services.AddSingleton<IStorageUsageService, StorageUsageService>();
            services.AddSingleton<DomainBlocklist>();
        }

        /// <summary>
        /// Only the pipeline behaviors, AcrValuesBuilder, DeviceIdHelper and the HTTP client
        /// factory are transient here; the repositories below are singletons.
        /// </summary>
        private static void AddTransients(IServiceCollection services)
        {
            // Open generic behaviors wrap every MediatR request, and their registration order sets
            // how they nest around the handler.
            services.AddTransient(typeof(IPipelineBehavior<,>), typeof(ValidationBehavior<,>));
            services.AddTransient(typeof(IPipelineBehavior<,>), typeof(ErrorHandlingBehavior<,>));

            services.AddTransient<IAcrValuesBuilder, AcrValuesBuilder>();

            services.AddTransient<DeviceIdHelper>();

            services.AddTransient<ICustomHttpClientFactory, CustomHttpClientFactory>();

            services.AddSingleton<IShareRepository, ShareRepository>();
            services.AddSingleton<IVirtualFileRepository, VirtualFileRepository>();
            services.AddSingleton<ISessionEventRepository, SessionEventRepository>();
            services.AddSingleton<ICompanyRepository, CompanyRepository>();
            services.AddSingleton<IUserRepository, UserRepository>();
            services.AddSingleton<ICommandRequestRepository, CommandRequestRepository>();
            services.AddSingleton<ISettingsRepository, SettingsRepository>();

            services.AddSingleton<IDbRepository, DbRepository>();
        }

        /// <summary>
        /// View models are singletons, so a page reached again gets the same instance and its
        /// earlier state.
        /// </summary>
        private static void AddViewModels(IServiceCollection services)
        {
            services.AddSingleton<SplashViewModel>();
            services.AddSingleton<ShellViewModel>();
            services.AddSingleton<LoginViewModel>();
            services.AddSingleton<MainViewModel>();
            services.AddSingleton<TabsViewModel>();
            services.AddSingleton<ShareListViewModel>();
            services.AddSingleton<ProfileViewModel>();
            services.AddSingleton<SessionLogViewModel>();
            services.AddSingleton<SettingsViewModel>();
            services.AddSingleton<FailedFilesViewModel>();
            services.AddSingleton<StorageViewModel>();
            services.AddSingleton<AboutViewModel>();
            services.AddSingleton<PublicLinkViewModel>();
            services.AddSingleton<FileConflictViewModel>();
            services.AddSingleton<MonitorViewModel>();

            // Two distinct FooterViewModel types share a simple name, so each is registered by its
            // full namespace.
            services.AddSingleton<IxreVex.Client.WinUI.ViewModels.LeftOrientedElements.FooterViewModel>();
            services.AddSingleton<IxreVex.Client.WinUI.ViewModels.RightOrientedElements.FooterViewModel>();
        }

        /// <summary>
        /// Rewrites the file paths of nested Serilog sub-loggers so they point under the user's
        /// Logs folder, then registers Serilog from the changed configuration.
        /// </summary>
        private void AddLoggerService(ServiceCollection services, IConfiguration configuration)
        {
            // Keeps the WriteTo entries whose Name contains "logger" in any case, and reads the
            // path of the first sink inside each one's configureLogger. GetRequiredSection throws
            // if any of these sections is missing.
            var sinks = configuration.GetRequiredSection("Serilog").GetRequiredSection("WriteTo").GetChildren().Where(sink => sink["Name"]?.ToLowerInvariant().Contains("logger") ?? false).Select(logger => logger.GetRequiredSection("Args:configureLogger:WriteTo")?.GetRequiredSection("0:Args:path")).Where(path => path != null).ToList();

            var path = Path.Combine(FilePaths.GetLocalUserApplicatonFolderPath(), "Logs");

            foreach (var x in sinks)
            {
                // Path.Combine turns a relative value such as "app-.log" into "<local
                // folder>\Logs\app-.log". An already rooted value is returned unchanged.
                var property = Path.Combine(path, x.Value);
                // Writes the new path back under the same configuration key. AddSeriLogger then
                // reads it, so this loop must finish first.
                configuration[x.Path] = property;
            }

            services.AddSeriLogger(configuration, false);
        }

        /// <summary>
        /// Binds option types to configuration sections. The LocalState section includes the Path
        /// entry added in memory by the constructor.
        /// </summary>
        private static void AddConfigurations(IServiceCollection services, IConfiguration configuration)
        {
            services.Configure<Language>(configuration.GetSection("Language"));
            services.Configure<LocalCache>(configuration.GetSection("LocalCache"));
            services.Configure<AppSettingsFile>(configuration.GetSection("AppSettingsFile"));
            services.Configure<RegistrySettings>(configuration.GetSection("Registry"));
            services.Configure<LocalState>(configuration.GetSection("LocalState"));
            services.Configure<LogFilesFolder>(configuration.GetSection("LogFilesFolder"));
        }

        /// <summary>
        /// Decides whether to start hidden, keeps one primary instance, and builds the window and
        /// tray icon before starting background services.
        /// </summary>
        protected override async void OnLaunched(LaunchActivatedEventArgs args)
        {
            // Check if app was started with --tray argument (auto-started with Windows)
            bool startHidden = false;
            // On Windows 11 a hidden start depends on the "--tray" argument. On older systems it
            // follows the stored automatic-start setting from GetAutomaticStartQuery.
            if (IsWindows11())
            {
                var cmdArgs = Environment.GetCommandLineArgs();
                startHidden = cmdArgs.Contains("--tray");
            }
            else
            {
                startHidden = await Ioc.Default.GetService<IMediator>().Send(new GetAutomaticStartQuery());
            }

            // The first process to register the "main" key becomes the current instance, and later
            // launches find it already held.
            var keyInstance = Microsoft.Windows.AppLifecycle.AppInstance.FindOrRegisterForKey("main");
            // Awaited so the Skinning folder exists in the local cache before
            // SkinningService.LoadConfig runs.
            await EnsureSkinningFolderAsync();
            var skinning = SkinningService.LoadConfig();

            if (keyInstance.IsCurrent)
            {
                // Activated is raised here for activations redirected from secondary launches.
                keyInstance.Activated += OnActivated;
                CreateNotifyIcon();

                // Assigns RootFrame and the window content in one step, and ShellView becomes the
                // first page.
                RootWindow.Content = RootFrame = new Frame();
                RootWindow.Title = skinning.ProductName;
                RootWindow.ExtendsContentIntoTitleBar = true;
                RootWindow.Closed += WindowClosed;
                RootFrame.Navigate(typeof(ShellView));
                // A hidden start leaves the window inactive, so only the tray icon shows until the
                // user opens it.
                if (!startHidden)
                {
                    RootWindow.Activate();
                }

                // Runs whether or not the window is shown, so services start for hidden launches
                // too.
                await InitializeStartupServicesAsync();
            }
            else
            {
                // A secondary launch passes its activation, such as a protocol URI or toast click,
                // to the primary instance, then ends its own process.
                var activationArgs = Microsoft.Windows.AppLifecycle.AppInstance.GetCurrent().GetActivatedEventArgs();
                await keyInstance.RedirectActivationToAsync(activationArgs);
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Loads stored settings first, then starts the hub handler, connection monitors and
        /// schedulers. Because of ConfigureAwait(false), work after the first await may run off the
        /// UI thread.
        /// </summary>
        private async Task InitializeStartupServicesAsync()
        {
            await Ioc.Default.GetService<IThemeSelectorService>().InitializeAsync().ConfigureAwait(false);
            await Ioc.Default.GetService<IDriveNameHandleService>().InitializeDriveNameAsync().ConfigureAwait(false);
            await Ioc.Default.GetService<IFileMessagesDisabledHandleService>().InitializeFileMessagesDisabledAsync().ConfigureAwait(false);
            await Ioc.Default.GetService<IKeepPeriodHandleService>().InitializeKeepPeriodAsync().ConfigureAwait(false);
            await Ioc.Default.GetService<IPinSysTrayHandleService>().InitializeSysTrayPinnedAsync().ConfigureAwait(false);

            // These calls are synchronous and run only after all five settings have been
            // initialized.
            Ioc.Default.GetService<IHubClientHandler>().Initialize();
            Ioc.Default.GetService<IInternetConnectionMonitorService>().Start();
            Ioc.Default.GetService<IHubConnectionMonitorService>().Start();
            Ioc.Default.GetService<ISyncSchedulerService>().Start();

            Ioc.Default.GetService<ICheckAuthorizationSchedulerService>().Start();
        }

        /// <summary>
        /// A protocol activation carries the sign-in response to SystemBrowser. A toast activation
        /// opens the monitor window. Other kinds are ignored.
        /// </summary>
        private void OnActivated(object sender, AppActivationArguments args)
        {
            ExtendedActivationKind kind = args.Kind;

            if (kind == ExtendedActivationKind.Protocol &&
                args.Data is Windows.ApplicationModel.Activation.ProtocolActivatedEventArgs eventArgs)
            {
                var uri = eventArgs.Uri;
                // GetLeftPart(UriPartial.Path) keeps only the scheme, authority and path, so the
                // query and fragment are not written to the log.
                _logger.LogInformation("Authorization Response: " + uri.GetLeftPart(UriPartial.Path));
                SystemBrowser.ProcessResponse(uri);
            }
            else if (kind == ExtendedActivationKind.ToastNotification)
            {
                _logger.LogInformation("Openinig SysTray Window from notification invoke");
                // Window work is queued on the root window's dispatcher. TryEnqueue returns false
                // if it could not be queued, and that result is logged.
                var result = RootWindow.DispatcherQueue.TryEnqueue(() =>
                {
                    OpenMonitorWindow();
                });
                _logger.LogInformation($"Result of SysTray Window open {result}");
            }
        }


        /// <summary>
        /// Each desktop notification is routed to the on-screen handler, and a language change
        /// rebuilds the tray UI.
        /// </summary>
        private void RegisterForNotificationEvents()
        {
            var notificationService = _serviceProvider.GetRequiredService<INotificationService>();
            var notificationHandleService = _serviceProvider.GetRequiredService<INotificationHandleService>();
            var localizationService = _serviceProvider.GetRequiredService<ILocalizationService>();

            notificationService.NotificationFiredEvent += notificationHandleService.ShowNotificationOnDesktop;
            localizationService.LanguageChanged += ChangeSysTrayLanguage;
        }

        /// <summary>
        /// Rebuilds the tray icon so its context menu is created again in the new language, then
        /// reloads the monitor window if one exists.
        /// </summary>
        private void ChangeSysTrayLanguage(object sender, EventArgs e)
        {
            DeleteNotifyIcon();
            CreateNotifyIcon();
            MonitorWindow?.ReloadContent();
        }

        /// <summary>
        /// Closing the root window hides and disposes the tray icon, then ends the process with
        /// exit code 0.
        /// </summary>
        private void WindowClosed(object sender, WindowEventArgs args)
        {
            DeleteNotifyIcon();

            Environment.Exit(0);
        }

        /// <summary>
        /// Only a left click opens the monitor window, and other buttons return without action.
        /// </summary>
        private void NotifyIconClicked(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            OpenMonitorWindow();
        }

        /// <summary>
        /// The service builds the icon and sets up its context menu.
        /// </summary>
        private void CreateNotifyIcon()
        {
            var systemTrayService = Ioc.Default.GetService<ISystemTrayService>();

            NotifyIcon = systemTrayService.CreateNotifyIcon();
            // The field is passed by ref so the service may replace the instance. The click
            // handler is attached afterwards, so it lands on the final icon.
            systemTrayService.ConfigureContextMenu(ref NotifyIcon);

            NotifyIcon.MouseClick += new MouseEventHandler(NotifyIconClicked);
        }

        /// <summary>
        /// Creates the monitor window if none exists, which raises MonitorWindowInitialized through
        /// the setter, and then shows it.
        /// </summary>
        private void OpenMonitorWindow()
        {
            if (MonitorWindow == null)
            {
                MonitorWindow = new MonitorWindow();
            }

            MonitorWindow?.AppWindow?.Show();
        }

        /// <summary>
        /// Called before each recreation and on close, so each new icon replaces the previous one.
        /// </summary>
        private void DeleteNotifyIcon()
        {
            NotifyIcon.Visible = false;
            NotifyIcon?.Dispose();
        }

        /// <summary>
        /// Copies the packaged Skinning folder into LocalCacheFolder only when no Skinning folder
        /// exists there. An existing copy is left as is.
        /// </summary>
        private async Task EnsureSkinningFolderAsync()
        {
            var localCacheFolder = ApplicationData.Current.LocalCacheFolder;
            var targetSkinningPath = Path.Combine(localCacheFolder.Path, "Skinning");

            if (Directory.Exists(targetSkinningPath))
                return;

            var installationFolder = Package.Current.InstalledLocation;
            var sourceFolder = await installationFolder.GetFolderAsync("Skinning");
            await CopyFolderAsync(sourceFolder, localCacheFolder);
        }

        /// <summary>
        /// Recreates source under destination with the same name, replacing any existing folder,
        /// then copies files and recurses into subfolders depth-first.
        /// </summary>
        private async Task CopyFolderAsync(StorageFolder source, StorageFolder destination)
        {
            var destSubFolder = await destination.CreateFolderAsync(source.Name, CreationCollisionOption.ReplaceExisting);

            foreach (var item in await source.GetItemsAsync())
            {
                if (item is StorageFolder subFolder)
                {
                    await CopyFolderAsync(subFolder, destSubFolder);
                }
                else if (item is StorageFile file)
                {
                    await file.CopyAsync(destSubFolder, file.Name, NameCollisionOption.ReplaceExisting);
                }
            }
        }

        /// <summary>
        /// DeviceFamilyVersion is a decimal string of a 64-bit value holding four 16-bit fields,
        /// from major in the top bits to revision in the bottom.
        /// </summary>
        static (int major, int minor, int build, int revision) GetOsVersion()
        {
            // For example, a value whose top 16 bits are 10 and whose third field is 22631 gives
            // (10, 0, 22631, revision).
            var version = ulong.Parse(AnalyticsInfo.VersionInfo.DeviceFamilyVersion);
            var major = (int)((version & 0xFFFF000000000000L) >> 48);
            var minor = (int)((version & 0x0000FFFF00000000L) >> 32);
            var build = (int)((version & 0x00000000FFFF0000L) >> 16);
            var revision = (int)(version & 0x000000000000FFFFL);
            return (major, minor, build, revision);
        }

        /// <summary>
        /// Treats major version 10 with build 22000 or higher as Windows 11. Build 19045 gives
        /// false and 22631 gives true.
        /// </summary>
        static bool IsWindows11()
        {
            var (major, _, build, _) = GetOsVersion();
            return major == 10 && build >= 22000; // W11
        }

        /// <summary>
        /// Returns the two-letter ISO language code ("cs", "en", "hr").
        /// </summary>
        private string GetTwoLetterLang(string tag)
        {
            // A null, empty or whitespace tag returns an empty string without building a
            // CultureInfo.
            if (string.IsNullOrWhiteSpace(tag))
                return "";

            // "en-US" gives "en" through TwoLetterISOLanguageName.
            try
            {
                var ci = new CultureInfo(tag);
                return ci.TwoLetterISOLanguageName;
            }
            catch (CultureNotFoundException)
            {
                // If the culture is not found, the text before the first hyphen is returned, so
                // "xx-YY" gives "xx". With no hyphen, or one at index 0, the whole tag is
                // returned.
                var idx = tag.IndexOf('-');
                return idx > 0 ? tag.Substring(0, idx) : tag;
            }
        }
    }
}
