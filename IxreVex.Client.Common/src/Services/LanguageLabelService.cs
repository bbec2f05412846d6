/*
 * Loads label translations from an XML file once and looks them up by label and current language.
 * It returns the label itself when either the label or the language is missing.
 */
using IxreVex.Client.Common.Extensions;
using IxreVex.Client.Common.Interfaces;
using Windows.Globalization;

namespace IxreVex.Client.Common.Services;

public class LanguageLabelService : ILanguageLabelService
{
    private readonly Dictionary<string, Dictionary<string, string>> _translations;

    public LanguageLabelService()
    {
        try
        {
            var _xmlDataService = new XmlDataService();

            var xml = _xmlDataService.LoadXmlData("Language\\Language2.xml");

            // Each LanguageLabel's Label child is the key, and its other children map element name
            // to text. A missing file or duplicate labels throw, which leaves the map empty.
            _translations = xml.Descendants("LanguageLabel").ToDictionary(label => label.Element("Label")?.Value ?? string.Empty, label => label.Elements().Where(e => e.Name != "Label")
                .ToDictionary(e => e.Name.LocalName, e => e.Value));
        }
        catch (Exception)
        {
            _translations = [];
        }
    }

    public string GetTranslation(string label)
    {
        // Uses the override language, or 'en' when none is set, lowercased before conversion.
        var lang =
            (string.IsNullOrEmpty(ApplicationLanguages.PrimaryLanguageOverride) ? "en" : ApplicationLanguages.PrimaryLanguageOverride)
            .ToLower()
            .ConvertLanguageCodeFromMicrosoft();

        return _translations.TryGetValue(label, out var langs) && langs.TryGetValue(lang, out var res)
            ? res
            : label;
    }
}
