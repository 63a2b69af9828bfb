/*
 * Turns a uint version into the text from Utility.MakeLongVersionStr for one-way bindings. The
 * value must be a boxed uint, or the cast throws.
 */
using System;
using System.Windows.Data;

namespace RaltaNia.UserControls
{
    public class VersionConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Utility.MakeLongVersionStr((uint)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
