/*
 * Declares a single asynchronous operation that clears the database.
 */
namespace IxreVex.Client.Domain.Interfaces;
public interface IDbRepository
{
    Task ClearDatabaseAsync();
}
