/*
 * Asks the session event repository whether a given message is recorded as failed, and answers
 * that through MediatR. Any exception from the repository becomes a false result.
 */
using MediatR;
using IxreVex.Client.Data;
using IxreVex.Client.Domain.Interfaces;
using System;
using System.Threading.Tasks;


namespace IxreVex.Client.Core.Controls.Commands.SessionEvents;
public class CheckIfFailedByMessageQuery : IRequest<bool>
{
    public string Message { get; set; }
}

public class CheckIfFailedByMessageQueryHandler : IRequestHandler<CheckIfFailedByMessageQuery, bool>
{
    private readonly ISessionEventRepository _sessionEventRepository;
    public CheckIfFailedByMessageQueryHandler(ISessionEventRepository sessionEventRepository)
    {
        _sessionEventRepository = sessionEventRepository ?? throw new ArgumentNullException(nameof(sessionEventRepository));

    }

    public async Task<bool> Handle(CheckIfFailedByMessageQuery request, CancellationToken cancellationToken)
    {
        try
        {
            return await _sessionEventRepository.CheckIfFailedByMessage(request.Message);
        }
        catch
        {
            // A repository error reads the same as "not failed", so callers get false in both
            // cases.
            return false;
        }


    }
}
