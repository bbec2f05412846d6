/*
 * Contract for reading and storing typed application settings under string keys.
 */
using System;

namespace IxreVex.Client.Infrastructure.Interfaces;
public interface IAppSettingsService
{
    public T ReadSetting<T>(string key) where T : IConvertible;

    public void SaveSetting<T>(string key, T value) where T : IConvertible;
}
