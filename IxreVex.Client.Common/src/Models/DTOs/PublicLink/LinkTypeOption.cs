/*
 * Wraps a link type for display, mapping each of the three types to its translated label.
 */
using IxreVex.Client.Common.Interfaces;

namespace IxreVex.Client.Common.Models.DTOs.PublicLink;

public class LinkTypeOption
{
    private readonly ILanguageLabelService _languageLabelService;

    public LinkTypeOption(LinkTypes type, ILanguageLabelService languageLabelService)
    {
        Type = type;
        _languageLabelService = languageLabelService;
    }

    public LinkTypes Type { get; set; }

    public string DisplayValue
    {
        get
        {
            // A value outside the three defined types, which a cast can produce, shows as an empty
            // string; since Type is settable, the label follows its current value on every read.
            switch (Type)
            {
                case LinkTypes.Download:
                    return _languageLabelService.GetTranslation("l_download");
                case LinkTypes.Preview:
                    return _languageLabelService.GetTranslation("lbl_preview");
                case LinkTypes.PreviewDownload:
                    return _languageLabelService.GetTranslation("l_previewAndDownload");
                default:
                    return string.Empty;
            }
        }
    }
}
