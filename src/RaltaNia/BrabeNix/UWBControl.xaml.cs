/*
 * UWB page host whose buttons navigate the frame to the check-ID, set-parameter and update pages;
 * it starts on the check-ID page. The language combo box is filled in code with CategoryInfo
 * items, and any selection re-translates this control and the page in the frame. Back posts
 * BackToDevicePageEvent.
 */
using RaltaNia.uwb_Pages;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace RaltaNia.BrabeNix
{
    /// <summary>
    /// UWBControl.xaml 的交互逻辑
    /// </summary>
    public partial class UWBControl : UserControl
    {
        public UWBControl()
        {
            InitializeComponent();
            OnbtnCheckDeviceID(null, null);
            this.combLanguage.SelectedIndex = 0;
        }

        
        private void OnbtnCheckDeviceID(object sender, RoutedEventArgs e)
        {
            try
            {
                 // Navigation exceptions are logged at Info and swallowed; all three navigation
                 // handlers use the same pattern.
                 frame.Navigate(new Uri("pack://application:,,,/uwb_Pages/UWBCheckIDPage.xaml"), System.UriKind.Relative);
            }
            catch (Exception ex)
            {
                Shell.WriteLine(ErrorLev.Info, ex.Message);
            }
        }

        private void OnBtnSetDeviceParam(object sender, RoutedEventArgs e)
        {
            try
            {
                frame.Navigate(new Uri("pack://application:,,,/uwb_Pages/UWBSetParamPage.xaml"), System.UriKind.Relative);
            }
            catch (Exception ex)
            {
                Shell.WriteLine(ErrorLev.Info, ex.Message);
            }
        }

        private void OnbtnUpdateDevice(object sender, RoutedEventArgs e)
        {
            try
            {
                frame.Navigate(new Uri("pack://application:,,,/uwb_Pages/UWBUpdatePage.xaml"), System.UriKind.Relative);
            }
            catch (Exception ex)
            {
                Shell.WriteLine(ErrorLev.Info, ex.Message);
            }
        }

        private void OnBtnBack(object sender, MouseButtonEventArgs e)
        {
            MainThreadEventCenter.Instance.PostEvent(new BackToDevicePageEvent());

        }

        private void OnComboLanguageLoaded(object sender, RoutedEventArgs e)
        {
            List<CategoryInfo> categorylist = new List<CategoryInfo>();
            
            categorylist.Add(new CategoryInfo { Name = "中文", Value = "zh" });
            categorylist.Add(new CategoryInfo { Name = "English", Value = "en" });
            categorylist.Add(new CategoryInfo { Name = "日本語の", Value = "ja" });
            

            // Setting SelectedValuePath to Value makes SelectedValue return the language code; for
            // example, picking English gives "en".
            this.combLanguage.ItemsSource = categorylist;
            this.combLanguage.DisplayMemberPath = "Name";
            this.combLanguage.SelectedValuePath = "Value";
            // Changing the selection to index 0 raises SelectionChanged, so the first language is
            // applied as soon as the box loads.
            this.combLanguage.SelectedIndex = 0;     

        }


        private void OnLanguageSelected(object sender, SelectionChangedEventArgs e)
        {
            
            // The items are CategoryInfo, not ComboBoxItem, so the as-cast yields null and the
            // code falls back to SelectedValue.
            String language = (((ComboBox)sender).SelectedItem as ComboBoxItem)?.Name ?? (string)((ComboBox)sender).SelectedValue;

            // There is no loaded guard, unlike TelloControl, so selections raised during setup
            // also apply a language.
            if (!String.IsNullOrEmpty(language))
            {
                LanguageManager.Instance.LanguageChange(language, this);
                LanguageManager.Instance.LanguageChange(language, frame.Content);
            }
        }

    }
}
