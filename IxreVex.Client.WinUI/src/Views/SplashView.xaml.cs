/*
 * Splash page that takes its view model from the default service container and gives it a
 * reference back to the page. It turns the view model's IsActive flag on when the page loads and
 * off when it unloads.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI.Xaml.Controls;
using IxreVex.Client.WinUI.ViewModels;

namespace IxreVex.Client.WinUI.Views;

public sealed partial class SplashView : Page
{
	public SplashViewModel ViewModel { get; }

	public SplashView()
	{
		this.InitializeComponent();
		ViewModel = Ioc.Default.GetService<SplashViewModel>();
		ViewModel.Page = this;
	}

	private void Page_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
	{
		ViewModel.IsActive = true;
	}

	private void Page_Unloaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
	{
		ViewModel.IsActive = false;
	}
}
