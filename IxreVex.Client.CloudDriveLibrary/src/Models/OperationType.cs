/*
 * Kinds of queued file operations. CallbackRenameOrMove queues the Move and Rename kinds.
 */
namespace IxreVex.Client.CloudDriveLibrary.Models
{
    public enum OperationType
    {
        FileCreate,
        FileUpdate,
        FolderCreate,
        Delete,
        Rename,
        Download,
        Move,
        PlaceholderUpdate,
        HydratePin,
        EndUpload,
    }
}
