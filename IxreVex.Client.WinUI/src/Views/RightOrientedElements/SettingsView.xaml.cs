/*
 * Settings page that takes its view model from the default service container, binds it as data
 * context, gives it a back reference, and switches its IsActive flag on as the page loads and off
 * as it unloads.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using CommunityToolkit.Mvvm.DependencyInjection;

using IxreVex.Client.WinUI.ViewModels.RightOrientedElements;

namespace IxreVex.Client.WinUI.Views.RightOrientedElements;

public sealed partial class SettingsView : Page
{
    public SettingsViewModel ViewModel { get; private set; }

    public SettingsView()
    {
        InitializeComponent();

#pragma warning disable

        // GetService yields null for an unregistered type, so SettingsViewModel must be registered
        // before this page is constructed.
        ViewModel = Ioc.Default.GetService<SettingsViewModel>();

#pragma warning restore

        DataContext = ViewModel;
        ViewModel.Page = this;
    }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        ViewModel.IsActive = true;
        ViewModel.OnLoaded();
    }

    private void Page_Unloaded(object sender, RoutedEventArgs e)
    {
        ViewModel.IsActive = false;
    }
}
