/*
 * Contract that maps a page key string to the Type of that page.
 */
namespace IxreVex.Client.WinUI.Interfaces;

internal interface IPageService
{
    Type GetPageType(string key);
}
