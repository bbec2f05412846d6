/*
 * Parameterless request answered with the current AuthenticationState.
 */
using MediatR;
using IxreVex.Client.Common.Enums;

namespace IxreVex.Client.Core.Controls.Queries.Authorization;

public class CheckAuthorizationQuery : IRequest<AuthenticationState> { }
