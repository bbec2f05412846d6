using Microsoft.Windows.Globalization;
using IxreVex.Client.WinUI.Extensions;
using IxreVex.Client.WinUI.Interfaces;

namespace IxreVex.Client.WinUI.Services;

public class LocalizationService : ILocalizationService
{
    public event EventHandler LanguageChanged;

    /// <summary>
    /// Sets the override first so handlers of LanguageChanged read strings in the new language.
    /// </summary>
    public void SetLanguage(string language)
    {
        ApplicationLanguages.PrimaryLanguageOverride = language;
        LanguageChanged?.Invoke(this, EventArgs.Empty);
    }

    public string this[string key]
    {
        get
        {
            try
            {
                var value = StringResourceExtension.ProvideValue(key);
                // A missing or blank resource falls back to the key itself, so the UI shows the
                // key rather than an empty label.
                return string.IsNullOrWhiteSpace(value) ? key : value;
            }
            catch (Exception)
            {
                return key;
            }
        }
    }
}
