using RaltaNia.BrabeNix;
using RaltaNia.GM6020_Pages;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RaltaNia.ESCC610_Pages
{
    /// <summary>
    /// C610UpdatePage.xaml 的交互逻辑：C610 电调固件升级（本地文件或服务器固件），同 GM6020 UpdatePage；
    /// 电子标签升级页以 Device="emarker" 复用此页
    /// </summary>
    public partial class C610UpdatePage : Page
    {
        public string Device { get; set; } = DeviceKeys.MOTOR_C610;
        ObservableCollection<ListviewDeviceInfo> m_deviceList = new ObservableCollection<ListviewDeviceInfo>();
        private DataManager m_data = DataManager.Instance;
        private string LatestAppVersion;

        public C610UpdatePage()
        {
            InitializeComponent();
            ListViewUpdateInfo.ItemsSource = m_deviceList;
            MainThreadEventCenter.Instance.AddEvent(EventsCode.DeviceUpdateRES, new Action<DeviceUpdateRESEvent>(OnDeviceUpdateRESEvent));
            MainThreadEventCenter.Instance.AddEvent(EventsCode.ReqConfigDownloaded, new Action<ConfigDownloadedEvent>(OnGetFirmwareCfg));
        }

        private void OnGetFirmwareCfg(ConfigDownloadedEvent ev)
        {
            ProductAndFirmwareInfo cfg = ev.ProductCfgObj;
            m_data.FirmwareConfigTable = cfg;
            this.Cursor = System.Windows.Input.Cursors.Arrow;
            LabNet.Visibility = cfg == null ? Visibility.Visible : Visibility.Hidden;
            if (cfg == null)
                return;
            string currentVer = Utility.MakeLongVersionStr(m_data.ProductInfo.AppVersion);
            LatestAppVersion = cfg.ListModules[0].ModuleVersion;
            if (LatestAppVersion != currentVer)
            {
                m_deviceList.Add(new ListviewDeviceInfo(currentVer, cfg.EnforceTime, "Formal", 1));
                //如果固件还没加载完毕，重新加载
                if (m_data.BytesFirmware == null)
                    UpdageManager.Instance.GetProductFirmware();
            }
            else
                m_deviceList.Add(new ListviewDeviceInfo(LatestAppVersion, cfg.EnforceTime, "Latest version", 0));
        }

        private void OnDeviceUpdateRESEvent(DeviceUpdateRESEvent obj)
        {
            if (obj.Result != 0)
            {
                new UpdatePopWindowFailed().ShowDialog();
                return;
            }
            new UpdatePopWindowSuccess().ShowDialog();
            m_deviceList.Clear();
            m_deviceList.Add(new ListviewDeviceInfo(LatestAppVersion ?? Utility.MakeLongVersionStr(m_data.ProductInfo.AppVersion), DateTime.Now.ToString(), "Latest version", 0));
            DeviceManager.Instance.CheckAllDeviceInfo(Device);
        }

        //升级：接收方ID为子类型(高3位)与模块ID(低5位)，设备ID用查询到的CPU ID；电子标签的 .enc 按其自己的格式（UpdateService）
        private void Update(string file, string version)
        {
            m_data.ProgressValue = 0;
            byte receiver = (byte)((m_data.ProductInfo.SubModuleType << 5) | m_data.ProductInfo.SubModuleID);
            UpdageManager.Instance.UpdateDevice(Device, file, m_data.Commom_Robot, null, receiver);
            new UpdatePopWindow(false) { Version = version }.ShowDialog();
        }

        private void ListViewBtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            string file = Directory.GetFiles("./").FirstOrDefault(f => f.EndsWith(".bin") || f.EndsWith(".enc"));
            if (file == null)
                MessageBox.Show("当前目录没有以.bin或.enc结尾的固件，请拷贝至当前目录");
            else
                Update(file, "0.0.0.0");
        }

        private void OnUpdateFromService(object sender, RoutedEventArgs e)
        {
            if (m_data.BytesFirmware == null)
                MessageBox.Show("正在后台下载固件,请稍后重试");
            else
                Update("firmware.bin.enc", LatestAppVersion);
        }

        private void OnUnLoaded(object sender, RoutedEventArgs e)
        {
            MainThreadEventCenter.Instance.RemoveEvent(EventsCode.DeviceUpdateRES);
            MainThreadEventCenter.Instance.RemoveEvent(EventsCode.ReqConfigDownloaded);
        }

        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            BtnLocalUpdate.Visibility = m_data.BTestFlag ? Visibility.Visible : Visibility.Collapsed;
            UpdageManager.Instance.GetProductConfig(Device, "0.0.0.0");
            this.Cursor = System.Windows.Input.Cursors.Wait;
        }
    }
}
