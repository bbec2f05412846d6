/*
 * Moves a file on the server after making the request's parent id point at a server-known virtual
 * file. The handler first looks the parent up by server id. If that fails and the parent is not
 * the share root, it looks the parent up by local id, rewrites the Dto's ParrentId to the parent's
 * server Id and stores that Id as ParentId on the moved file's local record. It then calls the
 * base UpdateVirtualFileIdIfExists with keepRequestParent and sends the move through the file
 * cache service. A BadRequest still counts as success when the gateway already shows the file
 * under the requested parent. Every other response goes to HandleResponse.
 */
using MediatR;
using IxreVex.Client.ApiClient.Interfaces;
using IxreVex.Client.Common.Interfaces;
using IxreVex.Client.Common.Models;
using IxreVex.Client.Common.Models.DTOs.Files;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using Microsoft.Extensions.Logging;
using AutoMapper;
using System.Net;

namespace IxreVex.Client.Core.Controls.Commands.Files
{
    public class MoveFileCommand : BaseFileCommand, IRequest<(bool, ApplicationErrorType?)>
    {


    }

    public class MoveFileCommandHandler : BaseFileCommandHandler<MoveFileCommand>, IRequestHandler<MoveFileCommand, (bool, ApplicationErrorType?)>
    {
        private readonly IFileCacheService _fileCacheService;
        private readonly IClientGatewayService _clientGatewayService;

        public MoveFileCommandHandler(
            IFileCacheService fileCacheService,
            IClientGatewayService clientGatewayService,
            IInternetConnectionMonitorService internetConnectionMonitorService,
            ILogger<MoveFileCommandHandler> logger, IVirtualFileRepository virtualFileRepository) :
            base(logger, internetConnectionMonitorService, virtualFileRepository)
        {
            _fileCacheService = fileCacheService ?? throw new ArgumentNullException(nameof(fileCacheService));
            _clientGatewayService = clientGatewayService ?? throw new ArgumentNullException(nameof(clientGatewayService));
        }
        public async Task<(bool, ApplicationErrorType?)> Handle(MoveFileCommand request, CancellationToken cancellationToken)
        {
            _logger.LogInformation($"MoveFileCommandHandler: Attempting to move file for Share '{request.Share.Domain}'.");
            try
            {
                // Null-conditional access leaves this null when Dto or RfVirtualFile is missing,
                // and that null goes straight to the lookup below.
                var parentVirtualFileId = request?.Dto?.RfVirtualFile?.ParrentId;
                VirtualFile parentVirtualFile;
                parentVirtualFile = await _virtualFileRepository.GetVirtualFileById(parentVirtualFileId);
                if (parentVirtualFile == null)
                {
                    //this mean the parent virtual file is a local file which we need to update the server with the new id first of all the files 
                    if (request?.Dto?.RfVirtualFile?.ParrentId != request?.Dto?.RfVirtualFile?.ShareId)
                    {
                        // The lookup by local id is needed for a parent created on this client.
                        // Example: a parent with local id L whose record has server Id S turns the
                        // Dto's ParrentId from L into S.
                        parentVirtualFile = await _virtualFileRepository.GetVirtualFileByLocalVirtualFileId(parentVirtualFileId);
                        if (parentVirtualFile != null)
                        {
                            request.Dto.RfVirtualFile.ParrentId = parentVirtualFile.Id;

                            //update the file with the parent id 
                            var file = await _virtualFileRepository.GetVirtualFileById(request?.Dto?.RfVirtualFile?.InternalName);
                            if (file == null)
                            {
                                file = await _virtualFileRepository.GetVirtualFileByLocalVirtualFileId(request?.Dto?.RfVirtualFile?.InternalName);
                            }

                            if (file != null)
                            {
                                file.ParentId = parentVirtualFile?.Id;
                                _virtualFileRepository.UpdateVirtualFile(file);
                            }


                        }

                    }


                }


                if (parentVirtualFile != null)
                {
                    // The Dto is made to carry the resolved parent's Id, whichever lookup found
                    // it.
                    if (request?.Dto?.RfVirtualFile?.ParrentId != parentVirtualFile?.Id)
                    {
                        request.Dto.RfVirtualFile.ParrentId = parentVirtualFile.Id;
                    }

                }

                // This runs only after the parent is resolved, and it sets keepRequestParent; the
                // delete and rename handlers use the default.
                await UpdateVirtualFileIdIfExists(request, keepRequestParent: true);
                var response = await _fileCacheService.MoveFileAsync(request.Dto, request.Share.Domain);
                // A BadRequest is treated as success if the server already lists the file under
                // the new parent, for example when the move was applied earlier.
                if (response is { StatusCode: HttpStatusCode.BadRequest })
                {
                    // This asks the gateway for the file's current server record by InternalName
                    // within the share.
                    var parentId = await _clientGatewayService.GetVirtualFileAsync(request.Share.Domain, request.Share.Id, request.Dto.RfVirtualFile.InternalName);
                    // If the record is missing or lists another parent, the code falls through and
                    // HandleResponse receives the original BadRequest.
                    if (parentId != null && parentId.ParrentId == request.Dto.RfVirtualFile.ParrentId)
                    {
                        return (true, null);
                    }
                }

                return await HandleResponse(response, "MoveFileCommandHandler", request.Share.Domain);
            }
            catch (Exception ex)
            {
                // Share.Domain is read here as well, so a null Share throws again inside the
                // catch.
                _logger.LogError($"MoveFileCommandHandler: Exception occurred while moving file for Share '{request.Share.Domain}'. {ex.Message}");
                return (false, null);
            }
        }
    }
}
