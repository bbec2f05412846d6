using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.Domain.Interfaces;
using MediatR;
using FluentValidation;

namespace IxreVex.Client.Core.Controls.Queries.Shares
{
    /// <summary>
    /// Represents a query to get locally stored shares by ParentId
    /// </summary>
    public class GetLocalSharesByParentIdQuery : IRequest<List<Share>>
    {
        /// <summary>
        /// Id of the Parent Share
        /// </summary>
        public string Id { get; set; }
    }

    /// <summary>
    /// Validator for GetLocalSharesByParentIdQuery
    /// </summary>
    public class GetLocalSharesByParentIdQueryValidator : AbstractValidator<GetLocalSharesByParentIdQuery>
    {
        /// <summary>
        /// Validator Constructor
        /// </summary>
        public GetLocalSharesByParentIdQueryValidator()
        {
            // An empty parent Id is rejected by the validation step before the handler runs.
            RuleFor(x => x.Id).NotEmpty();
        }
    }

    /// <summary>
    /// When a GetLocalSharesByParentIdQuery is dispatched. It fetches a list of Share having matching ParentId.
    /// </summary>
    public class GetLocalSharesByParentIdQueryHandler : IRequestHandler<GetLocalSharesByParentIdQuery, List<Share>>
    {
        private readonly IShareRepository _shareRepository;
        private readonly ILogger<GetLocalSharesByParentIdQueryHandler> _logger;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="shareRepository">IShareRepository</param>
        /// <param name="logger">ILogger [<see cref="GetLocalSharesByParentIdQueryHandler"/>]</param>
        public GetLocalSharesByParentIdQueryHandler(IShareRepository shareRepository, ILogger<GetLocalSharesByParentIdQueryHandler> logger)
        {
            this._shareRepository = shareRepository;
            this._logger = logger;
        }

        /// <summary>
        /// This method getting executed when a GetLocalSharesByParentIQuery is dispatched. Then it fetches the Shares.
        /// </summary>
        /// <param name="request">GetLocalSharesByParentIQuery request.</param>
        /// <param name="cancellationToken">CancellationToken</param>
        /// <returns>Returns list of Share</returns>
        public async Task<List<Share>> Handle(GetLocalSharesByParentIdQuery request, CancellationToken cancellationToken)
        {
            try
            {
                _logger.LogInformation("Handling GetLocalSharesByParentIQuery for Id: " + request.Id);
                // The list may be empty when the parent has no child shares.
                List<Share> shares = await _shareRepository.GetSharesByParentId(request.Id);
                _logger.LogInformation("Successfully retrieved Share with Id: " + request.Id);
                return shares;
            }
            catch (Exception ex)
            {
                _logger.LogError("Error occurred while handling GetLocalSharesByParentIQuery for Id: " + request.Id + ". Exception: " + ex.Message);
                // Failures are swallowed into an empty list, so callers cannot tell an error from
                // a parent with no children.
                return new List<Share>();
            }
        }
    }
}
