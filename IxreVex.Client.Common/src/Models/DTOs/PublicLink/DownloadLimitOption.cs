/*
 * Wraps a download limit number for display, translating its special values through the label
 * service.
 */
using System.Collections.ObjectModel;
using IxreVex.Client.Common.Interfaces;

namespace IxreVex.Client.Common.Models.DTOs.PublicLink;

public class DownloadLimitOption
{
    private readonly ILanguageLabelService _languageLabelService;

    /// <summary>
    /// Starts as null despite its non-nullable type and stays null until something assigns it.
    /// </summary>
    public ObservableCollection<DownloadLimitOption> DownloadLimitOptions { get; set; } = null!;

    public DownloadLimitOption(int value, ILanguageLabelService languageLabelService)
    {
        Value = value;
        _languageLabelService = languageLabelService;
    }

    public int Value { get; set; }

    public string DisplayValue
    {
        get
        {
            // -1 shows the unlimited label and -2 the custom label; any other value is shown as a
            // number, e.g. 5 gives "5", and it is recomputed on each read.
            return Value switch
            {
                -1 => _languageLabelService.GetTranslation("l_unlimited"),
                -2 => _languageLabelService.GetTranslation("l_custom"),
                _ => Value.ToString(),
            };
        }
    }
}
