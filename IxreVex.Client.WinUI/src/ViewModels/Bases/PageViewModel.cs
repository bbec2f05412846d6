/*
 * Base view model that pulls its navigation, mediator and logger services from the Ioc.Default
 * container rather than through constructor arguments. It loads the skinning configuration into a
 * static field and derives the page colours from it. It also gives pages shared actions: reloading
 * the main view, restarting the process and navigating to the splash view for logout.
 * ForceSelectedTab and SkinningConfig are static, so every page view model shares the same values.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml.Controls;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Common.Models.DTOs.Skinning;
using IxreVex.Client.Common.Services;
using IxreVex.Client.WinUI.Helpers;
using IxreVex.Client.WinUI.Interfaces;
using IxreVex.Client.WinUI.Models;
using System.ComponentModel;
using System.Diagnostics;

namespace IxreVex.Client.WinUI.ViewModels.Bases;

public class PageViewModel : ObservableRecipient, INotifyPropertyChanged
{
	protected readonly INavigationService _navigationService;
	private readonly ILogger<PageViewModel> _logger;
	private readonly IMediator _mediator;
	/// <summary>
	/// Static, so a tab name requested in Reload outlives the view model that set it.
	/// </summary>
	protected static TabItem ForceSelectedTab;
	/// <summary>
	/// Static and reloaded by every PageViewModel constructor, so the latest load is shared by all
	/// pages.
	/// </summary>
	protected static SkinningConfigDto SkinningConfig;
	private bool _isLoading;
	public bool IsLoading
	{
		get => _isLoading;
		set
		{
			_isLoading = value;
			OnPropertyChanged(nameof(IsLoading));
		}
	}

	private string _message;
	public string Message
	{
		get => _message;
		set
		{
			_message = value;
			OnPropertyChanged(nameof(Message));
		}
	}

	private string _backgroundColor;
	public string BackgroundColor
	{
		get => _backgroundColor;
		set
		{
			_backgroundColor = value;
			OnPropertyChanged(nameof(BackgroundColor));
		}
	}

	private string _foregroundColor;
	public string ForegroundColor
	{
		get => _foregroundColor;
		set
		{
			_foregroundColor = value;
			OnPropertyChanged(nameof(ForegroundColor));
		}
	}

	private string _buttonColor;
	public string ButtonColor
	{
		get => _buttonColor;
		set
		{
			_buttonColor = value;
			OnPropertyChanged(nameof(ButtonColor));
		}
	}

	public Page Page { get; set; }
	private const int COLOR_PALETE_DISTANCE = 12;

	public PageViewModel()
	{
		// Services are resolved from the global container, so derived classes can have their own
		// constructor parameters without passing these through.
		_navigationService = Ioc.Default.GetService<INavigationService>();
		_mediator = Ioc.Default.GetService<IMediator>();
		_logger = Ioc.Default.GetService<ILogger<PageViewModel>>();
		LoadConfiguration();

		ButtonColor = SkinningConfig.Color;
		// Asks for two colours spaced by COLOR_PALETE_DISTANCE from the skin colour; when fewer
		// than two come back, foreground and background stay unset.
		var colorPalette = ColorHelper.GenerateHexColorPalette(SkinningConfig.Color, 2, COLOR_PALETE_DISTANCE);
		if (colorPalette.Count > 1)
		{
			ForegroundColor = colorPalette[0];
			BackgroundColor = colorPalette[1];
		}
	}

	/// <summary>
	/// Public wrapper over the base notifier, letting outside code raise PropertyChanged for this
	/// view model.
	/// </summary>
	public void OnPropertyChanged(string properyName)
	{
		base.OnPropertyChanged(properyName);
	}

	protected void Reload(string forceSelectedTabName = null, bool isInitialLoad = false)
	{
		// The back stack is cleared in both branches, so back navigation cannot return to pages
		// shown before the reload.
		App.RootFrame.BackStack.Clear();
		if (!isInitialLoad)
		{
			_navigationService.ReloadFrame();
			_navigationService.NavigateTo(typeof(MainViewModel).FullName, null, false);
		}

		if (forceSelectedTabName != null)
		{
			ForceSelectedTab = new TabItem()
			{
				Name = forceSelectedTabName
			};
		}
	}

	protected void Restart()
	{
		// Starts a new copy of the current executable before exiting, so the app comes back up as
		// a fresh process.
		Process.Start(Process.GetCurrentProcess().MainModule.FileName);
		Microsoft.UI.Xaml.Application.Current.Exit();
	}

	protected async Task Logout(AuthenticationState authenticationState, bool showMessage = true)
	{
		// The payload marks this as a logout and carries whether to show a message and the
		// authentication state to the splash view.
		_navigationService.NavigateTo(typeof(SplashViewModel).FullName, new LogoutPayload(true, showMessage, authenticationState), false);
	}

	private void LoadConfiguration()
	{
		SkinningConfig = SkinningService.LoadConfig();
	}

	public sealed record LogoutPayload(bool IsLogoutProces, bool ShowMessage, AuthenticationState AuthenticationState);
}
