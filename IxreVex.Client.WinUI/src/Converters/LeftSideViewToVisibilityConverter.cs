/*
 * Maps the current left-side view to a button's visibility, where the binding parameter names the
 * button's own view.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using IxreVex.Client.WinUI.Models;
using System;

namespace IxreVex.Client.WinUI.Converters
{
    public class LeftSideViewToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Gives true only when the parameter is "Storage" or "About" and the current view is a
            // different one; for example, view About with parameter "Storage" gives true, and with
            // parameter "About" gives false.
            bool ConvertValueToBoolean()
            {
                if (parameter is null)
                {
                    return false;
                }
                else
                {
                    // A non-string parameter becomes null here and falls to the default branch.
                    switch (parameter as string)
                    {
                        case "Storage":
                            // Like "About": the button is visible while its view is not shown.
                            return (LeftSideView)value != LeftSideView.Storage;

                        case nameof(LeftSideView.About):
                            return (LeftSideView)value != LeftSideView.About;

                        default:
                            return false;
                    }
                }
            }

            // The casts to LeftSideView throw when the value is null or of another type; the catch
            // turns those cases into Collapsed.
            try
            {
                return ConvertValueToBoolean() ? Visibility.Visible : Visibility.Collapsed;
            } 
            catch
            {
                 return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
