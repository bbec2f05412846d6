/*
 * Declares a single asynchronous upsert for Company entities.
 */
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.Domain.Interfaces;

public interface ICompanyRepository
{
    Task UpsertCompany(Company company);
}
