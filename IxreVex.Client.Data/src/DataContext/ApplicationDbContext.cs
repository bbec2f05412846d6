using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace IxreVex.Client.Data.DataContext;

/// <summary>
/// The app's SQLite database, a file in the app's local folder. Register it scoped:
/// services.AddDbContext&lt;IApplicationDbContext, ApplicationDbContext&gt;().
/// The schema is created on first use when the database does not exist yet.
/// </summary>
public class ApplicationDbContext : DbContext, IApplicationDbContext
{
    public const string DatabaseFileName = "IxreVex.db";

    private static readonly object _schemaLock = new();
    private static bool _schemaEnsured;

    public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options)
    {
        // Checked once per process; the repositories make a context for every call.
        lock (_schemaLock)
        {
            if (!_schemaEnsured)
            {
                Database.EnsureCreated();
                _schemaEnsured = true;
            }
        }
    }

    public DbSet<VirtualFile> VirtualFiles { get; set; }
    public DbSet<Share> Shares { get; set; }
    public DbSet<SessionEvent> SessionEvents { get; set; }
    public DbSet<CommandRequest> CommandRequests { get; set; }
    public DbSet<User> Users { get; set; }
    public DbSet<Setting> Settings { get; set; }
    public DbSet<Company> Companies { get; set; }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        if (!optionsBuilder.IsConfigured)
        {
            var folder = FilePaths.GetLocalUserApplicatonFolderPath();
            Directory.CreateDirectory(folder);
            // The links (Share.Company, Share.ParentShare, VirtualFile.Share) are not enforced: the sync
            // stores a share whose company or parent share is not stored, or not stored yet.
            optionsBuilder.UseSqlite($"Data Source={Path.Combine(folder, DatabaseFileName)};Foreign Keys=False");
        }
    }
}
