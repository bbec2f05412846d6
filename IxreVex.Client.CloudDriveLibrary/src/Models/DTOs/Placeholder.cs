using System;
using Vanara.PInvoke;

namespace IxreVex.Client.CloudDriveLibrary.Models.DTOs
{
    /// <summary>
    /// One file or folder to create as a placeholder: its identity, its path relative to the
    /// folder it is created in, and its metadata.
    /// </summary>
    public class Placeholder
    {
        public string Id { get; set; }
        public string RelativeFileName { get; set; }
        public long FileSize { get; set; }
        public FileFlagsAndAttributes FileAttributes { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime LastWriteTime { get; set; }
        public DateTime LastAccessTime { get; set; }
    }
}
