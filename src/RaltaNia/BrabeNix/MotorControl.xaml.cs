/*
 * Hosts the check, parameter and update pages for one motor model in a frame. The model is chosen
 * by the key passed to the constructor. Setting DeviceName recomputes the three page URIs, so it
 * must happen before any navigation. The language combo box applies the chosen language to this
 * control and to the current frame page, and the back button posts BackToDevicePageEvent.
 */
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RaltaNia.BrabeNix;
using System.Windows.Media.Animation;

namespace RaltaNia.BrabeNix
{
    /// <summary>
    /// MotorControl.xaml 的交互逻辑
    /// </summary>
    public partial class MotorControl : UserControl
    {
        #region 数据定义
        private string m_deviceKeyName;
        private string m_strCheckUri;
        private string m_strSetUri;
        private string m_strUpdateUri;
        public string DeviceName
        {
            get { return m_deviceKeyName; }
            // Every assignment recomputes the page URIs from the new key.
            set 
            {
                m_deviceKeyName = value;
                SetPageURI();
            }
        }

        #endregion

        #region 方法定义

        public MotorControl(string _name)
        {
            // DeviceName is set before InitializeComponent and the first navigation, so the URIs
            // already exist when the check page loads.
            DeviceName = _name;
            InitializeComponent();
            OnbtnCheckDeviceID(null, null);
            ComboLan.SelectedIndex = 0;
        }

        private void SetPageURI()
        {
            // Only three keys are recognised. Any other key leaves all three URIs null, so each
            // navigation throws inside new Uri and only logs the error.
            if ("motor" == m_deviceKeyName)
            {
                m_strCheckUri = "pack://application:,,,/motor_Pages/MotorCheckPage.xaml";
                m_strSetUri = "pack://application:,,,/motor_Pages/MotorSetParamPage.xaml";
                m_strUpdateUri = "pack://application:,,,/motor_Pages/MotorUpdatePage.xaml";
            }
            else if ("motorC610" == m_deviceKeyName)
            {
                m_strCheckUri = "pack://application:,,,/ESCC610_Pages/C610CheckPage.xaml";
                m_strSetUri = "pack://application:,,,/ESCC610_Pages/C610SetPage.xaml";
                m_strUpdateUri = "pack://application:,,,/ESCC610_Pages/C610UpdatePage.xaml";
            }
            else if (m_deviceKeyName == "motorGM6020")
            {
                m_strCheckUri = "pack://application:,,,/GM6020_Pages/CheckPage.xaml";
                m_strSetUri = "pack://application:,,,/GM6020_Pages/SetupPage.xaml";
                m_strUpdateUri = "pack://application:,,,/GM6020_Pages/UpdatePage.xaml";
            }
        }

        #endregion

        #region 响应事件

        private void OnbtnCheckDeviceID(object sender, RoutedEventArgs e)
        {
            try
            {
                frame.Navigate(new Uri(m_strCheckUri), UriKind.Relative);
            }
            catch (Exception ex)
            {
                Shell.WriteLine(Shell.ERROR, ex.Message);
            }
        }
        private void OnBtnSetDeviceParam(object sender, RoutedEventArgs e)
        {
            try
            {
                frame.Navigate(new Uri(m_strSetUri), UriKind.Relative);
            }
            catch (Exception ex)
            {
                Shell.WriteLine(Shell.ERROR, ex.Message);
            }
        }

        private void OnbtnUpdateDevice(object sender, RoutedEventArgs e)
        {
            try
            {
                frame.Navigate(new Uri(m_strUpdateUri), UriKind.Relative);
            }
            catch (Exception ex)
            {
                Shell.WriteLine(Shell.ERROR, ex.Message);
            }
        }

        private void OnLanguageChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) 
        {
            // The hard cast requires the combo items to be ComboBoxItems whose Name holds the
            // language key; any other item type throws.
            String name = ((ComboBoxItem)((ComboBox)sender).SelectedItem).Name;
            if (!String.IsNullOrEmpty(name))
            {
                LanguageManager.Instance.LanguageChange(name, this);
                // The frame's page is updated separately because it is not part of this control's
                // tree.
                LanguageManager.Instance.LanguageChange(name, frame.Content);
            }
        }
        private void OnBtnBack(object sender, MouseButtonEventArgs e)
        {
            MainThreadEventCenter.Instance.PostEvent(new BackToDevicePageEvent());
        }

        #endregion
    }
}
