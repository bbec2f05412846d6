/*
 * Contract for looking up localized strings by key and switching the active language, with an
 * event raised when the language changes.
 */
namespace IxreVex.Client.WinUI.Interfaces;

public interface ILocalizationService
{
    event EventHandler? LanguageChanged;

    void SetLanguage(string language);
    string this[string key] { get; }
} 
