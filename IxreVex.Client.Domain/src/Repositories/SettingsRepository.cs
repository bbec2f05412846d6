/*
 * Reads and upserts a single settings row. Both methods take the first Settings row, and
 * UpsertFirstRun either sets that row's FirstRun flag or inserts a new row with only that flag
 * set.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Domain.Repositories;

public class SettingsRepository : BaseRepository, ISettingsRepository
{
    private readonly IServiceScopeFactory _scopeFactory;

    public SettingsRepository(IServiceScopeFactory scopeFactory)
    {
        _scopeFactory = scopeFactory;
    }

    public async Task<Setting> GetSettings()
    {
        using var scope = _scopeFactory.CreateScope();
        // Returns null when no settings row exists yet.
        var result = await GetDbContext(scope).Settings.FirstOrDefaultAsync();

        return result;
    }

    public async Task UpsertFirstRun(bool firstRun)
    {
        using var scope = _scopeFactory.CreateScope();
        var _applicationDbContext = GetDbContext(scope);
        var settingFromDB = await _applicationDbContext.Settings.FirstOrDefaultAsync();

        if (settingFromDB != null)
        {
            settingFromDB.FirstRun = firstRun;
        }
        else
        {
            // Every property other than FirstRun keeps its default value.
            var setting = new Setting()
            {
                FirstRun = firstRun
            };
            _applicationDbContext.Settings.Add(setting);
        }

        await _applicationDbContext.SaveChangesAsync();
    }
}
