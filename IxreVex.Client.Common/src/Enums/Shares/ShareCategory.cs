/*
 * Enumerates share categories: Corporate, Team, Private and Default; Corporate is the zero value.
 */
namespace IxreVex.Client.Common.Enums.Shares;
public enum ShareCategory
{
    Corporate,
    Team,
    Private,
    Default
}
