/*
 * Contract for reading, initializing, setting and applying the app's ElementTheme, with
 * asynchronous operations.
 */
using System.Threading.Tasks;
using Microsoft.UI.Xaml;

namespace IxreVex.Client.WinUI.Interfaces;

public interface IThemeSelectorService
{
    ElementTheme Theme { get; }

    Task InitializeAsync();

    Task SetThemeAsync(ElementTheme theme);

    Task SetRequestedThemeAsync();
}
