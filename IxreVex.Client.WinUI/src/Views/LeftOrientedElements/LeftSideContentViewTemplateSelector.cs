/*
 * Chooses the template for left-side content by the item's view-model type, using template
 * properties that are set from markup.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using IxreVex.Client.ApiClient.Models;
using IxreVex.Client.WinUI.ViewModels.LeftOrientedElements;

namespace IxreVex.Client.WinUI.Views.LeftOrientedElements
{
    internal class LeftSideContentViewTemplateSelector : DataTemplateSelector
    {
        #region content-templates

        public DataTemplate? StorageViewTemplate { get; set; }

        public DataTemplate? AboutViewTemplate { get; set; }

        #endregion

        protected override DataTemplate? SelectTemplateCore(object item, DependencyObject container)
        {
            // A null item also gets the storage template, so an empty content slot still shows
            // storage.
            if (item == null || item is StorageViewModel)
            {
                return StorageViewTemplate;
            }
            else if (item is AboutViewModel)
            {
                return AboutViewTemplate;
            }

            // Any other item type is left to the base selector's default choice.
            return base.SelectTemplateCore(item);
        }
    }
}
