/*
 * Drives firmware updates for a GM6020 device, either from a downloaded server image or from a
 * local file. The constructor registers for config and update-result events and requests the
 * product config, showing a wait cursor until OnGetFirmwareCfg compares the config's first module
 * version with the device's app version and adds a row. The update buttons start UpdageManager and
 * block on a progress dialog; the result event then shows a success or failure dialog and
 * refreshes the row and the device info. Handlers removed on unload are registered again on the
 * next load.
 */
using RaltaNia.BrabeNix;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using System.IO;

namespace RaltaNia.GM6020_Pages
{
    /// <summary>
    /// UpdatePage.xaml 的交互逻辑
    /// </summary>
    public partial class UpdatePage : Page
    {
        ObservableCollection<ListviewDeviceInfo> m_deviceList = new ObservableCollection<ListviewDeviceInfo>();
        private DataManager m_data;
        private string LatestAppVersion;
        /// <summary>
        /// Set on unload so the next load knows the handlers must be added again, since the
        /// constructor registers them only once.
        /// </summary>
        private bool m_unloaded;

        public UpdatePage()
        {
            m_data = DataManager.Instance;
            InitializeComponent();
            ListViewUpdateInfo.ItemsSource = m_deviceList;
            MainThreadEventCenter.Instance.AddEvent(EventsCode.DeviceUpdateRES, new Action<DeviceUpdateRESEvent>(OnDeviceUpdateRESEvent));
            MainThreadEventCenter.Instance.AddEvent(EventsCode.ReqConfigDownloaded, new Action<ConfigDownloadedEvent>(OnGetFirmwareCfg));
            UpdageManager.Instance.GetProductConfig("motorGM6020", "0.0.0.0");
            // The wait cursor stays until OnGetFirmwareCfg receives the config.
            this.Cursor = System.Windows.Input.Cursors.Wait;
            
        }
        private void OnGetFirmwareCfg(ConfigDownloadedEvent ev)
        {
            ProductAndFirmwareInfo cfg = ev.ProductCfgObj;
            m_data.FirmwareConfigTable = ev.ProductCfgObj;
            this.Cursor = System.Windows.Input.Cursors.Arrow;
            // A null config shows LabNet and adds no row.
            if (cfg == null)
            {
                LabNet.Visibility = Visibility.Visible;
                return;
            }
            LabNet.Visibility = Visibility.Hidden;
            string currentVer = Utility.MakeLongVersionStr(m_data.ProductInfo.AppVersion);
            // The config must list at least one module. Each config event adds one more row,
            // because the list is not cleared here.
            LatestAppVersion = cfg.ListModules[0].ModuleVersion;
            // Versions are compared as strings, so any difference, newer or older, counts as an
            // update: that row shows the device's current version with StyleIndex 1, while a match
            // shows the config version with StyleIndex 0.
            if (cfg.ListModules[0].ModuleVersion != currentVer)
            {
                m_deviceList.Add(new ListviewDeviceInfo(currentVer, cfg.EnforceTime, "Formal", 1));


                //如果固件还没加载完毕，重新加载
                if (m_data.BytesFirmware == null)
                {
                    UpdageManager.Instance.GetProductFirmware();
                }
            }
            else
            {
                m_deviceList.Add(new ListviewDeviceInfo(cfg.ListModules[0].ModuleVersion, cfg.EnforceTime, "Latest version", 0));
            }
        }
        private void OnDeviceUpdateRESEvent(DeviceUpdateRESEvent obj)
        {
            // Result 0 means success; any other value means failure.
            if (obj.Result == 0)
            {
                UpdatePopWindowSuccess popMsgBox = new UpdatePopWindowSuccess();
                popMsgBox.ShowDialog();

                ListviewDeviceInfo info = null;
                // With no row present, one is built from the device's current version and the
                // present time.
                if (m_deviceList.Count < 1)
                {
                    info = new ListviewDeviceInfo(Utility.MakeLongVersionStr(m_data.ProductInfo.AppVersion), DateTime.Now.ToString(), "Latest version", 0);
                    m_deviceList.Add(info);
                }
                else
                {
                    info = m_deviceList[0];
                    // The row is removed and added back because ListviewDeviceInfo raises no
                    // change notification, so editing it in place would not redraw.
                    m_deviceList.Clear();
                    info.All = "Latest version";
                    info.Version = LatestAppVersion;
                    info.StyleIndex = 0;
                    m_deviceList.Add(info);
                }
                // Asks the device for its info again after the update.
                DeviceManager.Instance.CheckAllDeviceInfo("motorGM6020");
            }
            else
            {
                UpdatePopWindowFailed popMsgBox = new UpdatePopWindowFailed();
                popMsgBox.ShowDialog();
            }
        }

