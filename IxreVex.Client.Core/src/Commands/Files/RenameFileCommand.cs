/*
 * Renames a file on the server and then brings the local record's name into line. Handle calls the
 * base UpdateVirtualFileIdIfExists first, then sends the Dto to the file cache service under the
 * share's domain. The response goes to the base HandleResponse with a callback. That callback maps
 * the Dto's RfVirtualFile to a VirtualFile and writes its PublicName to the local record with the
 * same Id. Exceptions are logged and returned as (false, null).
 */
using MediatR;
using IxreVex.Client.ApiClient.Interfaces;
using IxreVex.Client.Common.Interfaces;
using IxreVex.Client.Common.Models;
using IxreVex.Client.Common.Models.DTOs.Files;
using IxreVex.Client.Domain.Interfaces;
using Microsoft.Extensions.Logging;
using AutoMapper;
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.Core.Controls.Commands.Files
{
    public class RenameFileCommand : BaseFileCommand, IRequest<(bool, ApplicationErrorType?)>
    {

    }

    public class RenameFileCommandHandler : BaseFileCommandHandler<RenameFileCommand>, IRequestHandler<RenameFileCommand, (bool, ApplicationErrorType?)>
    {

        private readonly IFileCacheService _fileCacheService;
        private readonly IMapper _mapper;

        public RenameFileCommandHandler(
            IFileCacheService fileCacheService,
            IInternetConnectionMonitorService internetConnectionMonitorService,
            ILogger<RenameFileCommandHandler> logger, ICommandRequestRepository commandRequestRepository, 
            IVirtualFileRepository virtualFileRepository,
            IMapper mapper, IMediator mediator) :
            base(logger, internetConnectionMonitorService,  virtualFileRepository)
        {
            _mapper = mapper;
            _fileCacheService = fileCacheService;
        }

        public async Task<(bool, ApplicationErrorType?)> Handle(RenameFileCommand request, CancellationToken cancellationToken)
        {
            _logger.LogInformation($"RenameFileCommandHandler: Attempting to rename file for Share '{request.Share.Domain}'.");
            // Nothing assigns this, so the catch always returns a null error type.
            ApplicationErrorType? error = null;

            try
            {
                await UpdateVirtualFileIdIfExists(request);
                var response = await _fileCacheService.RenameFileAsync(request.Dto, request.Share.Domain);
                // The local rename lives in the callback, so the base handler decides from the
                // server response whether it runs.
                return await HandleResponse(response, "RenameFileCommandHandler", request.Share.Domain, async () =>
                {
                    // The mapping needs an AutoMapper profile from the RfVirtualFile type to
                    // VirtualFile, and only the mapped Id and PublicName are used afterwards.
                    var virtualFile = _mapper.Map<VirtualFile>(request.Dto.RfVirtualFile);
                    await _virtualFileRepository.UpdateVirtualFileName(virtualFile.Id, virtualFile.PublicName);

                });



            }
            catch (Exception ex)
            {
                _logger.LogError($"RenameFileCommandHandler: Exception occurred while renaming file for Share '{request.Share.Domain}'. {ex.Message}");
                return (false, error);
            }
        }
    }
}
