using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.WinUI.Extensions;
using IxreVex.Client.WinUI.Interfaces;
using IxreVex.Client.WinUI.ViewModels;
using IxreVex.Client.WinUI.ViewModels.Bases;

namespace IxreVex.Client.WinUI.Services;

/// <summary>
/// Wraps the root Frame; a navigation is skipped when it would reload the same page with the same
/// parameter.
/// </summary>
internal class NavigationService : INavigationService
{
    private readonly IPageService _pageService;
    private readonly ILogger<NavigationService> _logger;
    private object? _lastParameterUsed;
    private Frame? _frame;

    public event NavigatedEventHandler Navigated;

    public Frame? Frame
    {
        get
        {
            if (_frame == null)
            {
                // Lazily taken from the window content, so it stays null if that content is not a
                // Frame yet.
                _frame = App.RootWindow.Content as Frame;
                RegisterFrameEvents();
            }

            return _frame;
        }

        set
        {
            UnregisterFrameEvents();
            _frame = value;
            RegisterFrameEvents();
        }
    }

    public PageViewModel.LogoutPayload LogoutPayload { get; set; }

    public NavigationService(IPageService pageService, ILogger<NavigationService> logger)
    {
        _pageService = pageService;
        _logger = logger;
    }

    /// <summary>
    /// Called from the Frame property whenever the frame is taken or replaced.
    /// </summary>
    private void RegisterFrameEvents()
    {
        if (_frame != null)
        {
            _frame.Navigated += OnNavigated;
        }
    }

    private void UnregisterFrameEvents()
    {
        if (_frame != null)
        {
            _frame.Navigated -= OnNavigated;
        }
    }

    public bool NavigateTo(string pageKey, object? parameter = null, bool clearNavigation = false)
    {
        var pageType = _pageService.GetPageType(pageKey);

        // Navigates when the page type differs, or the parameter is non-null and differs from the
        // last one; a null parameter never forces a reload of the same page.
        if (_frame != null && (_frame.Content?.GetType() != pageType || (parameter != null && !parameter.Equals(_lastParameterUsed))))
        {
            // The Tag carries the clear-history flag to OnNavigated, which empties the back stack
            // once the new page is shown.
            _frame.Tag = clearNavigation;
            // Captured before navigating, since afterwards the frame holds the new page's view
            // model.
            var oldVM = _frame.GetPageViewModel();

            if (parameter is not null)
            {
                if (parameter is PageViewModel.LogoutPayload logoutPayload)
                {
                    LogoutPayload = logoutPayload;
                }
            }

            var navigated = _frame.Navigate(pageType, parameter);

            if (navigated)
            {
                _lastParameterUsed = parameter;

                if (oldVM is INavigationAware navigationAware)
                {
                    navigationAware.OnNavigatedFrom();
                }
            }

            // Logged even when Navigate returned false.
            _logger.LogInformation("Successfully navigated to " + pageKey);
            return navigated;
        }

        return false;
    }

    private void OnNavigated(object sender, NavigationEventArgs e)
    {
        if (sender is Frame frame)
        {
            if (frame.Tag is true)
            {
                frame.BackStack.Clear();
            }

            if (frame.GetPageViewModel() is INavigationAware navigationAware)
            {
                navigationAware.OnNavigatedTo(e.Parameter);
            }

            Navigated?.Invoke(sender, e);
        }
    }

    public void ReloadFrame()
    {
        if (_frame?.Content != null)
        {
            var currentPageType = _frame.Content.GetType();
            // Navigates without a parameter, so the reloaded page does not get the earlier one
            // back.
            _frame.Navigate(currentPageType);
            _logger.LogInformation($"Reloaded frame for page: {currentPageType}");
        }
        else
        {
            _logger.LogWarning("Frame reload attempted, but there is no current content.");
        }
    }

    public void HandleLoginResult(AuthenticationState authState)
    {
        _logger.LogInformation($"Handling login result: {authState}");

        // States not listed cause no navigation.
        switch (authState)
        {
            case AuthenticationState.Authenticated:
            case AuthenticationState.AuthenticatedOffline:
                NavigateTo(typeof(MainViewModel).FullName!);
                break;
            case AuthenticationState.Failed:
            case AuthenticationState.Undetermined:
            case AuthenticationState.Blocked:
                NavigateTo(typeof(LoginViewModel).FullName!);
                break;
        }
    }
}
