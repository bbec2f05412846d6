/*
 * Asynchronous read and save of typed setting values by string key.
 */
using System.Threading.Tasks;

namespace IxreVex.Client.WinUI.Interfaces;

public interface ILocalSettingsService
{
    Task<T> ReadSettingAsync<T>(string key);
    Task SaveSettingAsync<T>(string key, T value);
}
