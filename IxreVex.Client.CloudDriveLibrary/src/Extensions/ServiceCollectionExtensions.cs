/*
 * Registers shell class objects so that each instance is built through dependency injection.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Xml.Linq;
using IxreVex.Client.CloudDriveLibrary.Shell;
using IxreVex.Client.CloudDriveLibrary.Interfaces;

namespace IxreVex.Client.CloudDriveLibrary.Extensions;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// T is transient and Generator resolves a new T per call; each type adds another
    /// IClassFactoryOf singleton, so all factories resolve together.
    /// </summary>
    public static IServiceCollection AddClassObject<T>(this IServiceCollection services) where T : class
    {
        return services
            .AddTransient<T>()
            .AddSingleton<ClassFactory<T>.Generator>(sp => () => sp.GetRequiredService<T>())
            .AddSingleton<IClassFactoryOf, ClassFactory<T>>();
    }

    public static IServiceCollection AddCommonClassObjects(this IServiceCollection services)
    {
        return services.AddClassObject<ParentExplorerCommand>().AddClassObject<CustomStateProvider>();
    }
}
