/*
 * Shows a message text in a window; when sucIcon is true, a success icon and a confirm caption
 * replace the XAML defaults. Both close handlers just close it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace RaltaNia.Tello.Visuals
{
    /// <summary>
    /// MsgBox.xaml 的交互逻辑
    /// </summary>
    public partial class MsgBox : Window
    {
        private string message;

        public MsgBox(string msg, bool sucIcon = false)
        {
            InitializeComponent();

            // The text is kept here and put into msgLabel when Loaded fires.
            message = msg;

            if (sucIcon)
            {
                iconBox.Source = new BitmapImage(new Uri("pack://application:,,,/images/ico-success-3.png"));
                btn.Content = Application.Current.FindResource("btnconfirm").ToString();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            msgLabel.Text = message;
        }


        /// <summary>
        /// Two overloads let both a mouse-button handler and a routed-event handler close the
        /// window.
        /// </summary>
        private void OnBtnClose(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }


        private void OnBtnClose(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
