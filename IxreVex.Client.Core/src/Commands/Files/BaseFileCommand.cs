using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Interfaces;
using IxreVex.Client.Common.Models;
using IxreVex.Client.Common.Models.DTOs.Files;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Core.Controls.Commands.Files;

public class BaseFileCommand
{
    public PutClientJournalDto Dto { get; set; } = null!;
    public Share Share { get; set; } = null!;
}

public abstract class BaseFileCommandHandler<TCommand> where TCommand : BaseFileCommand
{
    protected readonly ILogger _logger;
    protected readonly IInternetConnectionMonitorService _internetConnectionMonitorService;
    protected readonly IVirtualFileRepository _virtualFileRepository;

    protected BaseFileCommandHandler(ILogger logger, IInternetConnectionMonitorService internetConnectionMonitorService, IVirtualFileRepository virtualFileRepository)
    {
        _logger = logger;
        _internetConnectionMonitorService = internetConnectionMonitorService;
        _virtualFileRepository = virtualFileRepository;
    }

    /// <summary>
    /// fix for:
    /// problem nastao jer je kreirao virutalnu datoteku klijent
    /// i jer ce dozvole na klijentu prednost imati u odnosu na dozvole server-a za mene VirtualFileId je i dalje lokalni
    /// ovo treba konvertovati u server i zbog ProcessFileEvents i ApiClientGatewayService
    /// </summary>
    /// <param name="request"></param>
    /// <param name="keepRequestParent">true where the caller has already set the server id of a new parent</param>
    /// <returns></returns>
    protected async Task UpdateVirtualFileIdIfExists(BaseFileCommand request, bool keepRequestParent = false)
    {
        string virtualFileId = request.Dto.RfVirtualFile.InternalName;
        var virtualFile = await _virtualFileRepository.GetVirtualFileById(virtualFileId);
        if (virtualFile == null)
        {
            virtualFile = await _virtualFileRepository.GetVirtualFileByLocalVirtualFileId(virtualFileId);
            if (virtualFile != null)
            {
                request.Dto.RfVirtualFile.InternalName = virtualFile.Id; // assigne server file id
                if (!keepRequestParent)
                    request.Dto.RfVirtualFile.ParrentId = virtualFile.ParentId; // asign server parrentId

            }
        }
    }

    /// <summary>
    /// Maps a response to success or a typed error. The internet check runs only after a failed
    /// status, so an offline state is reported before the status code.
    /// </summary>
    protected async Task<(bool Success, ApplicationErrorType? ErrorType)> HandleResponse(
        HttpResponseMessage response, string handlerName, string domain,
        Func<Task>? onSuccess = null)
    {
        if (response == null)
            return (false, new ServerUnavailableError());

        if (response.IsSuccessStatusCode)
        {
            if (onSuccess != null)
            {
                // The success callback runs before the success is logged, and an exception from it
                // propagates to the caller.
                await onSuccess();
            }

            _logger.LogInformation($"{handlerName}: Operation succeeded for domain '{domain}'.");
            return (true, null);
        }

        if (!_internetConnectionMonitorService.IsConnected)
            return (false, new NoInternetConnectionError());

        return response.StatusCode switch
        {
            System.Net.HttpStatusCode.BadRequest => (false, new BadRequestError()),
            System.Net.HttpStatusCode.Forbidden => (false, new ForbiddenError()),
            _ => (false, null)
        };
    }
}
