using FluentValidation;
using Microsoft.Extensions.DependencyInjection;
using IxreVex.Client.Data;
using IxreVex.Client.Data.DataContext;

namespace IxreVex.Client.Core.Extensions;

public static class DependencyInjectionExtensions
{
    /// <summary>
    /// Registers this assembly's MediatR handlers, validators and mapping profiles, and the local
    /// database context. The pipeline behaviors are registered by the app, in their order.
    /// </summary>
    public static ServiceCollection AddCoreServices(this ServiceCollection services)
    {
        var assembly = typeof(DependencyInjectionExtensions).Assembly;

        services.AddMediatR(configuration => configuration.RegisterServicesFromAssembly(assembly));
        services.AddValidatorsFromAssembly(assembly, ServiceLifetime.Transient);
        services.AddAutoMapper(configuration => { }, assembly);

        // Scoped: the repositories take a new context from a new scope for every call.
        services.AddDbContext<IApplicationDbContext, ApplicationDbContext>();

        return services;
    }
}
