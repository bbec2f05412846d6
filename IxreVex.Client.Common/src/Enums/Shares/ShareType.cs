/*
 * Enumerates share kinds, either Normal or SubShare, with Normal as the default.
 */
namespace IxreVex.Client.Common.Enums.Shares;
public enum ShareType
{
    Normal,
    SubShare,
}
