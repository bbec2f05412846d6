using CommunityToolkit.Mvvm.DependencyInjection;
using IxreVex.Client.ApiClient.Helpers;
using IxreVex.Client.ApiClient.Interfaces;
using IxreVex.Client.ApiClient.Services;
using IxreVex.Client.CloudDriveLibrary.Extensions;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Models.DTOs;
using IxreVex.Client.CloudDriveDelegates.Extensions;
using IxreVex.Client.CloudDriveManage.Extensions;
using IxreVex.Client.Common.Configuration;
using IxreVex.Client.Common.Interfaces;
using IxreVex.Client.Common.Services;
using IxreVex.Client.Core;
using IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers;
using IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers.Handlers;
using IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers.Interfaces;
using IxreVex.Client.Core.Extensions;
using IxreVex.Client.Core.Interfaces;
using IxreVex.Client.Core.Services;
using IxreVex.Client.Domain.Interfaces;
using IxreVex.Client.Domain.Repositories;
using IxreVex.Client.HubClient.Interfaces;
using IxreVex.Client.HubClient.Services;
using IxreVex.Client.HubClientHandler.Interfaces;
using IxreVex.Client.HubClientHandler.Services;
using IxreVex.Client.Infrastructure.Helpers;
using IxreVex.Client.Infrastructure.Interfaces;
using IxreVex.Client.Infrastructure.Services;
using IxreVex.Client.WinUI.Services;
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Prism.Events;

namespace IxreVex.Client.Tests;

/// <summary>
/// The service provider as the program joins it (App.BuildServiceCollection): Core's registration
/// extension, the library sets and App's registrations of the services that run off Windows. Built
/// once per test run; Ioc.Default is configured with it.
/// </summary>
public static class TestServices
{
    /// <summary>The drive's root folder (the sync root) in the test app folder.</summary>
    public static string DriveFolder => Path.Combine(TestEnvironment.AppFolder, "s");

    private static readonly Lazy<IServiceProvider> _provider = new(Build);

    public static IServiceProvider Provider => _provider.Value;

    public static IMediator Mediator => Provider.GetRequiredService<IMediator>();

    private static IServiceProvider Build()
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["AssemblyInfo:Guid"] = "6f1d1a6e-0b7b-4c55-9a4e-3c2b1f0d9e11",
            ["AssemblyInfo:Version"] = "1.0.0.0",
            ["LocalState:Path"] = TestEnvironment.AppFolder,
            ["AppSettingsFile:ParentDirectory"] = "Settings",
            ["LogFilesFolder:ParentFolder"] = "Logs",
        }).Build();

        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(configuration);
        services.AddLogging();
        services.AddHttpClient();
        services.Configure<LocalState>(configuration.GetSection("LocalState"));
        services.Configure<AppSettingsFile>(configuration.GetSection("AppSettingsFile"));
        services.Configure<LogFilesFolder>(configuration.GetSection("LogFilesFolder"));

        // App.AddSingletons, the services that are not WinUI's.
        services.AddSingleton<IEventAggregator, EventAggregator>();
        services.AddSingleton<IAuthenticationService, AuthenticationService>();
        services.AddSingleton<IWindowsCredentialService, WindowsCredentialService>();
        services.AddSingleton<IdentityModel.OidcClient.Browser.IBrowser, SystemBrowser>();
        services.AddSingleton<IWindowsProcessHandlerService, WindowsProcessHandlerService>();
        services.AddSingleton<IFileService, FileService>();
        services.AddSingleton<INotificationService, NotificationService>();
        services.AddSingleton<IEncodedFileService, EncodedFileService>();
        services.AddSingleton<IAppSettingsService, AppSettingsService>();
        services.AddSingleton<IZipFileService, ZipFileService>();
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
        services.AddSingleton<IHubConnectionMonitorService, HubConnectionMonitorService>();
        services.AddSingleton<IInternetConnectionMonitorService, InternetConnectionMonitorService>();
        services.AddSingleton<INotificationHandlerService, NotificationHandlerService>();
        services.AddSingleton<ILanguageLabelService, LanguageLabelService>();
        services.AddSingleton<IConflictFileService, ConflictFileService>();
        services.AddSingleton<ICommandHandlerFactory, CommandHandlerFactory>();
        services.AddSingleton<ICommandRequestHandler, DeleteCommandRequestHandler>();
        services.AddSingleton<ICommandRequestHandler, UploadCommandRequestHandler>();
        services.AddSingleton<ICommandRequestHandler, RenameCommandRequestHandler>();
        services.AddSingleton<ICommandRequestHandler, MoveCommandRequestHandler>();
        services.AddSingleton<DomainBlocklist>();

        // App.AddTransients.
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

        services.AddCoreServices();
        services.AddCloudDriveLibraryServices();
        services.AddCloudDriveManageServices();
        services.AddCloudDriveDelegatesServices();

        Server.ServerHost.AddTo(services);
        var provider = services.BuildServiceProvider();
        Server.ServerHost.Join(provider);
        Ioc.Default.ConfigureServices(provider);

        // CloudDriveManager gives the drive its context on Windows (its constructor registers the
        // sync root id, which reads the Windows user's SID); here the context alone is set. The root
        // ends with a separator: the delegates cut the root off a path and trim a leading '\', which
        // is what the trailing '/' does here.
        Directory.CreateDirectory(DriveFolder);
        try
        {
            provider.GetRequiredService<IConfigService>().Initialize(new CloudDriveConfig { LocalDataPath = DriveFolder + Path.DirectorySeparatorChar });
        }
        catch (PlatformNotSupportedException)
        {
        }

        // App's start: the drive's delegates mapped, the hub handler joined to the hub client.
        provider.InitializeDelegateMapperService();
        provider.GetRequiredService<IHubClientHandler>().Initialize();

        return provider;
    }
}
