using Microsoft.UI.Xaml.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using IxreVex.Client.WinUI.Interfaces;
using IxreVex.Client.WinUI.ViewModels;
using IxreVex.Client.WinUI.Views;
using static System.String;

namespace IxreVex.Client.WinUI.Services;

/// <summary>
/// Maps view model keys to page types
/// By doing this we can use the page service to get the page type by key
/// </summary>
internal class PageService : IPageService
{
    /// <summary>
    /// Dictionary of pages
    /// </summary>
    private readonly Dictionary<string, Type> _pages = [];

    /// <summary>
    /// Constructor for PageService, here we register the pages
    /// </summary>
    public PageService()
    {
        // Each view model's full type name becomes the key; registering a key or page twice
        // throws.
        Configure<SplashViewModel, SplashView>();
        Configure<LoginViewModel, LoginView>();
        Configure<MainViewModel, MainView>();
    }

    /// <summary>
    /// Gets the type of the page by key
    /// </summary>
    /// <param name="key">The key of the page</param>
    /// <returns>The type of the page</returns>
    /// <exception cref="ArgumentException"/>
    public Type GetPageType(string key)
    {
        Type? pageType;
        // Reads take the same lock as registration.
        lock (_pages)
        {
            if (!_pages.TryGetValue(key, out pageType))
            {
                throw new ArgumentException($"Page not found: {key}. Did you forget to call PageService.Configure?");
            }
        }

        return pageType;
    }

    /// <summary>
    /// Configures the page by key
    /// </summary>
    /// <typeparam name="VM">The view model</typeparam> 
    /// <typeparam name="V">The view</typeparam>
    /// <exception cref="ArgumentException"/>
    private void Configure<VM, V>()
        where VM : ObservableObject
        where V : Page
    {
        lock (_pages)
        {
            string key = typeof(VM).FullName!;
            if (_pages.ContainsKey(key))
            {
                throw new ArgumentException($"The key {key} is already configured in PageService");
            }

            Type type = typeof(V);
            if (_pages.ContainsValue(type))
            {
                // Each page type may belong to one view model only.
                throw new ArgumentException($"This type is already configured with key {_pages.First(p => p.Value == type).Key}");
            }

            _pages.Add(key, type);
        }
    }
}
