/*
 * Keeps application settings as a string-keyed dictionary saved in one encoded file under the
 * local state folder. The file is loaded lazily on the first read or save: both ReadSetting and
 * SaveSetting call Initialize first. After that, the in-memory dictionary is the working copy, and
 * every save rewrites the whole file from it. Values are converted back to the requested type when
 * read.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using IxreVex.Client.Common.Configuration;
using IxreVex.Client.Infrastructure.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;

namespace IxreVex.Client.WinUI.Services;

public class AppSettingsService : IAppSettingsService
{
    private const string AppSettingsFileName = "appsettings.dat";
    private readonly string AppSettingsFilePath;
    private readonly IEncodedFileService _encodedFileService;
    private bool _isInitialized = false;
    private readonly ILogger<AppSettingsService> _logger;
    private IDictionary<string, object> _settings = new Dictionary<string, object>();

    public AppSettingsService(IEncodedFileService encodedFileService,
                              IOptions<AppSettingsFile> appSettingsOptions,
                              IOptions<LocalState> localStateOptions,
                              ILogger<AppSettingsService> logger)
    {
        _encodedFileService = encodedFileService;
        // Folder only; the constant file name is passed separately on each call to the encoded
        // file service.
        AppSettingsFilePath = Path.Combine(localStateOptions.Value.Path, appSettingsOptions.Value.ParentDirectory);
        _logger = logger;
    }

    private void Initialize()
    {
        if (!_isInitialized)
        {
            // A null result becomes an empty dictionary, so later lookups and writes never work on
            // null.
            _settings = _encodedFileService.Read<IDictionary<string, object>>(AppSettingsFilePath, AppSettingsFileName)
                        ?? new Dictionary<string, object>();
            _isInitialized = true;
            _logger.LogInformation("AppSettings loaded to app successfully");
        }
    }

    public T ReadSetting<T>(string key) where T : IConvertible
    {
        if (!_isInitialized)
        {
            Initialize();
        }

        if (_settings.TryGetValue(key, out object value))
        {
            // Convert.ChangeType turns the stored object into T, for example a stored true read as
            // bool; a stored value that cannot be converted makes it throw.
            return (T)Convert.ChangeType(value, typeof(T));
        }
        else
        {
            // A missing key yields default(T): false for bool, null for string.
            return default;
        }
    }

    public void SaveSetting<T>(string key, T value) where T : IConvertible
    {
        if (!_isInitialized)
        {
            Initialize();
        }

        _settings[key] = value;
        _encodedFileService.Save(AppSettingsFilePath, AppSettingsFileName, _settings);
        _logger.LogInformation($"AppSetting saved {key}:{value}");
    }
}
