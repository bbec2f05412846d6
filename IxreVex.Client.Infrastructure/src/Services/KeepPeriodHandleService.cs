/*
 * Keeps the keep-period setting as its UI string, backed by the app settings store under the key
 * "KeepPeriod". The constructor leaves the string empty until InitializeKeepPeriodAsync loads it,
 * falling back to the 30-day option when nothing is stored. The enum view is converted from the
 * string on every read, and SetKeepPeriodAsync writes to the store before updating memory.
 */
using IxreVex.Client.Infrastructure.Interfaces;
using System;
using System.Threading.Tasks;
using IxreVex.Client.Common.Extensions;
using IxreVex.Client.Common.Enums;

namespace IxreVex.Client.Infrastructure.Services;

public class KeepPeriodHandleService : IKeepPeriodHandleService
{
    private const string SettingKey = "KeepPeriod";
    private readonly IAppSettingsService _appSettingsService;
    public string KeepPeriodAsString { get; set; } = null!;
    /// <summary>
    /// Recomputed on each access, so it always tracks KeepPeriodAsString, including the empty value
    /// present before initialization.
    /// </summary>
    public KeepPeriodType KeepPeriodAsEnum => IxreVex.Client.Common.Extensions.KeepPeriodTypeExtension.ConvertKeepPeriodTypeFromString(KeepPeriodAsString);


    public KeepPeriodHandleService(IAppSettingsService appSettingsService)
    {
        _appSettingsService = appSettingsService;
        KeepPeriodAsString = String.Empty;
    }

    #region Public Methods
    public Task InitializeKeepPeriodAsync()
    {
        // A null read, such as a first run with no stored value, falls back to the 30-day option
        // in its UI form.
        KeepPeriodAsString = _appSettingsService.ReadSetting<string>(SettingKey) ?? KeepPeriodType.Days30.KeepPeriodTypeToUIUsable();
        return Task.CompletedTask;
    }

    public Task SetKeepPeriodAsync(string newValue)
    {
        // Saving first means the in-memory value changes only if the store call did not throw.
        _appSettingsService.SaveSetting(SettingKey, newValue);
        KeepPeriodAsString = newValue;
        return Task.CompletedTask;
    }
    #endregion Public Methods
}
