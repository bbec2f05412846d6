namespace IxreVex.Client.CloudDriveLibrary.Models.Enums
{
    /// <summary>
    /// The NTSTATUS values (ntstatus.h) that the callbacks complete Cloud Files operations with.
    /// </summary>
    public enum NtStatus : uint
    {
        STATUS_SUCCESS = 0x00000000,
        STATUS_UNSUCCESSFUL = 0xC0000001,
        STATUS_NOT_A_CLOUD_FILE = 0xC000CF07,
        STATUS_CLOUD_FILE_UNSUCCESSFUL = 0xC000CF12,
        STATUS_CLOUD_FILE_REQUEST_ABORTED = 0xC000CF16,
        STATUS_CLOUD_FILE_REQUEST_CANCELED = 0xC000CF1B,
    }
}
