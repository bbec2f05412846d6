/*
 * Stores, finds and deletes command request rows. Each method opens its own DI scope and resolves
 * a context from it through the base helper, so no context or change tracking carries over between
 * calls. Rows are looked up by id, local virtual file id, command name or full path.
 * GetNextBatchOrderedByCreationDate pages through them in creation order, and a batch it returns
 * can be handed to DeleteCommandRequests.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using IxreVex.Client.Data;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Domain.Repositories;

public class CommandRequestRepository : BaseRepository, ICommandRequestRepository
{
	private readonly IServiceScopeFactory _scopeFactory;


	public CommandRequestRepository(IServiceScopeFactory scopeFactory)
	{
		_scopeFactory = scopeFactory;
	}

	public async Task<string> AddCommandRequest(CommandRequest commandRequest)
	{
		using var scope = _scopeFactory.CreateScope();
		var _applicationDbContext = GetDbContext(scope);
		// Only a null id is replaced. The new id is a Guid in N format, 32 hex digits with no
		// hyphens, and it is what the method returns.
		if (commandRequest.Id == null)
			commandRequest.Id = Guid.NewGuid().ToString("N");

		_applicationDbContext.CommandRequests.Add(commandRequest);
		await _applicationDbContext.SaveChangesAsync();
		return commandRequest.Id;
	}

	public async Task DeleteCommandRequest(CommandRequest commandRequest)
	{
		using var scope = _scopeFactory.CreateScope();
		var _applicationDbContext = GetDbContext(scope);
		// Existence is checked first, so a request with no matching row does nothing rather than
		// trying to delete a row that is not there.
		if (await _applicationDbContext.CommandRequests.AnyAsync(x => x.Id == commandRequest.Id))
		{
			_applicationDbContext.CommandRequests.Remove(commandRequest);
			await _applicationDbContext.SaveChangesAsync();
		}
	}

	public async Task<List<CommandRequest>> GetCommandRequests()
	{
		using var scope = _scopeFactory.CreateScope();
		var _applicationDbContext = GetDbContext(scope);
		return await _applicationDbContext.CommandRequests.ToListAsync();
	}

	public async Task DeleteCommandRequestsByLocalVirtualFileId(string localVirtualFileId)
	{
		using var scope = _scopeFactory.CreateScope();
		var _applicationDbContext = GetDbContext(scope);
		// RemoveRange enumerates this query, which loads every match. One save then deletes them
		// all, and with no match the save writes nothing.
		var listToDelete = _applicationDbContext.CommandRequests.Where(x => x.LocalVirtualFileId == localVirtualFileId);
		_applicationDbContext.CommandRequests.RemoveRange(listToDelete);
		await _applicationDbContext.SaveChangesAsync();
	}


	public async Task UpsertCommandRequest(CommandRequest commandRequest)
	{
		using var scope = _scopeFactory.CreateScope();
		var _applicationDbContext = GetDbContext(scope);
		// Rows are matched by id only. When a row is found, just RequestJson and RetryNumber are
		// copied, so other fields of the passed entity are ignored.
		var existingCommand = await _applicationDbContext.CommandRequests.FirstOrDefaultAsync(c => c.Id == commandRequest.Id);

		if (existingCommand == null)
		{
			_applicationDbContext.CommandRequests.Add(commandRequest);
		}
		else
		{
			// Update specific fields instead of the entire entity
			existingCommand.RequestJson = commandRequest.RequestJson;
			existingCommand.RetryNumber = commandRequest.RetryNumber;
		}

		await _applicationDbContext.SaveChangesAsync();
	}

	public async Task<CommandRequest> GetCommandRequestByLocalVirtualFileId(string localVirtualFileId)
	{
		using var scope = _scopeFactory.CreateScope();
		var _applicationDbContext = GetDbContext(scope);
		var commandRequest = await _applicationDbContext.CommandRequests.FirstOrDefaultAsync(x => x.LocalVirtualFileId == localVirtualFileId);
		return commandRequest;
	}

	public async Task<CommandRequest> GetCommandRequestByLocalVirtualFileIdAndCommandName(string localVirtualFileId, string commandName, string fullPath)
	{
		using var scope = _scopeFactory.CreateScope();
		var _applicationDbContext = GetDbContext(scope);
		// A null or empty fullPath drops the path from the filter. FirstOrDefault returns null
		// when nothing matches, and no ordering is applied.
		if (!string.IsNullOrEmpty(fullPath))
		{
			var commandRequest = await _applicationDbContext.CommandRequests
				.FirstOrDefaultAsync(x => x.LocalVirtualFileId == localVirtualFileId && x.FullPath == fullPath && x.CommandName == commandName);
			return commandRequest;
		}
		else
		{
			var commandRequest = await _applicationDbContext.CommandRequests
				.FirstOrDefaultAsync(x => x.LocalVirtualFileId == localVirtualFileId && x.CommandName == commandName);
			return commandRequest;
		}

	}

	public async Task<List<CommandRequest>> GetNextBatchOrderedByCreationDate(DateTime lastCreatedDate, string lastId, int batchSize, CancellationToken ct = default)
	{
		using var scope = _scopeFactory.CreateScope();
		var _applicationDbContext = GetDbContext(scope);
		IQueryable<CommandRequest> query = _applicationDbContext.CommandRequests
				.AsNoTracking()
				.OrderBy(c => c.CreationDate)
				.ThenBy(c => c.Id);
		// Add WHERE clause for cursor-based pagination
		if (lastCreatedDate != DateTime.MinValue && !string.IsNullOrEmpty(lastId))
		{
			query = query.Where(c =>
				(c.CreationDate > lastCreatedDate) ||
				(c.CreationDate == lastCreatedDate && String.Compare(c.Id, lastId) > 0));
		}

		var candidates = await query
			.Take(batchSize)
			.ToListAsync(ct)
			.ConfigureAwait(false);

		return candidates;
	}
	public async Task DeleteCommandRequests(List<CommandRequest> batch)
	{
		if (batch == null || batch.Count == 0)
			return;
		using var scope = _scopeFactory.CreateScope();
		var _applicationDbContext = GetDbContext(scope);
		var ids = batch.Select(b => b.Id).ToList();
		// The rows are reloaded by id in this context, so only rows that still exist are removed,
		// and ids already gone are skipped.
		var candidates = await _applicationDbContext.CommandRequests
			.Where(c => ids.Contains(c.Id))
			.ToListAsync();

		if (candidates.Count > 0)
		{
			_applicationDbContext.CommandRequests.RemoveRange(candidates);
			await _applicationDbContext.SaveChangesAsync();
		}
	}

	public async Task<bool> HasAnyCommandRequests(string fullPath)
	{
		using var scope = _scopeFactory.CreateScope();
		var _applicationDbContext = GetDbContext(scope);
		// A null or empty fullPath makes this true whenever the table holds any row.
		return await _applicationDbContext.CommandRequests.AnyAsync(x => string.IsNullOrEmpty(fullPath) || x.FullPath == fullPath);
		
	}
}
