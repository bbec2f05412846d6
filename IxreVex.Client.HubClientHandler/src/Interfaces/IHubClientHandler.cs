/*
 * Declares an initialization step and an asynchronous receive for each Envelope, which returns a
 * Task.
 */
using System.Threading.Tasks;

using IxreVex.Client.Common.Models.DTOs;

namespace IxreVex.Client.HubClientHandler.Interfaces
{
    public interface IHubClientHandler
    {
        void Initialize();

        Task ReceiveEnvelope(Envelope envelope);

    }
}
