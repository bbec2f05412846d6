/*
 * Loads branding settings once per process and caches them in a static field. It reads
 * Skinning/config.json from the local cache folder first, then from the package's install folder.
 * If neither exists or any step throws, a built-in default is cached instead, so the files are not
 * read again. Image lookups prefer a file in the local cache's Skinning folder and otherwise point
 * at the packaged copy.
 */
using Newtonsoft.Json;
using IxreVex.Client.Common.Models.DTOs.Skinning;
using Windows.ApplicationModel;
using Windows.Storage;

namespace IxreVex.Client.Common.Services;

public static class SkinningService
{
    private const string ConfigFileName = "config.json";

    private static SkinningConfigDto _configCache;

    public static SkinningConfigDto LoadConfig()
    {
        try
        {
            // Any cached value, including the fallback default, is returned without checking the
            // files again.
            if (_configCache != null)
                return _configCache;

            var filePath = Path.Combine(ApplicationData.Current.LocalCacheFolder.Path, "Skinning", ConfigFileName);
            if (File.Exists(filePath))
            {
                _configCache = ReadConfigFromFileAsync(filePath);
                return _configCache;
            }
            else
            {
                var filePath2 = Path.Combine(
                    Package.Current.InstalledLocation.Path, "Skinning", ConfigFileName);
                if (File.Exists(filePath2))
                {
                    _configCache = ReadConfigFromFileAsync(filePath2);
                    return _configCache;
                }
                // Caught below, so a missing file ends in the default configuration.
                throw new FileNotFoundException("Config file not found.");
            }
        }
        catch (Exception e)
        {
            _configCache = new SkinningConfigDto
            {
                CompanyName = "IxreVex A/S",
                ProductName = "IxreVex",
                PrimaryDomain = "*",
                UpdateName = "IxreVex",
                OAuthIsEnabled = true,
                OAuthTenant = string.Empty,
                SupportUrl = "http://helpdesk.filesync.example",
                PoweredByIsVisible = true,
                SupportLinkIsVisible = true,
                OpenBrowserUrl = "http://frontend.filesync.example",
                OpenBrowserIsVisible = true,
                ForceGlobalAuth = false,
                OidcAuthority = "https://auth-test.filesync.example",
                Color = "#FA6F14",
                WebInstallerName = "RF_Installer.exe"
            };
            return _configCache;
        }
    }

    public static string GetImagePath(string imageFileName)
    {
        var filePath = Path.Combine(ApplicationData.Current.LocalCacheFolder.Path, "Skinning", imageFileName);
        if (!File.Exists(filePath))
            return $"ms-appx:///Skinning/{imageFileName}";

        return filePath;
    }

    public static string GetSysTrayIconPath(string imageFileName, string alternativePath)
    {
        var filePath = Path.Combine(ApplicationData.Current.LocalCacheFolder.Path, "Skinning", imageFileName);
        // Unlike GetImagePath, the fallback here is a plain file path under the given folder.
        if (!File.Exists(filePath))
            return Path.Combine(alternativePath, "Skinning", imageFileName);

        return filePath;
    }

    /// <summary>
    /// Reads synchronously despite its name; JSON of null or empty text yields an empty DTO rather
    /// than null.
    /// </summary>
    private static SkinningConfigDto ReadConfigFromFileAsync(string path)
    {
        using var reader = new StreamReader(path);
        var json = reader.ReadToEnd();
        var skinningConfig = (SkinningConfigDto)JsonConvert.DeserializeObject(json, typeof(SkinningConfigDto));

        return skinningConfig ?? new SkinningConfigDto();
    }
}
