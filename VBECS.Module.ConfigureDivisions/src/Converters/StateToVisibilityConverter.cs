/*
 * Shows an element only when a bound division state equals the state passed as the converter
 * parameter, for one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using VBECS.Contract.Interfaces;

namespace VBECS.Module.ConfigureDivisions.Converters
{
    public class StateToVisibilityConverter: IValueConverter
    {
        /// <summary>
        /// A null value or parameter collapses the element; otherwise both are unboxed as
        /// DivisionStateEnum, so a parameter of another type, such as a plain string, throws
        /// InvalidCastException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null  || parameter == null)
            {
                return Visibility.Collapsed;
            }

            var itemState = (DivisionStateEnum) value;
            var matchState = (DivisionStateEnum) parameter;

            return itemState == matchState
                       ? Visibility.Visible
                       : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }


    }
}
