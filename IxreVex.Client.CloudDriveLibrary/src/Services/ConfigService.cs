using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Models;
using IxreVex.Client.CloudDriveLibrary.Models.DTOs;
using System;
using Vanara.PInvoke;
using static Vanara.PInvoke.CldApi;

namespace IxreVex.Client.CloudDriveLibrary.Services
{
    public class ConfigService : IConfigService
    {
        private CloudDriveContext _context;

        /// <summary>
        /// Gets the CloudDriveContext for the current instance. Must be initialized before use.
        /// </summary>
        public CloudDriveContext CloudDriveContext
        {
            get
            {
                // Every access throws until Initialize has been called.
                return _context ?? throw new InvalidOperationException("The service has not been initialized.");
            }
        }

        public string SyncRootId { get; set; }

        /// <summary>
        /// Initializes the CloudDriveContext with the provided configuration.
        /// </summary>
        /// <param name="config">The CloudDrive configuration to initialize the context.</param>
        public void Initialize(CloudDriveConfig config)
        {
            _context = CreateContext(config);
            // The sync root ID is derived from the context just created.
            SyncRootId = CloudDriveHelper.GetSyncRootID(_context);
        }

        /// <summary>
        /// Creates a new CloudDriveContext from the provided configuration.
        /// This method handles the setup of essential context properties like the connection key.
        /// </summary>
        /// <param name="config">The configuration used to create the context.</param>
        /// <returns>The created CloudDriveContext.</returns>
        private CloudDriveContext CreateContext(CloudDriveConfig config)
        {
            var context = new CloudDriveContext
            {
                LocalRootFolder = config.LocalDataPath,
                LocalRootFolderNormalized = NormalizePath(config.LocalDataPath),
                CloudDriveConfig = config
            };

            // The connection key starts at its default value.
            context.ConnectionKey = default(CF_CONNECTION_KEY);

            return context;
        }

        /// <summary>
        /// Normalizes a file path by removing the drive letter.
        /// </summary>
        /// <param name="path">The file path to normalize.</param>
        /// <returns>The normalized path.</returns>
        private string NormalizePath(string path)
        {
            // Removing the drive prefix needs at least two characters.
            if (string.IsNullOrEmpty(path) || path.Length < 2)
            {
                throw new ArgumentException("Invalid path for normalization.", nameof(path));
            }

            // The first two characters are dropped, for example "C:\Data" becomes "\Data". A UNC
            // path would lose its leading "\\".
            return path.Remove(0, 2);
        }
    }
}
