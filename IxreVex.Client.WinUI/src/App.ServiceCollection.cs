using IxreVex.Client.CloudDriveDelegates.Extensions;
using IxreVex.Client.CloudDriveLibrary.Extensions;
using IxreVex.Client.CloudDriveManage.Extensions;
using IxreVex.Client.Core.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace IxreVex.Client.WinUI;

public partial class App
{
    /// <summary>
    /// Everything the program resolves: the configuration and its option sections, logging, the
    /// HTTP client factory, the core (MediatR handlers, validators, mappings, database context),
    /// the drive libraries, then App's own services, repositories and view models.
    /// </summary>
    private ServiceCollection BuildServiceCollection(IConfiguration configuration)
    {
        var services = new ServiceCollection();
        services.AddSingleton(configuration);
        AddConfigurations(services, configuration);
        AddLoggerService(services, configuration);
        services.AddHttpClient();

        services.AddCoreServices()
            .AddCloudDriveLibraryServices()
            .AddCloudDriveManageServices()
            .AddCloudDriveDelegatesServices();

        AddSingletons(services);
        AddTransients(services);
        AddViewModels(services);
        return services;
    }
}
