/*
 * Resolves the About page's view model from the app's service container, hands it this page, and
 * toggles its IsActive flag as the page is loaded and unloaded.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using IxreVex.Client.WinUI.ViewModels.LeftOrientedElements;

namespace IxreVex.Client.WinUI.Views.LeftOrientedElements; 

public sealed partial class AboutView : Page {
    public AboutViewModel ViewModel { get; set; }

    public AboutView() {
        this.InitializeComponent();
        // The null-forgiving operator only silences the warning, so an unregistered view model
        // makes the next line throw.
        ViewModel = Ioc.Default.GetService<AboutViewModel>()!;
        ViewModel.Page = this;
    }

    private void Page_Loaded(object sender, RoutedEventArgs e) {
        ViewModel.IsActive = true;
    }

    private void Page_Unloaded(object sender, RoutedEventArgs e) {
        ViewModel.IsActive = false;
    }
}
