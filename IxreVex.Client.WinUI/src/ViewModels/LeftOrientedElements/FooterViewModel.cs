/*
 * Backs the footer's two actions: opening the drive's root folder and opening the web app in a
 * browser. Each command only builds MediatR requests and sends them, and the handlers of those
 * requests do the opening. The constructor loads the skinning config if none is set yet. The
 * browser button's visibility is fixed from that config at construction and never changes
 * afterwards.
 */
using IxreVex.Client.WinUI.ViewModels.Bases;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using MediatR;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Core.Controls.Commands.Folder;
using IxreVex.Client.Core.Controls.Queries;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Core.Controls.Commands.Url;
using IxreVex.Client.Core.Controls.Queries.Authorization;
using IxreVex.Client.Core.Controls.Queries.DriveName;
using IxreVex.Client.Common.Services;
using IxreVex.Client.WinUI.Extensions;

namespace IxreVex.Client.WinUI.ViewModels.LeftOrientedElements
{
    public class FooterViewModel : PageViewModel
    {
        private readonly IMediator _mediator;
        private readonly ILogger<FooterViewModel> _logger;

        public IAsyncRelayCommand OpenFolderCommand { get; }
        public IAsyncRelayCommand OpenWebCommand { get; }
        public bool OpenBrowserIsVisible { get; }
        public string OpenBrowserTitle { get; } = StringResourceExtension.ProvideValue("l_OpenInBrowser");
        public FooterViewModel(IMediator mediator, ILogger<FooterViewModel> logger)
        {
            _mediator = mediator;
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            OpenFolderCommand = new AsyncRelayCommand(OpenRootFolder);
            OpenWebCommand = new AsyncRelayCommand(OpenInBrowser);

            // OpenInBrowser and the visibility flag below both read SkinningConfig, so it is
            // loaded here when still null.
            if (SkinningConfig == null)
                SkinningConfig = SkinningService.LoadConfig();

            OpenBrowserIsVisible = SkinningConfig.OpenBrowserIsVisible;
        }

        private async Task OpenInBrowser()
        {
            _logger.LogInformation("Open in browser");
            // Default target, kept when there is no session, no domain list or no primary domain.
            string openInBrowserUrl = SkinningConfig.OpenBrowserUrl;

            var authState = await _mediator.Send(new CheckAuthorizationQuery());
            // An offline session is still treated as having a session, so the user's domains are
            // queried in that case as well.
            if (authState == AuthenticationState.Authenticated || authState == AuthenticationState.AuthenticatedOffline)
            {
                var domains = await _mediator.Send(new GetUserDomainsQuery());
                if (domains != null)
                {
                    var primary = domains.FirstOrDefault(x => x.IsPrimary);
                    if (primary != null)
                        openInBrowserUrl  = $"https://app.{primary.Domain}";
                }
            }

            await _mediator.Send(new OpenUrlCommand { Url = openInBrowserUrl });
        }

        private async Task OpenRootFolder()
        {
            var path = await _mediator.Send(new GetDrivePathQuery());
            await _mediator.Send(new OpenFolderCommand { FolderPath = path });
            // Logged only after both sends complete, so nothing is logged if the query or the open
            // command throws.
            _logger.LogInformation("Open folder");
        }
    }
}
