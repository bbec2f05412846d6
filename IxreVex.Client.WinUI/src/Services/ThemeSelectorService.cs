/*
 * Keeps the app's current ElementTheme, applies it to the root window and, when present, the
 * monitor window, and saves it as a string under one local-settings key. InitializeAsync only
 * loads the stored value into Theme; SetRequestedThemeAsync must run afterwards to show it.
 * SetThemeAsync updates Theme, applies it, then saves it.
 */
using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml;
using IxreVex.Client.WinUI.Helpers;
using IxreVex.Client.WinUI.Interfaces;

namespace IxreVex.Client.WinUI.Services
{
    public class ThemeSelectorService : IThemeSelectorService
    {
        private readonly ILocalSettingsService _localSettingsService;
        /// <summary>
        /// The theme is written here with ToString and read back with Enum.TryParse, so both sides
        /// must use the enum name.
        /// </summary>
        private const string SettingsKey = "AppBackgroundRequestedTheme";
        private readonly ILogger<ThemeSelectorService> _logger;

        public ElementTheme Theme { get; set; }

        public ThemeSelectorService(ILocalSettingsService localSettingsService, ILogger<ThemeSelectorService> logger)
        {
            _localSettingsService = localSettingsService;
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task InitializeAsync()
        {
            // Only sets the property; nothing changes on screen until SetRequestedThemeAsync is
            // called.
            Theme = await LoadThemeFromSettingsAsync();
            await Task.CompletedTask;
            _logger.LogInformation($"Initialize theme from settings");
        }

        public async Task SetThemeAsync(ElementTheme theme)
        {
            Theme = theme;

            // Applying comes before saving, so the windows already show the new theme even if the
            // save then throws.
            await SetRequestedThemeAsync();
            await SaveThemeInSettingsAsync(Theme);
            _logger.LogInformation($"Set theme: {Theme}");
        }

        public async Task SetRequestedThemeAsync()
        {
            try
            {
                // Skipped without logging when the root content is not a FrameworkElement.
                if (App.RootWindow.Content is FrameworkElement rootElement)
                {
                    rootElement.RequestedTheme = Theme;
                    TitleBarHelper.UpdateTitleBar(Theme);
                    _logger.LogInformation($"Set requested theme: {Theme}");
                }

                if (App.MonitorWindow?.Content is FrameworkElement frameworkElement)
                {
                    frameworkElement.RequestedTheme = Theme;
                    App.MonitorWindow?.SetTitleBarTheme(Theme);
                    _logger.LogInformation($"Set requested theme: {Theme}");
                }
            }
            catch(Exception ex)
            {
                _logger.LogInformation($"Error for requested theme: {Theme}, Error: {ex.Message}");
            }
            await Task.CompletedTask;
        }

        private async Task<ElementTheme> LoadThemeFromSettingsAsync()
        {
            var themeName = await _localSettingsService.ReadSettingAsync<string>(SettingsKey);

            // A stored "Dark" parses to ElementTheme.Dark; a null or unrecognised name fails and
            // falls through to Default.
            if (Enum.TryParse(themeName, out ElementTheme cacheTheme))
            {
                _logger.LogInformation($"Theme from settings: {cacheTheme}");
                return cacheTheme;
            }

            var defaultTheme = ElementTheme.Default;
            _logger.LogInformation($"Default theme: {defaultTheme}");
            return defaultTheme;
        }

        private async Task SaveThemeInSettingsAsync(ElementTheme theme)
        {
            _logger.LogInformation("Save theme: " + theme);
            await _localSettingsService.SaveSettingAsync(SettingsKey, theme.ToString());
        }
    }
}
