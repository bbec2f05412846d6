/*
 * Maps language codes between the app's own codes and Microsoft-style codes in both directions;
 * any code not listed passes through unchanged.
 */
namespace IxreVex.Client.Common.Extensions;

public static class StringExtensions
{
    public static string ConvertLanguageCodeForMicrosoft(this string code)
    {
        // Matching is exact and case-sensitive, e.g. "bp" gives "pt-br" while "en" comes back as
        // is.
        return code switch
        {
            "cz" => "cs",
            "bp" => "pt-br",
            "se" => "sv",
            "tc" => "zh-Hant",
            "zh" => "zh-CN",
            _ => code,
        };
    }

    // Microsoft code convert to IxreVex code
    public static string ConvertLanguageCodeFromMicrosoft(this string code)
    {
        // Keys are lowercase and compared case-sensitively; both "zh-cn" and "zh-hans-cn" collapse
        // to "zh".
        return code switch
        {
            "cs" => "cz",
            "pt-br" => "bp",
            "sv" => "se",
            "zh-hant" => "tc",
            "zh-cn" => "zh",
            "zh-hans-cn" => "zh",
            _ => code,
        };
    }
}
