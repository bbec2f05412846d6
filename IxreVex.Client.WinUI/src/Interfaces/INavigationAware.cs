/*
 * Contract for view models that react when navigation arrives at or leaves their page.
 */
namespace IxreVex.Client.WinUI.Interfaces;

internal interface INavigationAware
{
    void OnNavigatedTo(object parameter);

    void OnNavigatedFrom();
}
