/*
 * Main page code-behind: takes the main view model from the shared container, makes it the binding
 * source, and flips its active flag on load and unload.
 */
using Microsoft.UI.Xaml.Controls;
using IxreVex.Client.WinUI.ViewModels;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Input;
using Windows.Foundation;
using Microsoft.UI.Windowing;
using WinUIEx;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using WinRT.Interop;
using Microsoft.UI.Xaml.Markup;

namespace IxreVex.Client.WinUI.Views;

public sealed partial class MainView : Page
{
    public MainView()
    {
        InitializeComponent();

        ViewModel = Ioc.Default.GetService<MainViewModel>();
        DataContext = ViewModel;
        // Gives the model a back-reference to this page.
        ViewModel.Page = this;
    }
    public MainViewModel ViewModel { get; private set; }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        // Set before OnLoad, so loading runs with the model active.
        ViewModel.IsActive = true;
        ViewModel.OnLoad();
    }
    private void Page_Unloaded(object sender, RoutedEventArgs e)
    {
        ViewModel.IsActive = false;
    }

}
