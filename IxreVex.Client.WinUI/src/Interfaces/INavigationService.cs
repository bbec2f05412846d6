/*
 * Contract for page navigation within a WinUI Frame. It navigates by page key with an optional
 * parameter and can clear the history. It can also reload the frame, react to a login result and
 * expose a logout payload.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.WinUI.ViewModels.Bases;

namespace IxreVex.Client.WinUI.Interfaces;

public interface INavigationService
{
    event NavigatedEventHandler? Navigated;

    Frame? Frame { get; set; }

    bool NavigateTo(string pageKey, object? parameter = null, bool clearNavigation = false);

    void ReloadFrame();

    void HandleLoginResult(AuthenticationState authState);

    PageViewModel.LogoutPayload LogoutPayload { get; }
}
