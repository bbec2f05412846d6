/*
 * Parameterless request for every stored command request.
 */
using MediatR;
using IxreVex.Client.Data.Entities;

namespace IxreVex.Client.Core.Controls.Queries.CommandRequests;

public class GetCommandRequestsQuery : IRequest<List<CommandRequest>> { }
