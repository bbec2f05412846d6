/*
 * Holds an optional default language setting, null when none is configured.
 */
namespace IxreVex.Client.Common.Configuration;

public class Language
{
    public string? DefaultLanguage { get; set; }
}
