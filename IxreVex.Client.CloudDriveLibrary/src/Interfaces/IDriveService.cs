/*
 * Registers, connects and unregisters the cloud drive. Registering and unregistering are
 * asynchronous.
 */
using System.Threading.Tasks;

namespace IxreVex.Client.CloudDriveLibrary.Interfaces
{
    public interface IDriveService
    {
        Task RegisterAsync();
        void Connect();
        Task UnregisterAsync();
    }
}
