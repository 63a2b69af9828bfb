/*
 * Failure pop-up that shows an optional message in msgLabel. The re-update button and the close
 * control both just close the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RaltaNia.BrabeNix
{
    /// <summary>
    /// UpdatePopWindowFailed.xaml 的交互逻辑
    /// </summary>
    public partial class UpdatePopWindowFailed : Window
    {
        public UpdatePopWindowFailed ()
        {
            InitializeComponent();
        }

        public UpdatePopWindowFailed(string msg)
        {
            InitializeComponent();

            msgLabel.Text = msg;
        }

        /// <summary>
        /// No retry is started here; closing the window is the whole action.
        /// </summary>
        private void OnBtnReUpdate(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnBtnClose(object sender, MouseButtonEventArgs e)
        {
            Close();
        }


    }
}
