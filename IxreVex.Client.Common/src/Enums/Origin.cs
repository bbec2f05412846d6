/*
 * Enumerates origins; VShare is the only value, so it is also the default.
 */
namespace IxreVex.Client.Common.Enums;
public enum Origin
{
    VShare
}
