/*
 * Enumerates share association levels: Read, Write and Owner, with Read as the default.
 */
namespace IxreVex.Client.Common.Enums.Shares;
public enum ShareAssociationType
{
    Read,
    Write,
    Owner,
}
