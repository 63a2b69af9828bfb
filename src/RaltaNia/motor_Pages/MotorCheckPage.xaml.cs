using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace RaltaNia.Pages
{
    /// <summary>
    /// 电调版本及CPU ID查询；UWB、电子标签的查询页以各自的 Device/DeviceType 复用此页
    /// </summary>
    public partial class MotorCheckPage : Page
    {
        public string Device { get; set; } = DeviceKeys.MOTOR;
        public string DeviceType { get; set; } = "ESC";
        private System.DateTime CheckTime;
        private DataManager m_data = DataManager.Instance;
        private ObservableCollection<ListViewItem> ListInfo = new ObservableCollection<ListViewItem> { };
        public MotorCheckPage()
        {
            InitializeComponent();
        }
        private void update(ref MSG msg, ref bool handled)
        {
            if (m_data.CheckTime.CompareTo(CheckTime) != 0)
            {
                CheckTime = m_data.CheckTime;
                ListViewItem item = new ListViewItem();
                item.Height = 50;
                item.Background = System.Windows.Media.Brushes.White;
                item.Content = new DeviceInfo(CheckTime.ToString("HH:mm:ss"), "check version..", Utility.MakeLongVersionStr(m_data.Loader_version), Utility.MakeLongVersionStr(m_data.App_version), Utility.hex2string(m_data.Cpu_id, 4), DeviceType, m_data.ProductInfo.SubModuleID.ToString());
                ListInfo.Clear();
                ListInfo.Add(item);
            }
        }
        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            deviceListView.ItemsSource = ListInfo;
            ComponentDispatcher.ThreadFilterMessage += new ThreadMessageEventHandler(update);
        }
        private void OnbtnCheck(object sender, RoutedEventArgs e)
        {
            DeviceManager.Instance.CheckAllDeviceInfo(Device);
        }
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ComponentDispatcher.ThreadFilterMessage -= new ThreadMessageEventHandler(update);
        }
    }
}
