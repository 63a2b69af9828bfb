using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace RaltaNia.emarker_Pages
{
    /// <summary>
    /// EmarkerCheckIDPage.xaml 的交互逻辑：电子标签版本及CPU ID查询，同 GM6020 CheckPage
    /// </summary>
    public partial class EmarkerCheckIDPage : Page
    {
        private DataManager m_data = DataManager.Instance;
        ObservableCollection<DeviceInfo> ListInfo = new ObservableCollection<DeviceInfo>();
        private DateTime CheckTime;

        public EmarkerCheckIDPage()
        {
            InitializeComponent();
            deviceIistView.ItemsSource = ListInfo;
        }

        //查询回复写入数据中心后刷新
        private void update(ref MSG msg, ref bool handled)
        {
            if (m_data.CheckTime.CompareTo(CheckTime) != 0)
            {
                CheckTime = m_data.CheckTime;
                ListInfo.Clear();
                ListInfo.Add(new DeviceInfo(CheckTime.ToString("HH:mm:ss"), "check version..",
                    Utility.MakeLongVersionStr(m_data.Loader_version), Utility.MakeLongVersionStr(m_data.App_version),
                    Utility.hex2string(m_data.Cpu_id, 4), DeviceKeys.EMARKER, m_data.ProductInfo.SubModuleID.ToString()));
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ComponentDispatcher.ThreadFilterMessage += new ThreadMessageEventHandler(update);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ComponentDispatcher.ThreadFilterMessage -= new ThreadMessageEventHandler(update);
        }

        private void OnbtnCheck(object sender, RoutedEventArgs e)
        {
            DeviceManager.Instance.CheckAllDeviceInfo(DeviceKeys.EMARKER);
        }
    }
}
