/*
 * Holds the drive name in memory and saves it as an app setting under one key.
 * InitializeDriveNameAsync is needed to load it, since the constructor leaves the name empty.
 */
using IxreVex.Client.Infrastructure.Interfaces;
using System;
using System.Threading.Tasks;

namespace IxreVex.Client.Infrastructure.Services;

public class DriveNameHandleService : IDriveNameHandleService
{
    private const string SettingKey = "DriveName";
    private const string DefaultDriveName = "DefaultDriveName";
    private readonly IAppSettingsService _appSettingsService;

    public DriveNameHandleService(IAppSettingsService appSettingsService)
    {
        _appSettingsService = appSettingsService;
        DriveName = string.Empty;
    }

    public string DriveName { get; set; }

    public Task InitializeDriveNameAsync()
    {
        // A missing setting reads as null and falls back to the default name.
        DriveName = _appSettingsService.ReadSetting<string>(SettingKey) ?? DefaultDriveName;
        return Task.CompletedTask;
    }

    public Task SetDriveNameAsync(string newName)
    {
        if (string.IsNullOrWhiteSpace(newName))
        {
            throw new ArgumentException("invalid new value", nameof(newName));
        }

        // Saved before the property changes, so a failing save leaves DriveName at its old value.
        _appSettingsService.SaveSetting(SettingKey, newName);
        DriveName = newName;

        return Task.CompletedTask;
    }
}
