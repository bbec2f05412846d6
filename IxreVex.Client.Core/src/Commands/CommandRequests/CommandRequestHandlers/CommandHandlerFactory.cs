/*
 * Looks up a command request handler by command name, ignoring case, among all handlers supplied
 * by dependency injection.
 */
using MediatR;
using System.Collections.Generic;
using IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers.Handlers;
using System;
using System.Linq;
using IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers.Interfaces;

namespace IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers;

public class CommandHandlerFactory : ICommandHandlerFactory
{
    private readonly Dictionary<string, ICommandRequestHandler> _handlers;
    public CommandHandlerFactory(IEnumerable<ICommandRequestHandler> handlers)
    {
        // ToDictionary throws if two handlers share a CommandName ignoring case, so names must be
        // unique.
        _handlers = handlers.ToDictionary(h => h.CommandName, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns null for an unknown name.
    /// </summary>
    public ICommandRequestHandler? GetHandler(string commandName)
    {
        _handlers.TryGetValue(commandName, out var handler);
        return handler;
    }
}
