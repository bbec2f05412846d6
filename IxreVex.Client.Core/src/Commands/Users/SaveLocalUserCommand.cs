/*
 * Defines a MediatR command that stores a user DTO as the current user in the local database, and
 * a validator requiring the DTO to be present. Its handler maps the DTO to the data-layer User
 * entity through AutoMapper and calls IUserRepository.ReplaceCurrentUserAsync. Success and failure
 * are both logged by email, and failures are not rethrown, so the caller's await completes
 * normally either way.
 */
using AutoMapper;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Domain.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Core.Controls.Commands.Users;

/// <summary>
/// Command to save the current user to the local database.
/// </summary>
public class SaveLocalUserCommand : IRequest
{
    public UserDto CurrentUser { get; set; } = null!;
}

/// <summary>
/// Validator for <see cref="SaveLocalUserCommand"/>.
/// </summary>
public class SaveLocalUserCommandValidator : AbstractValidator<SaveLocalUserCommand>
{
    public SaveLocalUserCommandValidator()
    {
        _ = RuleFor(x => x.CurrentUser).NotNull();
    }
}

/// <summary>
/// Handler for <see cref="SaveLocalUserCommand"/>.
/// </summary>
public class SaveLocalUserCommandHandler : IRequestHandler<SaveLocalUserCommand>
{
    private readonly ILogger<SaveLocalUserCommandHandler> _logger;
    private readonly IMapper _mapper;
    private readonly IUserRepository _userRepository;

    public SaveLocalUserCommandHandler(IMapper mapper, ILogger<SaveLocalUserCommandHandler> logger, IUserRepository userRepository)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        _userRepository = userRepository ?? throw new ArgumentNullException(nameof(userRepository));
    }

    public async Task Handle(SaveLocalUserCommand request, CancellationToken cancellationToken)
    {
        _logger.LogInformation($"SaveLocalUserCommand: Saving current user. Email: {request.CurrentUser.Email}");

        try
        {
            var userEntity = _mapper.Map<IxreVex.Client.Data.Entities.User>(request.CurrentUser);
            // This is set after mapping, so it follows the DTO's picture field whatever the
            // mapping produced: null or "" gives false, and any other value gives true.
            userEntity.HaveProfilePicture = !string.IsNullOrEmpty(request.CurrentUser.ProfilePicture);

            // CancellationToken.None is passed, so cancelling the incoming request does not stop
            // the replace.
            await _userRepository.ReplaceCurrentUserAsync(userEntity, CancellationToken.None);

            _logger.LogInformation($"SaveLocalUserCommand: Successfully saved current user. Email: {request.CurrentUser.Email}");
        }
        catch (Exception)
        {
            // The exception itself is not logged; only the email identifies the failed save.
            _logger.LogError($"SaveLocalUserCommand: Error occurred while saving current user. Email: {request.CurrentUser.Email}");
        }
    }
}
