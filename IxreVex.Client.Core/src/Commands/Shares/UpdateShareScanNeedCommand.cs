/*
 * Sets or clears the needs-scan flag of a share, chosen by id, through the share repository. There
 * is no try block, so any repository exception reaches the caller.
 */
using MediatR;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Core.Controls.Commands.Shares
{
    public class UpdateShareScanNeedCommand : IRequest
    {
        public string ShareId { get; set; }
        public bool IsNeedScan { get; set; }
    }

    public class UpdateShareScanNeedCommandHandler(IShareRepository shareRepository)
        : IRequestHandler<UpdateShareScanNeedCommand>
    {
        private readonly IShareRepository _shareRepository = shareRepository;

        public async Task Handle(UpdateShareScanNeedCommand request, CancellationToken cancellationToken)
        {
            await _shareRepository.UpdateIsScanNeedAsync(request.ShareId, request.IsNeedScan);

        }


    }
}
