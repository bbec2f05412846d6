/*
 * Reduces the local share found for a path to a pair of values: the share association type and the
 * company association type. When no share exists, fixed defaults are used, so callers always get
 * an object back.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveDelegates.Interfaces;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Enums.Shares;
using IxreVex.Client.Common.Extensions;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Core.Controls.Queries.Shares;
using System;
using System.Threading.Tasks;

namespace IxreVex.Client.CloudDriveDelegates.ShellDelegateHandlers;

public class OnGetShareAndCompanyAssociationDelegate: IOnGetShareAndCompanyAssociationDelegate
{
    private readonly ILogger<OnGetShareAndCompanyAssociationDelegate> _logger;
    private readonly IMediator _mediator;

    public OnGetShareAndCompanyAssociationDelegate(
        IMediator mediator,
        ILogger<OnGetShareAndCompanyAssociationDelegate> logger,
        IMapper mapper)
    {
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// This never returns null. The association values come from the share found for
    /// relativeFilePath, and the company value is read through share.Company.
    /// </summary>
    public async Task<ShareAndCompanyAssociation> HandleGetShareAndCompanyAssociationDelegate(string relativeFilePath)
    {
        _logger.LogInformation("Get share by path: " + relativeFilePath);
        // Only ShareAssociationType and Company.AssociationType are read from the result; the rest
        // of the share is discarded.
        var share = await _mediator.Send(new GetLocalShareByPathQuery()
        {
            Path = relativeFilePath
        });
        // When the share is null, they are Read and External. The company value is
        // read from the share's Company.
        return new ShareAndCompanyAssociation()
        {
            ShareAssociationType = share?.ShareAssociationType ?? ShareAssociationType.Read,
            CompanyAssociationType = share?.Company.AssociationType ?? AssociationType.External
        };
    }
}
