/*
 * Asks for the full profile of Domain; the handler passes it on as non-null.
 */
using MediatR;
using IxreVex.Client.Common.Models.DTOs;

namespace IxreVex.Client.Core.Controls.Queries.Client;

public class GetFullProfileQuery : IRequest<ClientLoginDto>
{
    public string? Domain { get; set; }
}
