/*
 * Replays every stored command request in one pass. Handle pages through the repository in batches
 * of up to 1000 and passes each record's JSON to the handler registered under its command name.
 * The last record of each batch becomes the cursor for the next call. Records that succeed or run
 * out of retries are collected and deleted in one call after paging ends, while failures with
 * retries left are saved back with a higher RetryNumber.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers.Interfaces;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.CommandRequests;

public class ExecCommandRequestCommand : IRequest
{
}

public class ExecCommandRequestCommandHandler : IRequestHandler<ExecCommandRequestCommand>
{
    private readonly ILogger<ExecCommandRequestCommandHandler> _logger;
    private readonly ICommandRequestRepository _commandRequestRepository;
    private readonly IVirtualFileRepository _virtualFileRepository;
    private readonly IShareRepository _shareRepository;
    private readonly Dictionary<string, ICommandRequestHandler> _handlers;
    /// <summary>
    /// A record is dropped once RetryNumber exceeds this value. Starting from 0, attempts one to
    /// three save the record back on failure, and the fourth attempt removes it whatever its
    /// result.
    /// </summary>
    private const int maxRetryNumber = 3;

    public ExecCommandRequestCommandHandler(
        ILogger<ExecCommandRequestCommandHandler> logger,
        ICommandRequestRepository commandRequestRepository,
        IVirtualFileRepository virtualFileRepository,
        IShareRepository shareRepository,
        IEnumerable<ICommandRequestHandler> handlers)
    {
        _logger = logger;
        _commandRequestRepository = commandRequestRepository;
        _virtualFileRepository = virtualFileRepository;
        _shareRepository = shareRepository;
        // This dictionary is case-sensitive, unlike CommandHandlerFactory's, and ToDictionary
        // throws on duplicate command names.
        _handlers = handlers.ToDictionary(h => h.CommandName);
    }

    public async Task Handle(ExecCommandRequestCommand request, CancellationToken cancellationToken)
    {
        int offset = 0;
        var deletedCommandRequests = new ConcurrentBag<CommandRequest>();

        // Initialize the cursor to the earliest possible point.
        DateTime lastCreationDate = DateTime.MinValue;
        string? lastId = null;

        while (true)
        {
            //take latest 1000
            List<CommandRequest> commandRequests = await _commandRequestRepository.GetNextBatchOrderedByCreationDate(lastCreationDate, lastId, 1000, cancellationToken);

            if (commandRequests == null || commandRequests.Count == 0)
            {
                break;
            }

            foreach (var commandRequest in commandRequests)
            {
                string? commandName = commandRequest.CommandName;
                string? json = commandRequest.RequestJson;

                // Records with no matching handler are skipped without touching RetryNumber, so
                // they stay in the store.
                if (!_handlers.TryGetValue(commandName, out var handler))
                {
                    _logger.LogWarning($"No handler found for command: {commandName}");
                    continue;
                }

                // The count is incremented before execution so it includes the attempt about to
                // run.
                commandRequest.RetryNumber++;
                var executed = await handler.Execute(json, commandRequest, cancellationToken).ConfigureAwait(false);
                if (executed || commandRequest.RetryNumber > maxRetryNumber)
                {
                    deletedCommandRequests.Add(commandRequest);

                    // Release the in-flight guard so the next scan can pick the file up.
                    UploadInFlightTracker.Release(commandRequest.FullPath);
                    // Only uploads get this warning; other commands that run out of retries are
                    // dropped without one.
                    if (!executed && commandRequest.RetryNumber > maxRetryNumber
                        && commandName == "UploadFileCommand")
                    {
                        _logger.LogWarning(
                            $"UploadFileCommand exhausted retries for \"{commandRequest.FullPath}\" " +
                            $"(LocalVirtualFileId: {commandRequest.LocalVirtualFileId}). " +
                            $"Dropping CommandRequest without VF cleanup or rescan.");
                    }
                }
                else
                {
                    // Saving the incremented RetryNumber is what makes the retry limit hold across
                    // runs.
                    await _commandRequestRepository.UpsertCommandRequest(commandRequest);
                }
            }

            // Move the cursor forward to the last element's values.
            var last = commandRequests[commandRequests.Count - 1];
            lastCreationDate = last.CreationDate;
            lastId = last.Id;

            offset += 1000;
        }

        if (!deletedCommandRequests.IsEmpty)
        {
            _logger.LogInformation($"Deleting {deletedCommandRequests.Count} commands from local DB");
            await _commandRequestRepository.DeleteCommandRequests(deletedCommandRequests.ToList());
        }
    }
}
