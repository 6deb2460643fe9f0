/*
 * Turns a bound value into display text for one-way WPF bindings by handing it to the
 * ActionNoteAttr extension.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using VBECS.ClientDomain.Extensions;

namespace VBECS.Module.ConfigureDivisions.Converters
{
    public class EnumToActionConverter: IValueConverter
    {
        /// <summary>
        /// Null gives an empty string, and so does any exception ActionNoteAttr throws, so a bad
        /// value shows blank instead of failing the binding.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }
            try
            {
                return value.ActionNoteAttr();
            }
            catch
            {
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
