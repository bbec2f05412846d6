using IxreVex.Client.Data.DataContext;
using Microsoft.EntityFrameworkCore;

namespace IxreVex.Client.Tests;

/// <summary>The shared way for a test to start from an empty database (the app's SQLite file in the test app folder).</summary>
public static class TestDatabase
{
    public static void Reset()
    {
        using var db = new ApplicationDbContext(new DbContextOptions<ApplicationDbContext>());
        db.Database.EnsureDeleted();
        db.Database.EnsureCreated();
    }
}
