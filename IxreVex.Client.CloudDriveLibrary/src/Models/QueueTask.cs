using System;
using static Vanara.PInvoke.CldApi;

namespace IxreVex.Client.CloudDriveLibrary.Models
{
    /// <summary>
    /// One unit of work in a queue. Type and FullPath identify it; the rest is the payload that
    /// the handlers read.
    /// </summary>
    public class QueueTask
    {
        public OperationType Type { get; set; }
        public string FullPath { get; set; }
        public string RelativePath { get; set; }
        public string OldFullPath { get; set; }
        public int NumberOfRetries { get; set; }
        public DateTime ScheduledTime { get; set; }
        public bool IsOfficeFile { get; set; }
        public bool IsUniqueTask { get; set; }
        public bool ServerInSync { get; set; }
        public string VirtualFileId { get; set; }
        public CF_OPERATION_INFO OperationInfo { get; set; }
        public object VirtualFileResult { get; set; }
    }
}
