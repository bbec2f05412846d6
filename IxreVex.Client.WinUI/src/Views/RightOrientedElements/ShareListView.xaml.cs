/*
 * Code-behind for a page that lists shares. It resolves its view model from the default service
 * container and gives the view model a reference back to the page. It switches the view model's
 * IsActive on while the page is loaded. It forwards taps and the Enter key on list items to view
 * model methods, passing the share bound to the element that raised the event.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using IxreVex.Client.Common.Models.DTOs.Shares;
using IxreVex.Client.WinUI.ViewModels.RightOrientedElements;
using Windows.System;
using CommunityToolkit.Mvvm.DependencyInjection;
using WinUIEx;

namespace IxreVex.Client.WinUI.Views.RightOrientedElements
{
    public sealed partial class ShareListView : Page
    {
        public ShareListViewModel ViewModel { get; private set; }

        public ShareListView()
        {
            InitializeComponent();
            // Must be registered in the container before the page is built, or the next line
            // throws.
            ViewModel = Ioc.Default.GetService<ShareListViewModel>();

            ViewModel.Page = this;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Unloading sets this back to false, so it stays true only while the page is loaded.
            ViewModel.IsActive = true;
        }
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.IsActive = false;
        }

        private void ListView_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Marking the tap handled stops it from bubbling to the handlers of parent elements.
            e.Handled = true;

            // A tap on an element whose DataContext is not a share is ignored.
            var shareInfo = (sender as FrameworkElement)?.DataContext as ShareViewModelDto;
            if (shareInfo != null)
            {
                ViewModel.OnShareItemClicked(shareInfo);
            }
        }

        private void On_Rename_Tapped(object sender, TappedRoutedEventArgs e)
        {
            e.Handled = true;

            var shareInfo = (sender as FrameworkElement)?.DataContext as ShareViewModelDto;
            if (shareInfo != null)
            {
                // True opens the rename editor for this share; the cancel handler passes false to
                // close it.
                ViewModel.OnOpenCloseRenameClicked(shareInfo, true);
            }
        }

        private void On_Cancel_Rename_Tapped(object sender, TappedRoutedEventArgs e)
        {
            e.Handled = true;

            var shareInfo = (sender as FrameworkElement)?.DataContext as ShareViewModelDto;
            if (shareInfo != null)
            {
                ViewModel.OnOpenCloseRenameClicked(shareInfo, false);
            }
        }

        private void Handle_Rename(object sender, TappedRoutedEventArgs e)
        {
            e.Handled = true;

            var shareInfo = (sender as FrameworkElement)?.DataContext as ShareViewModelDto;
            if (shareInfo != null)
            {
                ViewModel.UpdateLocalShareName(shareInfo);
            }
        }

        private void TextBox_KeyDown(object sender, KeyRoutedEventArgs e)
        {
            // Other keys stay unhandled, so typing in the box still works.
            if (e.Key == VirtualKey.Enter)
            {
                e.Handled = true;

                var shareInfo = (sender as FrameworkElement)?.DataContext as ShareViewModelDto;
                if (shareInfo != null)
                {
                    ViewModel.UpdateLocalShareName(shareInfo);
                }
            }
        }
    }
}
