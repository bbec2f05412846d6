/*
 * Enumerates association kinds: External, Internal and Admin, with External as the zero default.
 */
namespace IxreVex.Client.Common.Enums;
public enum AssociationType
{
    External,
    Internal,
    Admin,
}
