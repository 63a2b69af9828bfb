/*
 * Provides the device-ID check and update pages for the marker device inside a frame, along with a
 * language selector. CategoryInfo pairs a display name with a language code. The combo box shows
 * Name and yields Value as its selected value. Selecting a language applies it to this control and
 * to the page currently shown in the frame.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using RaltaNia.BrabeNix;
using System.Windows.Media.Animation;

namespace RaltaNia.BrabeNix
{
    /// <summary>
    /// Display name and code for one language choice.
    /// </summary>
    public class CategoryInfo
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
    public partial class EMarkerControl : UserControl
    {
        public EMarkerControl()
        {
            InitializeComponent();
            // The check-ID page is shown first; navigation errors are logged rather than thrown.
            OnbtnCheckDeviceID(null, null);
            combLanguage.SelectedIndex = 0;
        }
        private void  OnbtnCheckDeviceID(object sender, RoutedEventArgs e)
        {
            try
            {
                frame.Navigate(new Uri("pack://application:,,,/emarker_Pages/EmarkerCheckIDPage.xaml"), UriKind.Relative);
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
                frame.Navigate(new Uri("pack://application:,,,/emarker_Pages/EmarkerUpdatePage.xaml"), UriKind.Relative);
            }
            catch (Exception ex)
            {
                Shell.WriteLine(Shell.ERROR, ex.Message);
            }
        }

        private void OnBtnBack(object sender, MouseButtonEventArgs e)
        {
            MainThreadEventCenter.Instance.PostEvent(new BackToDevicePageEvent());
        }

        /// <summary>
        /// The list is built when the combo box loads; selecting index 0 then fires
        /// OnLanguageSelected, which applies the first language.
        /// </summary>
        private void OnComboLanguageLoaded(object sender, RoutedEventArgs e) 
        {
            List<CategoryInfo> categoryInfos = new List<CategoryInfo>();
            categoryInfos.Add(new CategoryInfo { Name = "中文", Value = "zh" });
            categoryInfos.Add(new CategoryInfo { Name = "English", Value = "en" });
            categoryInfos.Add(new CategoryInfo { Name = "日本語の", Value = "ja" });

            combLanguage.ItemsSource = categoryInfos;
            combLanguage.DisplayMemberPath = "Name"; // 显示名称字段
            combLanguage.SelectedValuePath = "Value"; // 选中项的值字段
            combLanguage.SelectedIndex = 0;
        }

        private void OnLanguageSelected(object sender, System.Windows.Controls.SelectionChangedEventArgs e) 
        {
            // Uses the item's Name when the items are ComboBoxItems; otherwise it uses
            // SelectedValue, which is the code from SelectedValuePath. Choosing English, for
            // example, gives "en".
            String name = (((ComboBox)sender).SelectedItem as ComboBoxItem)?.Name ?? (string)((ComboBox)sender).SelectedValue;
            if (!String.IsNullOrEmpty(name))
            {
                LanguageManager.Instance.LanguageChange(name, this);
                // The language change is applied twice because the page in the frame is a separate
                // tree from this control.
                LanguageManager.Instance.LanguageChange(name, frame.Content);
            }
        }
    }
}
