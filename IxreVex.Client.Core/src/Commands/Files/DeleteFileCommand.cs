/*
 * Deletes a file on the server and then removes its local traces, all through MediatR. Handle
 * first calls the base helper UpdateVirtualFileIdIfExists on the request, then asks the file cache
 * service to delete the Dto under the share's domain. The response goes to the base HandleResponse
 * with a callback that sends two further commands: one removes the placeholder and the next
 * permanently deletes the local virtual file record. Any exception ends the request as (false,
 * null).
 */
using MediatR;
using IxreVex.Client.ApiClient.Interfaces;
using IxreVex.Client.Common.Interfaces;
using IxreVex.Client.Common.Models.DTOs.Files;
using IxreVex.Client.Common.Models;
using IxreVex.Client.Core.Controls.Commands.CloudDrive;
using IxreVex.Client.Domain.Interfaces;
using Microsoft.Extensions.Logging;
using AutoMapper;


namespace IxreVex.Client.Core.Controls.Commands.Files
{
    /// <summary>
    /// Adds no members of its own; the handler reads Share and Dto, which come from
    /// BaseFileCommand.
    /// </summary>
    public class DeleteFileCommand : BaseFileCommand, IRequest<(bool, ApplicationErrorType?)>
    {


    }

    public class DeleteFileCommandHandler : BaseFileCommandHandler<DeleteFileCommand>, IRequestHandler<DeleteFileCommand, (bool, ApplicationErrorType?)>
    {
        private readonly IFileCacheService _fileCacheService;
        private readonly IMediator _mediator;

        /// <summary>
        /// Only the file cache service and the mediator are kept here and checked for null; the
        /// logger, connection monitor and virtual file repository go to the base handler.
        /// </summary>
        public DeleteFileCommandHandler( 
            IFileCacheService fileCacheService,
            IInternetConnectionMonitorService internetConnectionMonitorService, 
            ILogger<DeleteFileCommandHandler> logger, ICommandRequestRepository 
            commandRequestRepository, IVirtualFileRepository virtualFileRepository,
            IMapper mapper, IMediator mediator) : 
            base(logger, internetConnectionMonitorService, virtualFileRepository)
        {
            _fileCacheService = fileCacheService ?? throw new ArgumentNullException(nameof(fileCacheService));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }
        public async Task<(bool, ApplicationErrorType?)> Handle(DeleteFileCommand request, CancellationToken cancellationToken)
        {
            _logger.LogInformation($"DeleteFileCommandHandler: Attempting to delete file for domain '{request.Share.Domain}'");
            try
            {
                await UpdateVirtualFileIdIfExists(request);
                // Sent after the id step above, so the server call uses the Dto as that helper
                // left it.
                var response = await _fileCacheService.DeleteFileAsync(request.Dto, request.Share.Domain);

                return await HandleResponse(response, "DeleteFileCommandHandler", request.Share.Domain, async () =>
                {
                    // Both commands are keyed by the same InternalName; the placeholder goes
                    // first, and neither Send result is checked.
                    await _mediator.Send(new DeletePlaceholderCommand { Id = request.Dto.RfVirtualFile.InternalName });
                    await _mediator.Send(new DeletePermanentlyLocalVirtualFileCommand { Id = request.Dto.RfVirtualFile.InternalName });

                   


                });

            }
            catch (Exception ex)
            {
                _logger.LogError($"DeleteFileCommandHandler: Exception occurred while deleting file for Share '{request.Share.Domain}'. {ex.Message}");
                // No error type is reported for exceptions, so callers cannot tell this case from
                // a failure that carries no error type.
                return (false, null);
            }
        }
    }
}
