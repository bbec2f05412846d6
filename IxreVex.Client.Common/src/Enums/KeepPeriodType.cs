/*
 * Enumerates cache keep periods whose numeric values equal their day counts, with Always as -1.
 */
namespace IxreVex.Client.Common.Enums;
public enum KeepPeriodType
{
    Day0 = 0,
    Day1 = 1,
    Days3 = 3,
    Days5 = 5,
    Days30 = 30,
    Days60 = 60,
    Always = -1,
}
