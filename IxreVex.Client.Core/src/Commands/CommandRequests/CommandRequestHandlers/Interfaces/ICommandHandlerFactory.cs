/*
 * Resolves a command request handler from its command name.
 */
namespace IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers.Interfaces
{
    public interface ICommandHandlerFactory
    {
        ICommandRequestHandler GetHandler(string commandName);
    }
}
