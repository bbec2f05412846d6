/*
 * Process-wide static flag marking whether the public link view page is open.
 */
namespace IxreVex.Client.Common.Helpers;

public static class PublicLinksHelper
{
    public static bool IsOpenPublicLinkViewPage { get; set; }
}
