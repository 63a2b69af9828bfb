using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using RaltaNia.BrabeNix;

namespace RaltaNia
{
    /// <summary>
    /// 主窗口：启动服务，列出已连接设备，打开设备的控制页
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 数据定义
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_PORT = 0x0003;

        private DispatcherTimer m_timer;
        private SerialDisconnectWindow m_disconnectWindow;
        #endregion

        public MainWindow()
        {
            InitializeComponent();

            MainThreadEventCenter.Instance.AddEvent(EventsCode.NotifyDevicePage, new Action<NotifyDevicePageEvent>(e => listDevices.ItemsSource = e.ports));
            MainThreadEventCenter.Instance.AddEvent(EventsCode.LegalPorts, new Action<LegalPortsEvent>(e => listDevices.ItemsSource = e.ports));
            MainThreadEventCenter.Instance.AddEvent(EventsCode.BackToDevicePage, new Action<BackToDevicePageEvent>(e => ShowHome()));
            MainThreadEventCenter.Instance.AddEvent(EventsCode.BackToHome, new Action<BackToHomeEvent>(e => ShowHome()));
            MainThreadEventCenter.Instance.AddEvent(EventsCode.TellPortChangedToUI, new Action<TellPortChangedToUIEvent>(OnPortChanged));
            //设备回复（含接入时的设备查询回复）由 DeviceManager 按设备主键分发，填写 DataManager
            _ = DeviceManager.Instance;

            ServiceManager.Instance.Init();
            //更新服务器地址，设置 RALTANIA_SERVER 时指向别处
            string server = Environment.GetEnvironmentVariable("RALTANIA_SERVER");
            if (!string.IsNullOrEmpty(server))
            {
                ((NetService)ServiceManager.Instance.m_svcArr[ServiceID.NetService]).AddrDestination = server;
            }
            ServiceManager.Instance.Run();
            //测试模式（本地固件升级、TT 出厂测试），设置 RALTANIA_TEST=1 时打开
            DataManager.Instance.BTestFlag = Environment.GetEnvironmentVariable("RALTANIA_TEST") == "1";

            //UI线程分发服务投递的事件
            m_timer = new DispatcherTimer();
            m_timer.Interval = TimeSpan.FromMilliseconds(20);
            m_timer.Tick += (s, e) => MainThreadEventCenter.Instance.Dispatch();
            m_timer.Start();

            combLanguage.SelectedIndex = 0;
            SoftUpdateManager.Instance.CheckUpdate(this);
        }

        #region 页面切换
        private void ShowHome()
        {
            devicePage.Content = null;
            homePage.Visibility = Visibility.Visible;
            ServiceManager.Instance.m_svcArr[ServiceID.SerialportService].PostEvent(new TellCurrentDeviceEvent(null));
        }

        private void ShowControl(UIElement control)
        {
            homePage.Visibility = Visibility.Collapsed;
            devicePage.Content = control;
        }

        private void OnDeviceSelected(object sender, RoutedEventArgs e)
        {
            string key = (string)((Button)sender).Content;
            ServiceManager.Instance.m_svcArr[ServiceID.SerialportService].PostEvent(new TellCurrentDeviceEvent(key));

            switch (key)
            {
                case DeviceKeys.MOTOR:
                case DeviceKeys.MOTOR_C610:
                case DeviceKeys.MOTOR_GM6020:
                    ShowControl(new MotorControl(key));
                    break;
                case DeviceKeys.UWB:
                    ShowControl(new UWBControl());
                    break;
                case DeviceKeys.EMARKER:
                    ShowControl(new EMarkerControl());
                    break;
                default:
                    //裁判系统各模块：主控及其它
                    ShowControl(new RefereeSysControl());
                    break;
            }
        }

        private void OnBtnTello(object sender, RoutedEventArgs e)
        {
            ShowControl(new TelloControl());
        }

        private void OnBtnAIEdu(object sender, RoutedEventArgs e)
        {
            ShowControl(new AIEduControl());
        }

        private void OnBtnForum(object sender, RoutedEventArgs e)
        {
            new PelsaNoWebWindow().Show();
        }

        private void OnLanguageSelected(object sender, SelectionChangedEventArgs e)
        {
            String name = ((ComboBoxItem)((ComboBox)sender).SelectedItem).Name;
            if (!String.IsNullOrEmpty(name))
            {
                LanguageManager.Instance.LanguageChange(name, this);
            }
        }
        #endregion

        #region 串口插拔
        /// <summary>
        /// 当前设备的串口移除时提示，重新接入时关闭提示
        /// </summary>
        private void OnPortChanged(TellPortChangedToUIEvent e)
        {
            bool shown = m_disconnectWindow != null && m_disconnectWindow.IsVisible;
            if (e.flag == -1 && !shown)
            {
                m_disconnectWindow = new SerialDisconnectWindow(true);
                m_disconnectWindow.ParentWindow = this;
                m_disconnectWindow.Owner = this;
                m_disconnectWindow.Show();
            }
            else if (e.flag == 1 && shown)
            {
                m_disconnectWindow.Close();
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
        }

        /// <summary>
        /// 串口接入或移除时通知串口服务重新检查
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DEVICECHANGE && lParam != IntPtr.Zero
                && (wParam.ToInt32() == DBT_DEVICEARRIVAL || wParam.ToInt32() == DBT_DEVICEREMOVECOMPLETE))
            {
                DEV_BROADCAST_HDR hdr = Marshal.PtrToStructure<DEV_BROADCAST_HDR>(lParam);
                if (hdr.dbch_devicetype == DBT_DEVTYP_PORT)
                {
                    ServiceManager.Instance.m_svcArr[ServiceID.SerialportService].PostEvent(new CheckSerialPortEvent(HardWareCheck.GetStringSerialPorts()));
                }
            }
            return IntPtr.Zero;
        }
        #endregion

        private void OnClosed(object sender, EventArgs e)
        {
            m_timer.Stop();
            ServiceManager.Instance.CloseAllThread();
        }
    }
}
