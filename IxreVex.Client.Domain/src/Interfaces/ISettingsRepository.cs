/*
 * Declares reading the nullable Setting record and upserting its first-run flag.
 */
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.Domain.Interfaces;

public interface ISettingsRepository
{
    Task<Setting?> GetSettings();
    Task UpsertFirstRun(bool firstRun);
}
