/*
 * Stores a file command as a persisted CommandRequest record so it can be replayed later. The
 * handler maps the incoming BaseFileCommand to the entity with AutoMapper, sets the path on it and
 * adds it through the repository. For a new upload, it first looks for an existing record with the
 * same temporary virtual file id, command name and path, and skips the add if one is found. Any
 * exception is logged and not rethrown, so the sender never sees a failure.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Core.Controls.Commands.Files;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.CommandRequests;

public class AddCommandRequestCommand : IRequest
{
    public BaseFileCommand Request { get; set; }
    public string FullPath { get; set; } = string.Empty;
    /// <summary>
    /// Read only for a non-update UploadFileCommand, where it is both the duplicate-lookup key and
    /// the stored LocalVirtualFileId.
    /// </summary>
    public string TempVirtualFileId { get; set; }
    public bool IsUpdate { get; set; }
}

public class AddCommandRequestCommandHandler : IRequestHandler<AddCommandRequestCommand>
{
    private readonly ICommandRequestRepository _commandRequestRepository;
    private readonly ILogger<AddCommandRequestCommandHandler> _logger;
    private readonly IMapper _mapper;

    public AddCommandRequestCommandHandler(ICommandRequestRepository commandRequestRepository, ILogger<AddCommandRequestCommandHandler> logger, IMapper mapper)
    {
        _commandRequestRepository = commandRequestRepository;
        _logger = logger;
        _mapper = mapper;

    }

    public async Task Handle(AddCommandRequestCommand request, CancellationToken cancellationToken)
    {
        try
        {
            var commandRequest = _mapper.Map<CommandRequest>(request.Request);

            // This is an exact type match, so a subclass of UploadFileCommand skips the duplicate
            // check and keeps whatever LocalVirtualFileId the mapping produced.
            if (request.Request.GetType() == typeof(UploadFileCommand)
                && request.IsUpdate == false)
            {
                bool isNotEmptyAndMatchLocalVirtualFile = await _commandRequestRepository.GetCommandRequestByLocalVirtualFileIdAndCommandName(request.TempVirtualFileId,
                        "UploadFileCommand",
                        request.FullPath) != null;

                if (isNotEmptyAndMatchLocalVirtualFile)
                {
                    return;
                }

                commandRequest.LocalVirtualFileId = request.TempVirtualFileId;
            }

            commandRequest.FullPath = request.FullPath;          

            commandRequest.Id = await _commandRequestRepository.AddCommandRequest(commandRequest) ?? string.Empty;


        }
        catch (Exception ex)
        {
            _logger.LogError("UpdateLocalVirtualFilesCommandHandler: Exception occurred while adding command request. " + ex.Message);
        }
    }
}
