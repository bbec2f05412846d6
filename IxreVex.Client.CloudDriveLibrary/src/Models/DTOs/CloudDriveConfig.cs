using System;

namespace IxreVex.Client.CloudDriveLibrary.Models.DTOs
{
    /// <summary>
    /// What the sync root is registered with: the provider's id, name and version, and the local folder.
    /// </summary>
    public class CloudDriveConfig
    {
        public Guid ProviderId { get; set; }
        public string ProviderName { get; set; }
        public string ProviderVersion { get; set; }
        public string LocalDataPath { get; set; }
    }
}
