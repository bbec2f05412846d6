/*
 * Serializable list of access control levels, from Read and Write to Owner and BackupSender.
 */
namespace IxreVex.Client.Common.Enums;
[Serializable]
public enum ACLType
{
    Read,
    Write,
    Owner,
    BackupSender
}
