/*
 * Declares lookup of translated text for a label key.
 */
namespace IxreVex.Client.Common.Interfaces;

public interface ILanguageLabelService
{
    string GetTranslation(string label);
}
