/*
 * Parameterless request answered with the user's domain claims.
 */
using MediatR;
using IxreVex.Client.Common.Models.DTOs;

namespace IxreVex.Client.Core.Controls.Queries.Authorization;

public class GetUserDomainsQuery : IRequest<IEnumerable<ClaimDto>> { }
