/*
 * Creates a public link for a file through the client gateway. It then either puts the full link
 * on the Windows clipboard or opens the default mail client with a new message whose body is the
 * link. A failure in creating the link, writing the clipboard or starting the process is logged
 * and reported as false; otherwise the result is true.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using IxreVex.Client.ApiClient.Interfaces;
using IxreVex.Client.Common.Models.DTOs;
using MediatR;
using Windows.ApplicationModel.DataTransfer;
using System.Net;

namespace IxreVex.Client.Core.Controls.Commands.PublicLink;

public class PublicLinkCommand : IRequest<bool>
{
    public CreatePublicLinkDto Dto { get; set; } = null!;
    public string Domain { get; set; } = null!;
    public bool CreatePublicLinkInClipboard { get; set; }
}

public class PublicLinkCommandHandler : IRequestHandler<PublicLinkCommand, bool>
{
    private readonly IClientGatewayService _clientGatewayService;
    private readonly ILogger<PublicLinkCommandHandler> _logger;

    public PublicLinkCommandHandler(IClientGatewayService clientGatewayService, ILogger<PublicLinkCommandHandler> logger)
    {
        _clientGatewayService = clientGatewayService ?? throw new ArgumentNullException
            (nameof(clientGatewayService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }


    public async Task<bool> Handle(PublicLinkCommand request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("PublicLinkCommandHandler: Attempting to create public link for file");

        try
        {
            var result = await _clientGatewayService.CreatePublicLinkAsync(request.Dto, request.Domain);

            if (request.CreatePublicLinkInClipboard)
            {
                // The data package holds only the link text, and it replaces the current clipboard
                // content.
                DataPackage dataPackage = new DataPackage();
                dataPackage.SetText(result.FullLink);
                Clipboard.SetContent(dataPackage);
            }
            else
            {
                // Encoding keeps characters in the link from ending the mailto body early; for
                // example ?id=1&x=2 becomes %3Fid%3D1%26x%3D2.
                var url = WebUtility.UrlEncode(result.FullLink);
                var mailUrl = $"mailto:?body={url}";

                var psi = new ProcessStartInfo
                {
                    FileName = mailUrl,
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("PublicLinkCommandHandler: Exception occurred creating public link. " + ex.Message);
            return false;
        }

        return true;
    }
}
