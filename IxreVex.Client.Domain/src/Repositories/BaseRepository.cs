/*
 * Resolves the application database context from the given DI scope for derived repositories.
 */
using Microsoft.Extensions.DependencyInjection;
using IxreVex.Client.Data;

namespace IxreVex.Client.Domain.Repositories;

public class BaseRepository
{
    protected IApplicationDbContext GetDbContext(IServiceScope scope) =>
        scope.ServiceProvider.GetRequiredService<IApplicationDbContext>();
}
