/*
 * Holds one ExternalDelegates instance, created empty at construction and replaceable by any
 * holder of the service through the public setter.
 */
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Models.DTOs;

namespace IxreVex.Client.CloudDriveLibrary.Services
{
    public class ExternalDelegatesService : IExternalDelegatesService
    {
        public ExternalDelegates ExternalDelegates { get; set; }

        public ExternalDelegatesService()
        {
            ExternalDelegates = new ExternalDelegates();
        }
    }
}
