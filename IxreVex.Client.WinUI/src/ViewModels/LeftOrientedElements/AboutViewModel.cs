/*
 * Supplies the About panel with the installed package's version and a product name for binding.
 * The constructor builds the version from the package identity and overwrites the product name
 * with the skinning config's value, so the field initializer's value is replaced once construction
 * finishes.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using MediatR;
using IxreVex.Client.WinUI.ViewModels.Bases;
using IxreVex.Client.WinUI.Helpers;

namespace IxreVex.Client.WinUI.ViewModels.LeftOrientedElements
{
    public class AboutViewModel : PageViewModel
    {
    private readonly IMediator _mediator;

    // Expose the Version property publicly for data binding
    public string Version
    {
        get => _version;
        set => _version = value;
    }

    // Expose the ProductName property publicly for data binding
    public string ProductName
    {
        get => _productName;
        set
        {
            if (_productName != value)
            {
                _productName = value;
                OnPropertyChanged(nameof(ProductName));
            }
        }
    }

    private string _version = string.Empty;
    private string _productName = AssemblyHelper.GetProductVersion();

    public AboutViewModel(IMediator mediator)
    {
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));

        // Initialize the version number
        var version = Windows.ApplicationModel.Package.Current.Id.Version;
        Version = $"{version.Major}.{version.Minor}.{version.Build}";
        // Writes the field directly, so no change notification is raised, and SkinningConfig must
        // already be set or construction throws.
        _productName = SkinningConfig.ProductName;
    }
}
}
