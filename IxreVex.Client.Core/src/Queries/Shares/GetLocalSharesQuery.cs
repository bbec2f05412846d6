/*
 * Defines a parameterless MediatR request whose response is an enumerable of Share.
 */
using System.Collections.Generic;
using IxreVex.Client.Data.Entities;
using MediatR;

namespace IxreVex.Client.Core.Controls.Queries.Shares
{
    public class GetLocalSharesQuery : IRequest<IEnumerable<Share>>
    {
        public GetLocalSharesQuery() : base() { }
    }
}
