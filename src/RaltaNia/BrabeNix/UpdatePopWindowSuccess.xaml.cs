/*
 * Success pop-up whose two OnBtnClose overloads, one for routed clicks and one for mouse-button
 * events, both just close it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RaltaNia.BrabeNix
{
    /// <summary>
    /// UpdatePopWindowSuccess.xaml 的交互逻辑
    /// </summary>
    public partial class UpdatePopWindowSuccess : Window
    {
        public UpdatePopWindowSuccess ()
        {
            InitializeComponent();

        }

        private void OnBtnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnBtnClose(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
