/*
 * Keeps the system-tray-pinned flag, backed by the app settings store under the key
 * "SysTrayPinned". The nullable field is loaded lazily on the first read of SysTrayPinned, or
 * eagerly through InitializeSysTrayPinnedAsync. SetSysTrayPinnedAsync writes to the store and then
 * updates memory.
 */
using IxreVex.Client.Infrastructure.Interfaces;
using System.Threading.Tasks;

namespace IxreVex.Client.Infrastructure.Services;

public class PinSysTrayHandleService : IPinSysTrayHandleService
{
    #region Fields

    private const string SettingKey = "SysTrayPinned";
    private readonly IAppSettingsService _appSettingsService;
    /// <summary>
    /// Null means not yet loaded from settings.
    /// </summary>
    private bool? _sysTrayPinned;

    #endregion Fields

    #region Constructors

    public PinSysTrayHandleService(IAppSettingsService appSettingsService)
    {
        _appSettingsService = appSettingsService;
    }

    #endregion Constructors

    #region Properties

    public bool SysTrayPinned
    {
        get
        {
            if (!_sysTrayPinned.HasValue)
                InitializeSysTrayPinnedAsync().Wait();
            return _sysTrayPinned.Value;
        }
        // Setting the property changes memory only; SetSysTrayPinnedAsync is the path that also
        // persists.
        set { _sysTrayPinned = value; }
    }

    #endregion Properties

    #region Public Methods
    public Task InitializeSysTrayPinnedAsync()
    {
        _sysTrayPinned = _appSettingsService.ReadSetting<bool>(SettingKey);
        return Task.CompletedTask;
    }

    public Task SetSysTrayPinnedAsync(bool newValue)
    {
        _appSettingsService.SaveSetting(SettingKey, newValue);
        SysTrayPinned = newValue;
        return Task.CompletedTask;
    }

    #endregion Public Methods
}
