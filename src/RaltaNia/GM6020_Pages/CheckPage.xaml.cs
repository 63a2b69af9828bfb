/*
 * Shows the latest GM6020 device check as a single list row. The button asks DeviceManager to
 * check devices, and the results land in the shared DataManager. While the page is loaded, update
 * runs on every UI-thread message, polls that store and rebuilds the row when its check timestamp
 * changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Threading;

namespace RaltaNia.GM6020_Pages
{
    public partial class CheckPage : Page
    {
        private DataManager m_data = null;
        ObservableCollection<ListViewItem> ListInfo = new ObservableCollection<ListViewItem>() { };
        /// <summary>
        /// Timestamp of the result on screen; it starts at the default DateTime, so any other
        /// shared timestamp triggers a redraw.
        /// </summary>
        private DateTime CheckTime;
        private byte[] Cpu_id;
        private UInt32 Loader_version;
        private UInt32 App_version;
        public CheckPage()
        {
            InitializeComponent();
            m_data = DataManager.Instance;
        }
        private void update(ref MSG msg, ref bool handled)
        {
            // This runs on every filtered thread message, so the comparison limits rebuilds to one
            // per new check.
            if (m_data.CheckTime.CompareTo(this.CheckTime) !=0)
            {
                this.CheckTime = m_data.CheckTime;
                this.Loader_version = m_data.Loader_version;
                this.App_version = m_data.App_version;
                this.Cpu_id = m_data.Cpu_id;
                var onedevice = new ListViewItem();
                {
                    onedevice.BorderThickness = new Thickness(0, 0, 0, 0);
                    onedevice.Height = 50;
                    onedevice.Background = Brushes.White;
                    onedevice.Content = new DeviceInfo(
                        CheckTime.ToString("HH:mm:ss"),
                        "check version..",
                        Utility.MakeLongVersionStr(Loader_version),
                        Utility.MakeLongVersionStr(App_version),
                        Utility.hex2string(Cpu_id, 4), "ESC",
                        m_data.ProductInfo.SubModuleID.ToString());
                }
                // Clearing first keeps exactly one row, the latest check.
                ListInfo.Clear();
                ListInfo.Add(onedevice);
            }
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.deviceListView.ItemsSource = this.ListInfo;
            ComponentDispatcher.ThreadFilterMessage += new ThreadMessageEventHandler(update);
        }
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate still removes the handler because delegates compare by target and
            // method; without this, the static event keeps calling this page after unload.
            ComponentDispatcher.ThreadFilterMessage -= new ThreadMessageEventHandler(update);
        }

        private void OnbtnCheck(object sender, RoutedEventArgs e)
        {
            DeviceManager.Instance.CheckAllDeviceInfo("motorGM6020");
        }
    }
}
