/*
 * Declares reading the nullable current User and replacing it, each with an optional cancellation
 * token.
 */
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.Domain.Interfaces;

public interface IUserRepository
{
    Task<User?> GetCurrentUserAsync(CancellationToken cancellationToken = default);
    Task ReplaceCurrentUserAsync(User user, CancellationToken cancellationToken = default);
}
