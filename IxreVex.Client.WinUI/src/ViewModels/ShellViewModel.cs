/*
 * Backs the app shell. It picks the logo and sets the window title from the skinning config, and
 * when the shell is activated it hands control to the splash page through the navigation service.
 */
using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Services;
using IxreVex.Client.WinUI.Interfaces;
using IxreVex.Client.WinUI.ViewModels.Bases;

namespace IxreVex.Client.WinUI.ViewModels;

public class ShellViewModel : PageViewModel
{
    private readonly ILogger<ShellViewModel> _logger;
    public INavigationService NavigationService { get; }

    private string _logoPath = "ms-appx:///Skinning/Logo.png";
    public string LogoPath
    {
        get => _logoPath;
        set
        {
            if (value == _logoPath)
                return;

            _logoPath = value;
            OnPropertyChanged(nameof(LogoPath));
        }
    }

    public string Title { get; set; }

    public ShellViewModel(
        INavigationService navigationService,
        ILogger<ShellViewModel> logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        NavigationService = navigationService;

        string logoPath = SkinningService.GetImagePath("Icon.ico");
        LogoPath = File.Exists(logoPath) ? $"file://{logoPath}" : "ms-appx:///Skinning/Logo.png";

        // The config is loaded only if the base class has not already set one, and Title reads
        // ProductName from whichever config is in place.
        if (SkinningConfig == null)
        {
            SkinningConfig = SkinningService.LoadConfig();
        }
        Title = SkinningConfig.ProductName;
    }

    protected override void OnActivated()
    {
        base.OnActivated();

        _logger.LogInformation("On activeted ShellViewModel. Navite to SplashViewModel");
        // The splash page is looked up by the full type name of SplashViewModel.
        NavigationService.NavigateTo(typeof(SplashViewModel).FullName);
    }
}
