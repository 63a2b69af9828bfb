/*
 * Waits until a given serial port disappears from the system list, polling every 500 ms. The
 * window closes only once the port is gone or the close button is used; both paths set IsCanClose
 * before calling Close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.ComponentModel;

namespace RaltaNia.Tello.Visuals
{
    /// <summary>
    /// ManualFreePort.xaml 的交互逻辑
    /// </summary>
    public partial class ManualFreePort : Window
    {
        public bool IsCanClose = false;
        private string m_port;
        private DispatcherTimer timer = null;

        public ManualFreePort(string port)
        {
            InitializeComponent();
            m_port = port;
            msgLabel.Text = Application.Current.FindResource("Tello_UPDATECANCEL").ToString();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(500);
            timer.Tick += OnCheckPort;
            timer.Start();
        }

        void OnCheckPort(object sender, EventArgs e)
        {
            // A port counts as present when GetPortCOM of any listed entry equals the stored port;
            // if none matches, it was removed.
            string[] ports = HardWareCheck.GetStringSerialPorts();
            bool find = false;
            foreach (string port in ports)
            {
                if (Utility.GetPortCOM(port) == m_port)
                {
                    find = true;
                    break;
                }
            }

            if (!find)
            {
                IsCanClose = true;
                Close();
            }
        }

        private void OnClose(object sender, CancelEventArgs e)
        {
            // Any other close attempt is cancelled, so the window stays open while the port is
            // still listed.
            if (!IsCanClose)
            {
                e.Cancel = true;
                return;
            }

            // Polling stops here together with the window.
            timer.Stop();
            timer = null;
        }

        private void OnBtnClose(object sender, MouseButtonEventArgs e)
        {
            IsCanClose = true;
            Close();
        }
    }
}
