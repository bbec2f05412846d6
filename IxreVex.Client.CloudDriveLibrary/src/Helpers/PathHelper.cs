using IxreVex.Client.CloudDriveLibrary.Models;
using System;
using System.IO;
using Vanara.PInvoke;
using static Vanara.PInvoke.CldApi;

namespace IxreVex.Client.CloudDriveLibrary.Helpers
{
    public static class PathHelper
    {

        /// <summary>
        /// Get the relative path of a item from the server path. As the current sample doesnt have the concept of a server path, this just uses the item's path.
        /// </summary>
        public static string GetRelativePath(CloudDriveContext rCFApiContext, string fullPath)
        {
            try
            {
                if (fullPath == null)
                    throw new ArgumentNullException(nameof(fullPath));

                if (rCFApiContext.LocalRootFolder == null)
                    throw new ArgumentNullException(nameof(rCFApiContext.LocalRootFolder));

                var paths = fullPath.Split(new[] { rCFApiContext.LocalRootFolder }, StringSplitOptions.None);
                if (paths.Length > 1)
                    return paths[paths.Length - 1].TrimStart(new[] { '\\', '/' });

                // If the file path is the root, then return an empty path as it is sufficient to represent the server root.
                return string.Equals(fullPath, rCFApiContext.LocalRootFolder, StringComparison.CurrentCultureIgnoreCase) ? string.Empty : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the relative path of the placeholder.
        /// </summary>
        /// <param name="rCFApiContext">The context of the cloud drive. This is used to get the root folder path and the normalized root folder path.</param>
        /// <param name="callbackInfo">The callback information containing the normalized path of the placeholder.</param>
        /// <returns>The relative path of the placeholder.</returns>
        public static string GetRelativePath(CloudDriveContext rCFApiContext, CF_CALLBACK_INFO callbackInfo)
        {
            return GetTrimmedRelativePath(callbackInfo.NormalizedPath, rCFApiContext.LocalRootFolderNormalized);
        }

        /// <summary>
        /// Gets the relative path from the rename callback parameters.
        /// </summary>
        /// <param name="rCFApiContext">The context of the cloud drive.</param>
        /// <param name="callbackInfo">The callback info of the placeholder when rename get called.</param>
        /// <returns>The relative path of the renamed placeholder.</returns>
        public static string GetRelativePath(CloudDriveContext rCFApiContext, CF_CALLBACK_PARAMETERS.RENAME callbackInfo)
        {
            return GetTrimmedRelativePath(callbackInfo.TargetPath, rCFApiContext.LocalRootFolderNormalized);
        }

        /// <summary>
        /// Get the local path for a item from the normalized path in the callback info.
        /// </summary>
        public static string GetLocalFullPath(CloudDriveContext rCFApiContext, CF_CALLBACK_INFO callbackInfo)
        {
            // Any failure gives an empty string rather than an exception.
            try
            {
                var relativePath = GetRelativePath(rCFApiContext, callbackInfo);
                return Path.Combine(rCFApiContext.LocalRootFolder, relativePath);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Unlike GetLocalFullPath, exceptions propagate here. If the path lacks the root it is
        /// kept whole, and a rooted path replaces the local root in Path.Combine.
        /// </summary>
        public static string GetLocalFullPathFromNormalizedPath(CloudDriveContext rCFApiContext, string normalizedPath)
        {
            var relativePath = GetTrimmedRelativePath(normalizedPath, rCFApiContext.LocalRootFolderNormalized);

            return Path.Combine(rCFApiContext.LocalRootFolder, relativePath);
        }

        internal static string GetLocalFullPath(CloudDriveContext rCFApiContext, string relativePath)
        {
            return Path.Combine(rCFApiContext.LocalRootFolder, relativePath);
        }

        /// <summary>
        /// Unlike the string overload, a path that does not contain the root comes back unchanged
        /// rather than empty. The match is case-sensitive, and only the text after the last
        /// occurrence is kept.
        /// </summary>
        private static string GetTrimmedRelativePath(string path, string rootFolder)
        {
            var paths = path.Split(new[] { rootFolder }, StringSplitOptions.None);

            if (paths.Length <= 1)
            {
                return path;
            }

            return paths[paths.Length - 1].TrimStart(new[] { '\\', '/' });
        }
    }
}
