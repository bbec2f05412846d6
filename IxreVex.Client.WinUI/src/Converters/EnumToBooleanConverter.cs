using System;

using Microsoft.UI.Xaml.Data;


namespace IxreVex.Client.WinUI.Converters
{
    /// <summary>
    /// Despite its general name, this converter only handles ElementTheme. The binding parameter
    /// must be the name of an ElementTheme member.
    /// </summary>
    public class EnumToBooleanConverter : IValueConverter
    {
        // Converts a value from a source (e.g. a ViewModel property) to a target (e.g. a UI control property)
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (parameter is string enumString)
            {
                // Values that are not defined ElementTheme members throw instead of returning
                // false.
                if (!Enum.IsDefined(typeof(Microsoft.UI.Xaml.ElementTheme), value))
                {
                    throw new ArgumentException("ExceptionEnumToBooleanConverterValueMustBeAnEnum");
                }

                // An unknown name in the parameter makes Enum.Parse throw.
                return Enum.Parse(typeof(Microsoft.UI.Xaml.ElementTheme), enumString).Equals(value);
            }

            throw new ArgumentException("ExceptionEnumToBooleanConverterParameterMustBeAnEnumName");
        }
        
        // Converts a value back from a target (e.g. a UI control property) to a source (e.g. a ViewModel property)
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            if (parameter is string enumString)
            {
                // Returns the parameter's theme regardless of value, so it should only be bound
                // where the checked state selects that theme.
                return Enum.Parse(typeof(Microsoft.UI.Xaml.ElementTheme), enumString);
            }

            throw new ArgumentException("ExceptionEnumToBooleanConverterParameterMustBeAnEnumName");

        }
    }
}
