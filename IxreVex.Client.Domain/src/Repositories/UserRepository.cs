/*
 * Treats the stored User row as the current user: a read returns the first row untracked, and a
 * replace removes every stored user before adding the given one. Each call opens its own scope and
 * context from the scope factory. The removal and the insert are written by one SaveChangesAsync,
 * so if validation throws first, the old users are not removed. Passing a null user just empties
 * the table.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using IxreVex.Client.Data;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;

using System.Threading;

namespace IxreVex.Client.Domain.Repositories
{
    public class UserRepository : BaseRepository, IUserRepository
    {
        private readonly IServiceScopeFactory _scopeFactory;

        public UserRepository(IServiceScopeFactory scopeFactory)
            
        {
            _scopeFactory = scopeFactory;
        }

        public async Task<User?> GetCurrentUserAsync(CancellationToken cancellationToken = default)
        {
            using var scope = _scopeFactory.CreateScope();
            var applicationDbContext = GetDbContext(scope);

            // The row is read without tracking and with no ordering, so if several users were
            // stored, which one is returned is up to the database.
            return await applicationDbContext.Users.AsNoTracking().FirstOrDefaultAsync(cancellationToken);
        }

        public async Task ReplaceCurrentUserAsync(User? user, CancellationToken cancellationToken = default)
        {
            using var scope = _scopeFactory.CreateScope();
            var applicationDbContext = GetDbContext(scope);

            await ClearAllUsersAsync(applicationDbContext, cancellationToken);

            if (user == null)
            {
                // With a null user the staged removal is saved on its own, so no user stays stored.
                await applicationDbContext.SaveChangesAsync();
                return;
            }

            await ValidateEntity(user);

            applicationDbContext.Users.Add(user);
            await applicationDbContext.SaveChangesAsync();
        }

        private async Task ClearAllUsersAsync(IApplicationDbContext applicationDbContext, CancellationToken cancellationToken)
        {
            var users = await applicationDbContext.Users.ToListAsync(cancellationToken);
            // Only stages the removal; the caller's SaveChangesAsync performs it.
            applicationDbContext.Users.RemoveRange(users);
        }

        private async Task ValidateEntity(User user)
        {
            var context = new System.ComponentModel.DataAnnotations.ValidationContext(user);
            var results = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
            // The true argument validates all properties, not only Required ones. Every non-empty
            // error message is joined with "; " into the exception text.
            if (!System.ComponentModel.DataAnnotations.Validator.TryValidateObject(user, context, results, true))
            {
                var messages = results.Select(r => r.ErrorMessage).Where(m => !string.IsNullOrEmpty(m));
                throw new System.ComponentModel.DataAnnotations.ValidationException($"User entity validation failed: {string.Join("; ", messages)}");
            }
        }
    }
}
