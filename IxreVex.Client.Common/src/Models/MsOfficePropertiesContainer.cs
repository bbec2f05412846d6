/*
 * Extensions, lowercase with leading dots, grouped as Office-type documents, including
 * OpenDocument formats, .csv and .pdf. The readonly modifier fixes only the reference, so the
 * list's contents can still change at runtime.
 */
namespace IxreVex.Client.Common.Models;

public static class MSOfficePropertiesContainer
{
    public static readonly List<string> OfficeExtensions =
    [
        ".csv",
        ".doc",
        ".docm",
        ".docx",
        ".dot",
        ".dotm",
        ".dotx",
        ".odp",
        ".ods",
        ".odt",
        ".pot",
        ".potm",
        ".pps",
        ".ppsm",
        ".ppsx",
        ".ppt",
        ".pptm",
        ".pptx",
        ".thmx",
        ".wopitest",
        ".xls",
        ".xlsb",
        ".xlsm",
        ".xlsx",
        ".xltx",
        ".pdf"
    ];
}
