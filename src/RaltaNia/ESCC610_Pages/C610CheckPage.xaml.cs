/*
 * Shows the latest version check result for a C610 device as a single list row. OnPageLoaded binds
 * ListInfo to the list view and hooks update into the dispatcher's thread message filter, so
 * update runs as thread messages pass and polls DataManager for a new CheckTime. The check button
 * only asks DeviceManager to query the devices; the row appears later, once DataManager holds a
 * newer timestamp.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace RaltaNia.ESCC610_Pages
{
    public partial class C610CheckPage : Page
    {
        /// <summary>
        /// Timestamp of the result currently shown; it starts at the DateTime default, so the first
        /// non-default CheckTime found in DataManager produces a row.
        /// </summary>
        private System.DateTime CheckTime;
        private byte[] Cpu_id;
        private uint Loader_version;
        private uint App_version;
        private DataManager m_data;
        private ObservableCollection<ListViewItem> ListInfo = new ObservableCollection<ListViewItem> { };
        public C610CheckPage()
        {
            this.Loaded += OnPageLoaded;
            InitializeComponent();
            m_data = DataManager.Instance;
        }
        private void update(ref MSG msg, ref bool handled)
        {
            // Only a change of timestamp rebuilds the row, so repeated messages do not add the
            // same result again.
            if (m_data.CheckTime.CompareTo(CheckTime) != 0)
            {
                CheckTime = m_data.CheckTime;
                Loader_version = m_data.Loader_version;
                App_version = m_data.App_version;
                Cpu_id = m_data.Cpu_id;
                ListViewItem item = new ListViewItem();
                item.BorderThickness = new System.Windows.Thickness(0, 0, 0, 0);
                item.Height = 50;
                item.Background = System.Windows.Media.Brushes.White;
                item.Content = new DeviceInfo(CheckTime.ToString("HH:mm:ss"), "check version..", Utility.MakeLongVersionStr(Loader_version), Utility.MakeLongVersionStr(App_version), Utility.hex2string(Cpu_id, 4), "ESC", m_data.ProductInfo.SubModuleID.ToString());
                // Clearing before adding keeps exactly one row, the newest check.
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
            DeviceManager.Instance.CheckAllDeviceInfo("motorC610");
        }


        private void OnUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ComponentDispatcher.ThreadFilterMessage -= new ThreadMessageEventHandler(update);
        }
    }
}
