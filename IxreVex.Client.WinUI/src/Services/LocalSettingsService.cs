using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Infrastructure.Interfaces;
using IxreVex.Client.WinUI.Helpers;
using IxreVex.Client.WinUI.Interfaces;
using IxreVex.Client.WinUI.Models;
using Windows.Storage;

namespace IxreVex.Client.WinUI.Services;

/// <summary>
/// Packaged (MSIX) builds store settings in ApplicationData; unpacked builds use a JSON file under
/// local app data, loaded on first use.
/// </summary>
public class LocalSettingsService : ILocalSettingsService
{
    private const string _defaultLocalSettingsFile = "LocalSettings.json";

    private readonly IFileService _fileService;
    private readonly LocalSettingsOptions _options;
    private readonly ILogger<LocalSettingsService> _logger;
    private readonly string _localApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
    private readonly string _defaultApplicationDataFolder = Path.Combine("IxreVex.Client.WinUIPCClient", "ApplicationData");
    private readonly string _applicationDataFolder;
    private readonly string _localsettingsFile;

    private IDictionary<string, object> _settings;

    private bool _isInitialized;

    public LocalSettingsService(IFileService fileService, IOptions<LocalSettingsOptions> options, ILogger<LocalSettingsService> logger)
    {
        _fileService = fileService;
        _options = options.Value;
        _logger = logger;

        // A relative folder option lands under local app data; Path.Combine returns it unchanged
        // if it is rooted.
        _applicationDataFolder = Path.Combine(_localApplicationData, _options.ApplicationDataFolder ?? _defaultApplicationDataFolder);
        _localsettingsFile = _options.LocalSettingsFile ?? _defaultLocalSettingsFile;

        _settings = new Dictionary<string, object>();
    }

    private async Task InitializeAsync()
    {
        // Not guarded against concurrent callers; two first calls can both read the file.
        if (!_isInitialized)
        {
            // A missing or unreadable file yields null, replaced by an empty dictionary so later
            // writes still work.
            _settings = await Task.Run(() => _fileService.Read<IDictionary<string, object>>(_applicationDataFolder, _localsettingsFile)) ?? new Dictionary<string, object>();

            _isInitialized = true;
            _logger.LogInformation("LocalSettings loaded to app successfully");
        }
    }

    public async Task<T?> ReadSettingAsync<T>(string key)
    {
        if (RuntimeHelper.IsMSIX)
        {
            if (ApplicationData.Current.LocalSettings.Values.TryGetValue(key, out var obj))
            {
                // Values are stored as JSON strings, so each read deserializes; a key not found
                // returns default(T).
                return await global::IxreVex.Client.Common.Helpers.Json.ToObjectAsync<T>((string)obj);
            }
        }
        else
        {
            await InitializeAsync();

            if (_settings != null && _settings.TryGetValue(key, out var obj))
            {
                return await global::IxreVex.Client.Common.Helpers.Json.ToObjectAsync<T>((string)obj);
            }
        }

        return default;
    }

    public async Task SaveSettingAsync<T>(string key, T value)
    {
        if (RuntimeHelper.IsMSIX)
        {
            ApplicationData.Current.LocalSettings.Values[key] = await global::IxreVex.Client.Common.Helpers.Json.StringifyAsync(value!);
        }
        else
        {
            await InitializeAsync();

            _settings[key] = await global::IxreVex.Client.Common.Helpers.Json.StringifyAsync(value!);

            // Every save rewrites the whole file with all settings.
            await Task.Run(() => _fileService.Save<IDictionary<string, object>>(_applicationDataFolder, _localsettingsFile, _settings));
            _logger.LogInformation($"LocalSetting saved {key}:{value}");
        }
    }
}
