/*
 * Converts a bool or nullable bool to Visible or Collapsed, and converts a Visibility back to a
 * bool. A parameter that parses to true inverts the result in either direction.
 */
using Microsoft.Phone.Controls;
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Currencies.Helpers.ProgressBar
{
    public sealed class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isOn = false;
            // Any value that is not a bool, including null, counts as false, and a null bool? also
            // becomes false through GetValueOrDefault.
            if (value is bool)
            {
                isOn = (bool)value;
            }
            else if (value is bool?)
            {
                isOn = ((bool?)value).GetValueOrDefault();
            }
            if (parameter != null)
            {
                // Here the parameter must be a string such as "True". For example, a value of true
                // with the parameter "true" is inverted to false and returns Collapsed.
                if (bool.Parse((string)parameter))
                {
                    isOn = !isOn;
                }
            }
            if (isOn)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only Visible maps to true, so Collapsed and non-Visibility values give false. Unlike
            // Convert, this direction accepts the parameter either as a bool or as its string
            // form.
            bool isOn = ((value is Visibility) && ((Visibility)value == Visibility.Visible));
            if (parameter != null)
            {
                if (parameter is bool ? (bool)parameter : bool.Parse(parameter.ToString()))
                {
                    isOn = !isOn;
                }
            }
            return isOn;
        }
    }
}
