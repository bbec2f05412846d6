using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Domain.Interfaces;
using IxreVex.Client.Data.Entities;
using MediatR;

namespace IxreVex.Client.Core.Controls.Queries.Users
{
    /// <summary>
    /// Represents a Mediatr Query to get local user
    /// <summary>
    public class GetLocalUserQuery : IRequest<UserDto>
    {
        /// <summary>
        /// constructore of GetLocalUserQuery
        /// </summary>
        public GetLocalUserQuery() : base()
        {
        }
    }

    /// <summary>
    /// Handler for GetLocalUserQuery. When called it
    /// fetch the user from local database and map to UserDto and returns to caller.
    /// <summary>
    public class GetLocalUserQueryHandler : IRequestHandler<GetLocalUserQuery, UserDto>
    {
        private readonly ILogger<GetLocalUserQueryHandler> _logger;
        private readonly IUserRepository _userRepository;

        private readonly IMapper _mapper;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="userRepository">IUserRepository</param>
        /// <param name="logger">ILogger</param>
        /// <param name="mapper">IMapper</param>
        public GetLocalUserQueryHandler(IUserRepository userRepository, ILogger<GetLocalUserQueryHandler> logger, IMapper mapper)
        {
            // Constructor fails fast on any null dependency rather than failing later inside
            // Handle.
            _userRepository = userRepository ?? throw new System.ArgumentNullException(nameof(userRepository));
            _logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
            _mapper = mapper ?? throw new System.ArgumentNullException(nameof(mapper));
        }

        /// <summary>
        /// Handle Method that will be executed when a GetLocalUserQuery is dispatched.
        /// </summary>
        /// <param name="request">A GetLocalUserQuery request. </param>
        /// <param name="cancellationToken">CancellationToken</param>
        /// <returns> Returns  UserDto</returns>
        public async Task<UserDto> Handle(GetLocalUserQuery request, CancellationToken cancellationToken)
        {
            try
            {
                // The messages "Getting" and "Successfully retrieved" bracket the repository call,
                // so a missing second line in the log points to a failure there.
                _logger.LogInformation("GetLocalUserQueryHandler: Getting current loged in user");

                // A null user from the repository is handed to the mapper as is.
                User user = await _userRepository.GetCurrentUserAsync();
                var userDto = _mapper.Map<UserDto>(user);

                _logger.LogInformation("GetLocalUserQueryHandler: Successfully retrieved user");

                return userDto;
            }
            catch (System.Exception ex)
            {
                // Any failure, from repository or mapper, is logged and turned into a null result,
                // so callers must check for null.
                _logger.LogError("GetLocalUserQueryHandler: Error occurred while retrieving current user. Exception: " + ex.Message, ex);
                return null;
            }
        }
    }
}
