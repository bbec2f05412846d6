/*
 * Picks a tab's data template from the runtime type of the bound view model item and returns one
 * of the template properties set on this selector.
 */
using IxreVex.Client.WinUI.ViewModels.RightOrientedElements;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace IxreVex.Client.WinUI.Views;

internal class TabViewModelTemplateSelector : DataTemplateSelector
{
    public DataTemplate ShareListViewTemplate
    {
        get; set;
    }

    public DataTemplate ConflictFilesViewTemplate
    {
        get; set;
    }
    public DataTemplate SessionLogViewTemplate
    {
	    get; set;
    }
    public DataTemplate SettingsViewTemplate
    {
	    get; set;
    }
    public DataTemplate FailedFilesViewTemplate
    {
	    get; set;
    }

    /// <summary>
    /// The checks run in order and the first type match wins; for example, a SettingsViewModel item
    /// gets SettingsViewTemplate.
    /// </summary>
    protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
    {
        if (item is ShareListViewModel)
        {
            return ShareListViewTemplate;
        }
        if (item is SessionLogViewModel)
        {
            return SessionLogViewTemplate;
        }
        if (item is SettingsViewModel)
        {
            return SettingsViewTemplate;
        }
        if (item is FailedFilesViewModel)
        {
            return FailedFilesViewTemplate;
        }

        // Any other item, including null, gets whatever the base selector chooses.
        return base.SelectTemplateCore(item, container);
    }
}
