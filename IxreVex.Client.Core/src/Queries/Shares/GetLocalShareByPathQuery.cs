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
    /// Represents a query to get locally stored share by Path
    /// </summary>
    public class GetLocalShareByPathQuery : IRequest<Share>
    {
        /// <summary>
        /// Path of the share
        /// </summary>
        public string Path { get; set; }
    }

    /// <summary>
    /// When a GetLocalShareByPathQuery is dispatched. It fetches the Share having matching Path.
    /// </summary>
    public class GetLocalShareByPathQueryHandler : IRequestHandler<GetLocalShareByPathQuery, Share>
    {
        private readonly IShareRepository _shareRepository;
        private readonly ILogger<GetLocalShareByPathQueryHandler> _logger;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="shareRepository">IShareRepository</param>
        /// <param name="logger">ILogger [<see cref="GetLocalShareByPathQueryHandler"/>]</param>
        public GetLocalShareByPathQueryHandler(IShareRepository shareRepository, ILogger<GetLocalShareByPathQueryHandler> logger)
        {
            this._shareRepository = shareRepository;
            this._logger = logger;
        }

        /// <summary>
        /// This method getting executed when a GetLocalShareByPathQuery is dispatched. Then it fetches the Share.
        /// </summary>
        /// <param name="request">GetLocalShareByPathQuery request.</param>
        /// <param name="cancellationToken">CancellationToken</param>
        /// <returns>Returns Share</returns>
        public async Task<Share> Handle(GetLocalShareByPathQuery request, CancellationToken cancellationToken)
        {
            try
            {
                // No validator is defined here; an empty path returns null without querying or
                // logging.
                if(string.IsNullOrEmpty(request.Path))
                    return null;
                _logger.LogInformation("Handling GetLocalShareByPathQuery for Path: " + request.Path);
                // The path is passed to the repository without being changed.
                Share share = await _shareRepository.GetShareByPath(request.Path);
                _logger.LogInformation("Successfully retrieved Share for Path: " + request.Path);
                return share;
            }
            catch (Exception ex)
            {
                // Repository failures are logged and then rethrown to the caller.
                _logger.LogError("Error occurred while handling GetLocalShareByPathQuery for Path: " + request.Path + ". Exception: " + ex.Message);
                throw;
            }
        }
    }
}
