/*
 * A handler for one named command, run with a JSON payload and its originating request.
 */
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers.Interfaces
{
    public interface ICommandRequestHandler
    {
        string CommandName { get; }
        Task<bool> Execute(string json, CommandRequest originalRequest, CancellationToken cancellationToken);
    }
}
