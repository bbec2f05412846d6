/*
 * Converts KeepPeriodType values to strings for the UI and parses strings back into them.
 */
using IxreVex.Client.Common.Enums;

namespace IxreVex.Client.Common.Extensions;

public static class KeepPeriodTypeExtension
{
    public static string KeepPeriodTypeToUIUsable(this KeepPeriodType period)
    {
        // Always becomes "always"; every other period becomes its day number, e.g. Days30 gives
        // "30".
        return period is KeepPeriodType.Always ? "always" : ((int)period).ToString();
    }

    public static KeepPeriodType ConvertKeepPeriodTypeFromString(this string value)
    {
        try
        {
            // Both names such as "Days3" and numbers such as "3" parse; any failure, including
            // null input, is rethrown as ArgumentException.
            return Enum.Parse<KeepPeriodType>(value);
        }
        catch (Exception)
        {
            throw new ArgumentException("Invalid conversion, type converted version of " + value + " does not exist.", nameof(value));
        }
    }
}
