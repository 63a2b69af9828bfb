/*
 * Modal dialog that stores the chosen firmware as 0 or 1 in the shared DataManager singleton and
 * returns true through DialogResult to proceed, false to cancel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RaltaNia.Tello
{
    /// <summary>
    /// 更新固件选项
    /// </summary>
    public partial class TelloFirmwareSelectWindow : Window
    {
        public TelloFirmwareSelectWindow()
        {
            InitializeComponent();
            // Resetting to 0 on every open stops a choice from an earlier dialog carrying over.
            DataManager.Instance.tello_mainControl_firmware = 0;
            // FindResource throws if this key is missing from the application resources.
            normalLabel.Text = Application.Current.FindResource("Tello_Default").ToString();
        }

        private void OnBtnClose(object sender, MouseButtonEventArgs e)
        {
            // False tells the caller to skip the update, but the stored firmware value is left as
            // last set.
            this.DialogResult = false;
            this.Close();
        }

        private void OnBtnReUpdate(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void OnSelectArduino(object sender, RoutedEventArgs e)
        {
            DataManager.Instance.tello_mainControl_firmware = 0;
        }

        private void OnSelectMicroPython(object sender, RoutedEventArgs e)
        {
            // MicroPython is 1, while Arduino and the constructor default are 0.
            DataManager.Instance.tello_mainControl_firmware = 1;
        }
    }
}
