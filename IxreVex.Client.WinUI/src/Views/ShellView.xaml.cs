/*
 * Hosts the app shell. It takes its view model from the default service container and gives it the
 * page's frame for navigation and a reference back to the page. It also puts the custom title bar
 * on the root window. Loading and unloading the page turn the view model's IsActive flag on and
 * off.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using IxreVex.Client.WinUI.Helpers;
using IxreVex.Client.WinUI.ViewModels;

namespace IxreVex.Client.WinUI.Views;

public sealed partial class ShellView : Page
{
    public ShellViewModel ViewModel
    {
        get;
    }

    public ShellView()
    {
        this.InitializeComponent();
        ViewModel = Ioc.Default.GetService<ShellViewModel>();
        ViewModel.NavigationService.Frame = RootFrame;
        ViewModel.Page = this;

		App.RootWindow.SetTitleBar(AppTitleBar);
		App.RootWindow.Activated += RootWindow_Activated;

        AppTitleBarText.Text = ViewModel.Title;
	}

	private void RootWindow_Activated(object sender, WindowActivatedEventArgs args)
	{
		// Each time the window is activated, the shared App.AppTitlebar is pointed back at this
		// page's title text.
		App.AppTitlebar = AppTitleBarText;
	}

	private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        ViewModel.IsActive = true;
        TitleBarHelper.UpdateTitleBar(RequestedTheme);
    }

	private void Page_Unloaded(object sender, RoutedEventArgs e)
	{
		ViewModel.IsActive = false;
	}
}
