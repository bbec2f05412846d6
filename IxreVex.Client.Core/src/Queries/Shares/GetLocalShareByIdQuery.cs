using System;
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
    /// Represents a query to get locally stored share by Id
    /// </summary>
    public class GetLocalShareByIdQuery : IRequest<Share>
    {
        /// <summary>
        /// Id of the share
        /// </summary>
        public string Id { get; set; }
    }

    /// <summary>
    /// Validator for GetLocalShareByIdQuery
    /// </summary>
    public class GetLocalShareByIdQueryValidator : AbstractValidator<GetLocalShareByIdQuery>
    {
        /// <summary>
        /// Validator Constructor
        /// </summary>
        public GetLocalShareByIdQueryValidator()
        {
            // Run by the validation step before the handler, so an empty Id raises
            // ValidationException and never reaches the repository.
            RuleFor(x => x.Id).NotEmpty();
        }
    }

    /// <summary>
    /// When a GetLocalShareByIdQuery is dispatched. It fetches the Share having matching Id.
    /// </summary>
    public class GetLocalShareByIdQueryHandler : IRequestHandler<GetLocalShareByIdQuery, Share>
    {
        private readonly IShareRepository _shareRepository;
        private readonly ILogger<GetLocalShareByIdQueryHandler> _logger;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="shareRepository">IShareRepository</param>
        /// <param name="logger">ILogger [<see cref="GetLocalShareByIdQueryHandler"/>]</param>
        public GetLocalShareByIdQueryHandler(IShareRepository shareRepository, ILogger<GetLocalShareByIdQueryHandler> logger)
        {
            this._shareRepository = shareRepository;
            this._logger = logger;
        }

        /// <summary>
        /// This method getting executed when a GetLocalShareByIdQuery is dispatched. Then it fetches the Share.
        /// </summary>
        /// <param name="request">GetLocalShareByIdQuery request.</param>
        /// <param name="cancellationToken">CancellationToken</param>
        /// <returns>Returns Share</returns>
        public async Task<Share> Handle(GetLocalShareByIdQuery request, CancellationToken cancellationToken)
        {
            try
            {
                _logger.LogInformation("Handling GetLocalShareByIdQuery for Id: " + request.Id);
                // A share that does not exist is returned as given by the repository and still
                // logged as retrieved.
                Share share = await _shareRepository.GetShareById(request.Id);
                _logger.LogInformation("Successfully retrieved Share with Id: " + request.Id);
                return share;
            }
            catch (Exception ex)
            {
                // Logged and rethrown, unlike the parent-id query, so callers see repository
                // failures.
                _logger.LogError("Error occurred while handling GetLocalShareByIdQuery for Id: " + request.Id + ". Exception: " + ex.Message);
                throw;
            }
        }
    }
}
