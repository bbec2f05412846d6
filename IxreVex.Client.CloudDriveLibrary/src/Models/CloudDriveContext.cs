using IxreVex.Client.CloudDriveLibrary.Models.DTOs;
using static Vanara.PInvoke.CldApi;

namespace IxreVex.Client.CloudDriveLibrary.Models
{
    /// <summary>
    /// The running drive's context: its root folder (also without the drive letter, as the Cloud
    /// Files callbacks report paths), its config and the connection key of the connected sync root.
    /// </summary>
    public class CloudDriveContext
    {
        public string LocalRootFolder { get; set; }
        public string LocalRootFolderNormalized { get; set; }
        public CloudDriveConfig CloudDriveConfig { get; set; }

        /// <summary>
        /// A field, because CfConnectSyncRoot writes it through an out argument.
        /// </summary>
        public CF_CONNECTION_KEY ConnectionKey;
    }
}
