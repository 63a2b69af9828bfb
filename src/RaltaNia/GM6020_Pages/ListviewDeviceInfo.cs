/*
 * Defines the row model of the firmware update list and a converter that turns a row's StyleIndex
 * into a button style. UpdatePage creates rows with StyleIndex 1 when the device version differs
 * from the config and 0 when it matches, and BtnStyleConvert maps 1 to NormalButtonStyle and 0 to
 * UnEnabledWhiteButtonStyle.
 */
using System;
using System.Windows;

namespace RaltaNia.GM6020_Pages
{
    /// <summary>
    /// The properties raise no change notification, so a changed row has to be removed and added
    /// again for the list to redraw it.
    /// </summary>
    public class ListviewDeviceInfo
    {
        private string _version;
        private string _updatetime;
        private string _all;
        private int _styleInex;

        public string All
        {
            get { return _all; }
            set { _all = value; }
        }

        public string Updatetime
        {
            get { return _updatetime; }
            set { _updatetime = value; }
        }

        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public ListviewDeviceInfo(string version, string updatetime, string all,int styleindex)
        {
            _version = version;
            _updatetime = updatetime;
            _all = all;
            _styleInex = styleindex;
        }

        public int StyleIndex
        {
            get { return _styleInex; }
            set { _styleInex = value; }
        }
    }


    public class BtnStyleConvert : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Shell.WriteLine("start convert");
            // The value must be a boxed int, otherwise the cast throws; FindResource searches the
            // main window's resources and throws if the key is missing.
            if (((int)value) == 0)
            {
                return (Style)Application.Current.MainWindow.FindResource("UnEnabledWhiteButtonStyle");
            }
            else if (((int)value) == 1)
            {
                return (Style)Application.Current.MainWindow.FindResource("NormalButtonStyle");
            }
            // Any other index yields no style.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Shell.WriteLine("start convertback");
            // No reverse mapping exists, so null is returned.
            return null;
        }
    }
}
