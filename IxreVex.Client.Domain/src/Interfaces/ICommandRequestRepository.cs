/*
 * Declares asynchronous storage operations for CommandRequest entities: add, upsert, lookup,
 * delete one, delete a batch, delete by local virtual file id, and batched reads ordered by
 * creation date.
 */
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.Domain.Interfaces;

public interface ICommandRequestRepository
{
    Task<string> AddCommandRequest(CommandRequest commandRequest);
    Task DeleteCommandRequest(CommandRequest commandRequest);
    Task<List<CommandRequest>> GetCommandRequests();
    Task DeleteCommandRequestsByLocalVirtualFileId(string localVirtualFileId);
    Task UpsertCommandRequest(CommandRequest commandRequest);
    /// <summary>
    /// A null result means no request matched the id.
    /// </summary>
    Task<CommandRequest?> GetCommandRequestByLocalVirtualFileId(string localVirtualFileId);
    /// <summary>
    /// Results depend on all three values together.
    /// </summary>
    Task<CommandRequest?> GetCommandRequestByLocalVirtualFileIdAndCommandName(string tempVirtualFileId, string commandName, string fullPath);
    Task DeleteCommandRequests(List<CommandRequest> batch);
    Task<bool> HasAnyCommandRequests(string fullPath);

    /// <summary>
    /// The caller supplies the last creation date and last id it has seen, plus a batch size; the
    /// token defaults to none.
    /// </summary>
    Task<List<CommandRequest>> GetNextBatchOrderedByCreationDate(DateTime lastCreatedDate, string lastId, int batchSize, CancellationToken ct = default);
}
