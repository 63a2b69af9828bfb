/*
 * Tello page host. On construction it loads the update page into the frame and selects the current
 * language, and only then sets loaded, so the selection change raised during construction is
 * ignored. A language change re-translates this control and the hosted page and refreshes page
 * texts that are set in code. Back stops the version checker, closes the update page and posts
 * BackToHomeEvent. A login panel toggles from the head icon.
 */
using RaltaNia.Tello.Visuals;
using RaltaNia.Tello_Pages;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace RaltaNia.BrabeNix
{
    /// <summary>
    /// TelloControl.xaml 的交互逻辑
    /// </summary>
    public partial class TelloControl : UserControl
    {
        bool loaded = false;
        bool mouseOut = false;

                public TelloControl()
        {
            InitializeComponent();
            
            OnbtnUpdateDevice(null, null);

            // The index equals the LanguageEnum value, so the combo items must be listed in enum
            // order.
            this.combLanguage.SelectedIndex = (int)LanguageManager.Instance.CurLanguage;

            loaded = true;
        }

        private void OnbtnUpdateDevice(object sender, RoutedEventArgs e)
        {
            try
            {
                // An exception thrown by Navigate is logged at Info and swallowed, and the frame
                // keeps its previous content.
                frame.Navigate(new Uri("pack://application:,,,/Tello/Visuals/TelloUpdatePage.xaml"), System.UriKind.Relative);
            }
            catch (Exception ex)
            {
                Shell.WriteLine(ErrorLev.Info, ex.Message);
            }
        }

        private void OnBtnBack(object sender, MouseButtonEventArgs e)
        {
            VerionChecker.Instance.Stop();
            // This assumes the frame still hosts TelloUpdatePage; any other content makes the cast
            // throw.
            var switchPage = ((TelloUpdatePage)frame.Content);
            switchPage.CloseUpdate();
            switchPage.Close();
            MainThreadEventCenter.Instance.PostEvent(new BackToHomeEvent());
        }


        private void OnLanguageSelected(object sender, SelectionChangedEventArgs e)
        {
            if (!loaded)
                return;

            // The selected ComboBoxItem's Name is the language key that is passed to
            // LanguageManager.
            String language = ((ComboBoxItem)((ComboBox)sender).SelectedItem).Name;

            if (!String.IsNullOrEmpty(language))
            {
                LanguageManager.Instance.LanguageChange(language, this);
                LanguageManager.Instance.LanguageChange(language, frame.Content);
                // These page texts are re-read from the first merged resource dictionary, which
                // must contain each key. A missing key returns null, and the ToString call then
                // throws.
                TelloUpdatePage page = (TelloUpdatePage)frame.Content;
                page.deviceList[0].FirmwaresName = System.Windows.Application.Current.Resources.MergedDictionaries[0]["Tello_WiFi"].ToString(); 
                page.deviceList[1].FirmwaresName = System.Windows.Application.Current.Resources.MergedDictionaries[0]["Tello_ESP32"].ToString();
                page.warningTip1.Text = System.Windows.Application.Current.Resources.MergedDictionaries[0]["TelloUpdateTip"].ToString();
                page.warningTip2.Text = System.Windows.Application.Current.Resources.MergedDictionaries[0]["Tello_DriverFail"].ToString();;
                page.warningTip3.Text = "https://www.silabs.com/developers/usb-to-uart-bridge-vcp-drivers";
            }
        }

        private void OnClickLoginHead(object sender, MouseButtonEventArgs e)
        {
            if(DataManager.Instance.Login)
            {
                // The panel is given focus so that losing focus later can hide it through
                // OnLoginInfoLostFocus.
                if(loginInfo.Visibility != Visibility.Visible)
                {
                    loginInfo.Visibility = Visibility.Visible;
                    loginInfo.Focus();
                }
                else
                {
                    loginInfo.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                // The window is modal, so this handler blocks until the login window closes.
                LoginWindow loginWindow = new LoginWindow();
                loginWindow.ShowDialog();
            }
        }

        private void OnLoginInfoLostFocus(object sender, RoutedEventArgs e)
        {
            // While the pointer is still over the tracked element, losing focus leaves the panel
            // open; only after OnMouseLeave has run does a focus loss hide it.
            if (!mouseOut)
                return;

            loginInfo.Visibility = Visibility.Hidden;
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            mouseOut = false;
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            mouseOut = true;
            loginInfo.Visibility = Visibility.Hidden;
        }

        private void OnLogout(object sender, RoutedEventArgs e)
        {
            DataManager.Instance.Login = false;
            loginInfo.Visibility = Visibility.Hidden;
        }
    }
}
