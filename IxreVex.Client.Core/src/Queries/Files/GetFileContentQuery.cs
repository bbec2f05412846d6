/*
 * A MediatR request for file content by share, version and domain. It is answered with a string
 * plus an ApplicationErrorType and reports progress through an int callback.
 */
using MediatR;
using IxreVex.Client.Common.Models;

namespace IxreVex.Client.Core.Controls.Queries.Files
{
    public class GetFileContentQuery : IRequest<(string, ApplicationErrorType)>
    {
        public string ShareId { get; set; }
        public string VersionId { get; set; }
        public string Domain { get; set; }
        public Action<int> UpdatePercentageHandler { get; set; }
    }
}
