/*
 * Inserts or updates a single company row through a context from a fresh DI scope.
 */
using Microsoft.Extensions.DependencyInjection;
using IxreVex.Client.Data;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace IxreVex.Client.Domain.Repositories;

public class CompanyRepository : BaseRepository, ICompanyRepository
{
    private readonly IServiceScopeFactory _scopeFactory;

    public CompanyRepository(IServiceScopeFactory scopeFactory)
    {
        _scopeFactory = scopeFactory;
    }

    public async Task UpsertCompany(Company company)
    {
        using var scope = _scopeFactory.CreateScope();
        var _applicationDbContext = GetDbContext(scope);
        // Rows are matched by id. A new id adds the whole entity, while an existing row gets only
        // Name and AssociationType copied and the rest of the passed company is ignored. One save
        // commits either path.
        var existingCompany = await _applicationDbContext.Companies.FirstOrDefaultAsync(c => c.Id == company.Id);

        if (existingCompany == null)
        {
            _applicationDbContext.Companies.Add(company);
        }
        else
        {
            // Update specific fields instead of the entire entity
            existingCompany.Name = company.Name;
            existingCompany.AssociationType = company.AssociationType;
        }

        await _applicationDbContext.SaveChangesAsync();
    }
}
