/*
 * Saves a list of company DTOs into the local database. The handler maps the whole list to Company
 * entities, upserts them one at a time and returns true when all succeed.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Domain.Interfaces;
using IxreVex.Client.Infrastructure.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.Companies;

public class AddCompaniesLocalCommand : IRequest<bool>
{
    public List<CompanyDto> Companies { get; set; }
}

public class AddCompaniesLocalCommandHandler : IRequestHandler<AddCompaniesLocalCommand, bool>
{
    private readonly ICompanyRepository _companyRepository;
    private readonly ILogger<AddCompaniesLocalCommandHandler> _logger;
    private readonly IMapper _mapper;

    public AddCompaniesLocalCommandHandler(ICompanyRepository companyRepository, ILogger<AddCompaniesLocalCommandHandler> logger, IMapper mapper)
    {
        _companyRepository = companyRepository ?? throw new ArgumentNullException(nameof(companyRepository));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _mapper = mapper;
    }

    public async Task<bool> Handle(AddCompaniesLocalCommand request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("AddCompaniesLocalCommandHandler: Attempting to add companies into DB");

        try
        {
            // Mapping happens before any write, so a mapping failure leaves the database
            // untouched.
            var companiesMapped = _mapper.Map<List<Data.Entities.Company>>(request.Companies);
            // The upserts are not grouped, so if one throws, the companies before it stay saved
            // while the method still returns false.
            foreach (var company in companiesMapped)
            {
                await _companyRepository.UpsertCompany(company);                
            }

            _logger.LogInformation($"AddCompaniesLocalCommandHandler: Successfully added list of companies into DB");

            return true;
        }
        catch (Exception)
        {
            _logger.LogError("AddCompaniesLocalCommandHandler: Failed to add companies into DB");
            return false;
        }
    }
}
