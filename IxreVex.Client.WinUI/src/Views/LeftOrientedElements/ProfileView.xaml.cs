/*
 * Hosts a profile page whose view model is resolved from the shared service container; the page
 * hands itself to the model, then turns the model's IsActive flag on while loaded and off once
 * unloaded.
 */
using Microsoft.UI.Xaml.Controls;

using IxreVex.Client.WinUI.ViewModels.LeftOrientedElements;
using Microsoft.UI.Xaml;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace IxreVex.Client.WinUI.Views.LeftOrientedElements
{
    public sealed partial class ProfileView : Page
    {
        public ProfileViewModel ViewModel { get; private set; }

        public ProfileView()
        {
            InitializeComponent();
            // If ProfileViewModel is not registered, the null-forgiving operator lets a null
            // through, and it fails at the next line.
            ViewModel = Ioc.Default.GetService<ProfileViewModel>()!;
            ViewModel.Page = this;
        }

        void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.IsActive = true;
        }

        void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.IsActive = false;
        }
    }
}
