/*
 * Holds the replaceable set of delegates that callbacks invoke.
 */
using IxreVex.Client.CloudDriveLibrary.Models.DTOs;

namespace IxreVex.Client.CloudDriveLibrary.Interfaces
{
    public interface IExternalDelegatesService
    {
        ExternalDelegates ExternalDelegates { get; set; }
    }
}
