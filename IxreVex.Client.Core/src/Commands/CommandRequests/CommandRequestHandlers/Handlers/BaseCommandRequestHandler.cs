/*
 * Provides the common run sequence for typed command request handlers. Execute deserializes the
 * stored JSON into T and records progress in the session log around the subclass's ExecuteCommand.
 * On success it may mark the local file as an in-sync cloud placeholder, and it queues an
 * EndUpload task when that marking fails. Subclasses supply the command name, path, placeholder
 * flag, log update and the command itself, and they read the request from JsonRequest, which
 * Execute sets before calling any of them.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Models;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Models;
using IxreVex.Client.Common.Models.DTOs.Files;
using IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers.Interfaces;
using IxreVex.Client.Data.Entities;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using static Vanara.PInvoke.CldApi;

namespace IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers.Handlers;

public abstract class BaseCommandRequestHandler<T> : ICommandRequestHandler
{
    private ILogger _logger;
    private IFileOperationsQueueService _fileOperationsQueueService;
    protected BaseCommandRequestHandler(ILogger logger,
        IFileOperationsQueueService fileOperationsQueueService)
    {
        _logger = logger;
        _fileOperationsQueueService = fileOperationsQueueService;
    }

    /// <summary>
    /// These properties call the abstract getters on every access, so their values can depend on
    /// the current JsonRequest.
    /// </summary>
    public string CommandName => GetCommandName();

    public string FullPath => GetFullpath();

    public bool ShouldUpdatePlaceholder => GetShouldUpdatePlaceholder();

    protected T JsonRequest { get; set; }

    protected abstract string GetCommandName();
    protected abstract string GetFullpath();
    protected abstract bool GetShouldUpdatePlaceholder();
    protected abstract Task UpdateSessionLog(ActionStatus status);
    protected abstract Task<(bool success, ApplicationErrorType? error)> ExecuteCommand();

    /// <summary>
    /// Returns true when the caller may drop the request, which happens on success or on a failure
    /// whose status is Deleted. It returns false for a null deserialized request, for other
    /// failures and for any exception, so the request stays eligible for retry.
    /// </summary>
    public async Task<bool> Execute(string json,
        CommandRequest originalRequest, CancellationToken cancellationToken)
    {
        try
        {
            JsonRequest = JsonConvert.DeserializeObject<T>(json);

            if (JsonRequest == null)
            {
                return false;
            }

            await UpdateSessionLog(ActionStatus.InProgress);

            (bool success, ApplicationErrorType? error) = await ExecuteCommand();

            if (success)
            {
                await UpdateSessionLog(ActionStatus.Complete);

                if (ShouldUpdatePlaceholder
                    && !UpdatePlaceholder())
                {
                    _fileOperationsQueueService.EnqueueTask(new QueueTask() { Type = OperationType.EndUpload, FullPath = FullPath });
                }
            }
            else
            {
                // A failure without an error is logged as Failed.
                await UpdateSessionLog(error?.Status ?? ActionStatus.Failed);

                if (error?.Status == ActionStatus.Deleted) 
                {
                    return true;
                }
            }

            return success;
        }
        catch (Exception ex)
        {
            _logger.LogError($"{typeof(T)}: {CommandName} failed. Message: " + ex.Message);
            
            return false;
        }
    }

    /// <summary>
    /// Fills DeviceId only when it is null or empty, then modifies and returns the same dto.
    /// </summary>
    protected PutClientJournalDto UpdateClientJournalDtoWithDeviceId(PutClientJournalDto dto, string deviceId)
    {

        if (string.IsNullOrEmpty(dto.DeviceId))
        {
            dto.DeviceId = deviceId;
        }

        return dto;
    }

    /// <summary>
    /// Returns false for an empty path, and Execute then queues EndUpload. Returns true when the
    /// file no longer exists, since there is nothing to mark. Otherwise the result is whether
    /// setting the Windows cloud-file in-sync state succeeded.
    /// </summary>
    private bool UpdatePlaceholder()
    {
        if (string.IsNullOrEmpty(FullPath))
        {
            return false;
        }

        bool updated;

        if (!File.Exists(FullPath))
        {

            return true;
        }

        using var placeholder = new ExtendedPlaceholderState(FullPath);
        placeholder.ConvertToPlaceholder(true, _logger);

        bool markInSync = placeholder.SetInSyncState(CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_IN_SYNC);
        placeholder.Reload();
        updated = markInSync;

        return updated;
    }

}
