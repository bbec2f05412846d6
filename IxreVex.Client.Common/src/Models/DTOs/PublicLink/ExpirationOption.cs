/*
 * Wraps an expiration day count for display, using translated labels for special values and for
 * day counts.
 */
using IxreVex.Client.Common.Interfaces;

namespace IxreVex.Client.Common.Models.DTOs.PublicLink;

public class ExpirationOption
{
    private readonly ILanguageLabelService _languageLabelService;

    public ExpirationOption(int value, ILanguageLabelService languageLabelService)
    {
        Value = value;
        _languageLabelService = languageLabelService;
    }

    public int Value { get; set; }

    public string DisplayValue
    {
        get
        {
            // -2 shows custom, -1 never and 1 the single-day label. Other values fill the
            // number_of_days template after a full-width ％ is turned into %, so a template "％s
            // days" with 30 gives "30 days".
            return Value switch
            {
                -2 => _languageLabelService.GetTranslation("l_custom"),
                -1 => _languageLabelService.GetTranslation("l_never"),
                1 => _languageLabelService.GetTranslation("lbl_1day"),
                _ => _languageLabelService.GetTranslation("number_of_days").Replace("％", "%").Replace("%s", Value.ToString()),
            };
        }
    }
}
