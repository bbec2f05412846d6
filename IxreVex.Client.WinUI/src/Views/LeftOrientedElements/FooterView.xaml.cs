/*
 * Hosts the footer page: it pulls its view model from the shared service container, links that
 * model back to the page, and ties the model's IsActive flag to whether the page is loaded.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using FluentValidation;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using IxreVex.Client.WinUI.Extensions;
using IxreVex.Client.WinUI.ViewModels.LeftOrientedElements;

namespace IxreVex.Client.WinUI.Views.LeftOrientedElements
{
    public sealed partial class FooterView : Page
    {
        public FooterViewModel ViewModel { get; }

        public FooterView()
        {
            InitializeComponent();
            ViewModel = Ioc.Default.GetService<FooterViewModel>();
            // This is set after the model is resolved, so the model can reach this page.
            ViewModel.Page = this;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.IsActive = true;
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.IsActive = false;
        }
    }
}
