/*
 * Login page that takes its LoginViewModel from the default service container, gives the view
 * model a reference back to the page, and sets the view model's IsActive flag on load and unload.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using IxreVex.Client.WinUI.ViewModels;

namespace IxreVex.Client.WinUI.Views;
public sealed partial class LoginView : Page
{
    public LoginViewModel ViewModel
    {
        get;
        private set;
    }

    public LoginView()
    {
        InitializeComponent();
        // If LoginViewModel is not registered, the `!` hides a null, and the next line throws
        // NullReferenceException.
        ViewModel = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetService<LoginViewModel>()!;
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
