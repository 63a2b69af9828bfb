using System;
using System.Windows.Data;
using System.Windows.Media;

namespace RaltaNia.UserControls
{
    public class BkConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int indexofList = (int)value;
            SolidColorBrush routing_bg=null;
            if (indexofList == (int)GroupBoxControl.GroupBoxItem.BackgroudState.Nomal)
            {
                routing_bg = null;
            }
            else if (indexofList == (int)GroupBoxControl.GroupBoxItem.BackgroudState.PrepareUpdate)
            {
                routing_bg = new SolidColorBrush(Color.FromArgb(200, 0xFF, 0xD7, 0x00));
            }
            else if (indexofList == (int)GroupBoxControl.GroupBoxItem.BackgroudState.Updating)
            {
                routing_bg = Brushes.LightGreen;
            }
            return routing_bg;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
