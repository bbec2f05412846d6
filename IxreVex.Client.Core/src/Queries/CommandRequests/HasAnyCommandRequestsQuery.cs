/*
 * Asks whether any command request exists for FullPath.
 */
using MediatR;

namespace IxreVex.Client.Core.Controls.Queries.CommandRequests;

public class HasAnyCommandRequestsQuery : IRequest<bool>
{
    public string FullPath { get; set; }
}
