/*
 * Picks a button style from an int, looked up in the main window's resources. 0 gives
 * UnEnabledWhiteButtonStyle, 1 gives NormalButtonStyle, and any other value yields null.
 */
using System;
using System.Windows;
using System.Windows.Data;


namespace RaltaNia.uwb_Pages
{
    public class BtnStyleConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Shell.WriteLine("start convert");

            if ((int)value == 0)
            {
                // FindResource throws if the key is missing. The cast to Style yields null if the
                // resource has another type.
                return Application.Current.MainWindow.FindResource("UnEnabledWhiteButtonStyle") as Style;
            }
            else if ((int)value == 1)
            {
                return Application.Current.MainWindow.FindResource("NormalButtonStyle") as Style;
            }
            else
            {
                return null;
            }
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Shell.WriteLine("start convertback");
            return null;
        }
    }
}
