/*
 * Empties the local store's tables through one scoped context.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using IxreVex.Client.Data;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;

namespace IxreVex.Client.Domain.Repositories;

public class DbRepository : BaseRepository, IDbRepository
{
	private readonly IServiceScopeFactory _scopeFactory;

	public DbRepository(IServiceScopeFactory scopeFactory)
	{
		_scopeFactory = scopeFactory;
	}


	public async Task ClearDatabaseAsync()
	{
		using var scope = _scopeFactory.CreateScope();
		var _applicationDbContext = GetDbContext(scope);
		// ExecuteDeleteAsync sends a set-based DELETE straight to the database, bypassing change
		// tracking and SaveChanges. The statements run one at a time in this order, so a failure
		// partway leaves the earlier tables already emptied.
		await _applicationDbContext.CommandRequests.ExecuteDeleteAsync();
		await _applicationDbContext.SessionEvents.ExecuteDeleteAsync();
		await _applicationDbContext.VirtualFiles.ExecuteDeleteAsync();
		await _applicationDbContext.Shares.ExecuteDeleteAsync();
		await _applicationDbContext.Companies.ExecuteDeleteAsync();
		await _applicationDbContext.Users.ExecuteDeleteAsync();
	}
	
}
