/*
 * Keeps the file-messages-disabled flag in memory and saves it as an app setting under one key;
 * the initialize method loads it and the set method saves it.
 */
using IxreVex.Client.Infrastructure.Interfaces;
using System.Threading.Tasks;

namespace IxreVex.Client.Infrastructure.Services;

public class FileMessagesDisabledHandleService : IFileMessagesDisabledHandleService
{

    private const string SettingKey = "FileMessagedDisabled";

    private readonly IAppSettingsService _appSettingsService;


    public FileMessagesDisabledHandleService(IAppSettingsService appSettingsService)
    {
        _appSettingsService = appSettingsService;
    }

    public bool FileMessagesDisabled { get; set; }

    public Task InitializeFileMessagesDisabledAsync()
    {
        // A missing setting reads as false, so messages stay enabled by default.
        FileMessagesDisabled = _appSettingsService.ReadSetting<bool>(SettingKey);
        return Task.CompletedTask;
    }

    public Task SetFileMessagesDisabledAsync(bool newValue)
    {
        // Saved before the property changes, so a failing save keeps the old value.
        _appSettingsService.SaveSetting(SettingKey, newValue);
        FileMessagesDisabled = newValue;

        return Task.CompletedTask;
    }
}
