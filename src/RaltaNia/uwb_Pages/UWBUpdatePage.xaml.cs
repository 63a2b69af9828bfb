/*
 * Upgrades the UWB device's firmware. The constructor binds the list, subscribes to result and
 * config events, and requests the product config. OnGetFirmwareCfg stores the config, compares its
 * first module's version with the device's, adds one row and starts a firmware download when
 * needed. Updates run from a local file or from downloaded firmware, each with a modal progress
 * window. A result shows a popup and marks the row as latest.
 */
namespace RaltaNia.uwb_Pages
{
    using RaltaNia.BrabeNix;
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;

    public partial class UWBUpdatePage : Page
    {
        public UWBUpdatePage()
        {
            this.m_data = DataManager.Instance;
            this.InitializeComponent();
            this.ListViewUpdateInfo.ItemsSource = this.m_deviceList;
            MainThreadEventCenter.Instance.AddEvent(EventsCode.DeviceUpdateRES, new Action<DeviceUpdateRESEvent>(this.OnDeviceUpdateRESEvent));
            MainThreadEventCenter.Instance.AddEvent(EventsCode.ReqConfigDownloaded, new Action<ConfigDownloadedEvent>(this.OnGetFirmwareCfg));
            UpdageManager.Instance.GetProductConfig(null, null);
        }
        private string LatestAppVersion;
        private ObservableCollection<ListviewDeviceInfo> m_deviceList = new ObservableCollection<ListviewDeviceInfo>();
        private DataManager m_data;
        private void OnGetFirmwareCfg(ConfigDownloadedEvent obj)
        {
            ProductAndFirmwareInfo productCfgObj = obj.ProductCfgObj;
            // Stored even when null, so GroupBoxControl.UpdateUIFromBinConfig then finds no table
            // and leaves its controls unchanged.
            this.m_data.FirmwareConfigTable = obj.ProductCfgObj;
            if (productCfgObj == null)
            {
                this.LabNet.Visibility = Visibility.Visible;
            }
            else
            {
                string strVersion = Utility.MakeLongVersionStr(this.m_data.ProductInfo.AppVersion);
                // Only the first module entry is compared, and ListModules must hold at least one
                // entry. Any version difference, not only a newer one, adds an update row.
                this.LatestAppVersion = productCfgObj.ListModules[0].ModuleVersion;
                if (productCfgObj.ListModules[0].ModuleVersion != strVersion)
                {
                    this.m_deviceList.Add(new ListviewDeviceInfo(strVersion, productCfgObj.EnforceTime, "Formal", 1));
                    // The download is requested only while no firmware bytes are held, so a
                    // repeated config reply does not fetch them again.
                    if (this.m_data.BytesFirmware == null)
                    {
                        UpdageManager.Instance.GetProductFirmware();
                    }
                }
                else
                {
                    this.m_deviceList.Add(new ListviewDeviceInfo(productCfgObj.ListModules[0].ModuleVersion, productCfgObj.EnforceTime, "Latest version", 0));
                }
            }
        }

        private void OnDeviceUpdateRESEvent(DeviceUpdateRESEvent obj)
        {
            if (obj.Result == 0)
            {
                new UpdatePopWindowSuccess().ShowDialog();
                ListviewDeviceInfo item = null;
                // An empty list gets a new row stamped with the current time. Otherwise the first
                // row is edited, then cleared and added back, because the row raises no change
                // events.
                if (this.m_deviceList.Count < 1)
                {
                    item = new ListviewDeviceInfo(Utility.MakeLongVersionStr(this.m_data.ProductInfo.AppVersion), DateTime.Now.ToString(), "Latest version", 0);
                    this.m_deviceList.Add(item);
                }
                else
                {
                    item = this.m_deviceList[0];
                    this.m_deviceList.Clear();
                    item.All = "Latest version";
                    item.Version = this.LatestAppVersion;
                    item.StyleIndex = 0;
                    this.m_deviceList.Add(item);
                }
                DeviceManager.Instance.CheckAllDeviceInfo("uwb");
            }
            else
            {
                new UpdatePopWindowFailed().ShowDialog();
            }
        }

        private void ListViewBtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            this.m_data.ProgressValue = 0;
            // The first file in the working directory ending in .bin or .enc is flashed, and the
            // method returns. If there is none, a message asks the user to copy firmware there.
            foreach (string str in Directory.GetFiles("./"))
            {
                if (str.EndsWith(".bin") || str.EndsWith(".enc"))
                {
                    // Shifts the sub-module type left by 5 and ORs in the sub-module ID. Example:
                    // type 2 and ID 3 give (2 << 5) | 3 = 67. The byte cast drops bits above 7.
                    byte devicetype = (byte)((this.m_data.ProductInfo.SubModuleType << 5) | this.m_data.ProductInfo.SubModuleID);
                    UpdageManager.Instance.UpdateDevice("uwb", str, this.m_data.Commom_Robot, null, devicetype);

                    UpdatePopWindow window = new UpdatePopWindow(false);
                    window.Version = "0.0.0.0";
                    Shell.WriteLine(Shell.NOTE, "open pop window");
                    window.ShowDialog();
                    Shell.WriteLine(Shell.NOTE, "ok");
                    return;
                }

                
            }
            MessageBox.Show("当前目录没有以.bin或.enc结尾的固件，请拷贝至当前目录");
        }

        private void OnUpdateFromService(object sender, RoutedEventArgs e)
        {
            // Without downloaded bytes, the user is told the download is still running in the
            // background and to retry.
            if (this.m_data.BytesFirmware != null)
            {
                Shell.WriteLine(Shell.INFO, "select update version is :{0}", new object[] { this.LatestAppVersion });
                this.m_data.ProgressValue = 0;
                byte devicetype = (byte)((this.m_data.ProductInfo.SubModuleType << 5) | this.m_data.ProductInfo.SubModuleID);
                UpdageManager.Instance.UpdateDevice("uwb", "firmware.bin.enc", this.m_data.Commom_Robot, null, devicetype);
                UpdatePopWindow window = new UpdatePopWindow(false);
                window.Version = this.LatestAppVersion;
                Shell.WriteLine(Shell.NOTE, "open pop window");
                window.ShowDialog();
            }
            else
            {
                MessageBox.Show("正在后台下载固件,请稍后重试");
            }
        }

        private void OnTest(object sender, RoutedEventArgs e)
        {
            UpdageManager.Instance.test();
        }

        private void OnUnLoaded(object sender, RoutedEventArgs e)
        {
            MainThreadEventCenter.Instance.RemoveEvent(EventsCode.DeviceUpdateRES);
            MainThreadEventCenter.Instance.RemoveEvent(EventsCode.ReqConfigDownloaded);
        }

        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            if (this.m_data.BTestFlag)
            {
                this.BtnLocalUpdate.Visibility = Visibility.Visible;
            }
            else
            {
                this.BtnLocalUpdate.Visibility = Visibility.Hidden;
            }
        }       
    }
}
