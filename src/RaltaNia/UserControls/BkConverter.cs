/*
 * Maps a GroupBoxItem background state, bound as an int, to the brush painted behind the group
 * box. Converting back throws, so the binding can only run one way.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace RaltaNia.UserControls
{
    public class BkConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed int. The enum values are compared as ints: Nomal is 0,
            // PrepareUpdate 1 and Updating 2. Any other number falls through to a null brush.
            int bkState = (int)value;
            SolidColorBrush background=null;
            if (bkState == (int)GroupBoxControl.GroupBoxItem.BackgroudState.Nomal)
            {
                background = null;
            }
            else if (bkState == (int)GroupBoxControl.GroupBoxItem.BackgroudState.PrepareUpdate)
            {
                background = new SolidColorBrush(Color.FromArgb(200, 0xFF, 0xD7, 0x00));
            }
            else if (bkState == (int)GroupBoxControl.GroupBoxItem.BackgroudState.Updating)
            {
                background = Brushes.LightGreen;
            }
            return background;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
