/*
 * Exposes footer visibility flags and a support-link command, read once from the skinning
 * configuration when the view model is built. The constructor loads SkinningConfig only if the
 * base has none yet, then copies its two flags. Running ContactSupportCommand sends an
 * OpenUrlCommand through the mediator with the configured support URL.
 */
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Services;
using IxreVex.Client.Core.Controls.Commands.Url;
using IxreVex.Client.WinUI.ViewModels.Bases;

namespace IxreVex.Client.WinUI.ViewModels.RightOrientedElements;

public class FooterViewModel : PageViewModel
{
    private readonly IMediator _mediator;
    private readonly ILogger<FooterViewModel> _logger;
    public IAsyncRelayCommand ContactSupportCommand { get; }
    public bool PoweredByIsVisible { get; }
    public bool SupportLinkIsVisible { get; }
    public bool IsBorderVisible { get; } = true;

    public FooterViewModel(IMediator mediator, ILogger<FooterViewModel> logger)
    {
        _mediator = mediator;
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        ContactSupportCommand = new AsyncRelayCommand(OpenOnlineHelpDeskInBrowser);
        if (SkinningConfig == null) 
        {
            SkinningConfig = SkinningService.LoadConfig();
        }
        PoweredByIsVisible = SkinningConfig.PoweredByIsVisible;
        SupportLinkIsVisible = SkinningConfig.SupportLinkIsVisible;
        // Overrides the true initializer, so the border is hidden when neither the powered-by text
        // nor the support link is shown.
        IsBorderVisible = PoweredByIsVisible || SupportLinkIsVisible;
    }

    private async Task OpenOnlineHelpDeskInBrowser()
    {
        // SupportUrl is read when the command runs, not cached at construction.
        await _mediator.Send(new OpenUrlCommand { Url = SkinningConfig.SupportUrl });
    }
}