        private void ListViewBtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            m_data.ProgressValue = 0;

            string file = "";
            // Takes the first file in the working directory ending in .bin or .enc; its order
            // comes from Directory.GetFiles, which does not sort.
            string[] apps = Directory.GetFiles("./");
            foreach (string app in apps)
            {
                if (app.EndsWith(".bin") || app.EndsWith(".enc"))
                {
                    file = app;
                    break;
                }
            }
            if (file.Length <= 0)
            {
                MessageBox.Show("当前目录没有以.bin或.enc结尾的固件，请拷贝至当前目录");
                return;
            }
            // Puts SubModuleType in bit 5 and above and SubModuleID below it; for type 1 and ID 2
            // this gives 0x20 | 0x02 = 0x22. The cast keeps only the low eight bits.
            byte sub = (byte)(((m_data.ProductInfo.SubModuleType << 5) | m_data.ProductInfo.SubModuleID));
            UpdageManager.Instance.UpdateDevice("motorGM6020", file, m_data.Commom_Robot, m_data.ProductInfo.CpuID,sub);
            RaltaNia.BrabeNix.UpdatePopWindow popMsgBox = new RaltaNia.BrabeNix.UpdatePopWindow(false);
            popMsgBox.Version = "0.0.0.0";
            Shell.WriteLine(Shell.NOTE, "open pop window");
            // ShowDialog blocks this handler until the progress window closes.
            popMsgBox.ShowDialog();
            Shell.WriteLine(Shell.NOTE, "ok");
        }
        private void OnUpdateFromService(object sender, RoutedEventArgs e)
        {
            // The server image must already be downloaded; OnGetFirmwareCfg starts that download
            // when the versions differ.
            if (m_data.BytesFirmware == null)
            {
                MessageBox.Show("正在后台下载固件,请稍后重试");
                return;
            }
            Shell.WriteLine(Shell.INFO, "select update version is :{0}", LatestAppVersion);
            m_data.ProgressValue = 0;
            // Unlike the local path, this passes no CPU id and a zero sub-module byte.
            UpdageManager.Instance.UpdateDevice("motorGM6020", "firmware.bin.enc", m_data.Commom_Robot, null,0);
            RaltaNia.BrabeNix.UpdatePopWindow popMsgBox = new RaltaNia.BrabeNix.UpdatePopWindow(false);
            popMsgBox.Version = LatestAppVersion;
            Shell.WriteLine(Shell.NOTE, "open pop window");
            popMsgBox.ShowDialog();
            Shell.WriteLine(Shell.NOTE, "ok");
        }
        private void OnUnLoaded(object sender, RoutedEventArgs e)
        {
            // Because these are removed here, OnPageLoaded must add them again, which m_unloaded
            // signals.
            MainThreadEventCenter.Instance.RemoveEvent(EventsCode.DeviceUpdateRES);
            MainThreadEventCenter.Instance.RemoveEvent(EventsCode.ReqConfigDownloaded);
            m_unloaded = true;
        }
        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            if (m_unloaded)//再次加载：重新注册卸载时移除的事件
            {
                m_unloaded = false;
                MainThreadEventCenter.Instance.AddEvent(EventsCode.DeviceUpdateRES, new Action<DeviceUpdateRESEvent>(OnDeviceUpdateRESEvent));
                MainThreadEventCenter.Instance.AddEvent(EventsCode.ReqConfigDownloaded, new Action<ConfigDownloadedEvent>(OnGetFirmwareCfg));
            }
            // The local-file button is shown only when BTestFlag is set.
            if (m_data.BTestFlag)
            {
                BtnLocalUpdate.Visibility = Visibility.Visible;
            }
            else
            {
                BtnLocalUpdate.Visibility = Visibility.Collapsed;
            }
        }

        private void OnTabPageLoaded(object sender,RoutedEventArgs e)
        {

        }
    }
}
