using IxreVex.Client.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace IxreVex.Client.Data;

public interface IApplicationDbContext
{
    DbSet<VirtualFile> VirtualFiles { get; }
    DbSet<Share> Shares { get; }
    DbSet<SessionEvent> SessionEvents { get; }
    DbSet<CommandRequest> CommandRequests { get; }
    DbSet<User> Users { get; }
    DbSet<Setting> Settings { get; }
    DbSet<Company> Companies { get; }

    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
    int SaveChanges();
}
