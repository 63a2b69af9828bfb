using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RaltaNia.UserControls;

namespace RaltaNia.RefereeSys_Pages
{
    /// <summary>
    /// 裁判系统升级页：向主控板查询其后的模块，每个模块一个 GroupBoxControl（共用一个升级队列），
    /// 从服务器取裁判系统配置与各模块固件；RFID 模块的设置打开 RefereeSetPage，取消后回到本页
    /// </summary>
    public partial class RefereeUpdatePage : Page
    {
        private const string ProductID = "referee";
        private const string ProductVersion = "0.0.0.0";
        private CUpdateQueue m_updateQueue = new CUpdateQueue();
        //模块类型、ID -> 模块控件
        private Dictionary<int, GroupBoxControl> m_modules = new Dictionary<int, GroupBoxControl>();

        public RefereeUpdatePage()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            MainThreadEventCenter.Instance.AddEvent(EventsCode.TellModuleItemObj, new Action<ModuleItemObjectEvent>(OnModuleItem));
            MainThreadEventCenter.Instance.AddEvent(EventsCode.ReqConfigDownloaded, new Action<ConfigDownloadedEvent>(OnGetFirmwareCfg));
            MainThreadEventCenter.Instance.AddEvent(EventsCode.NavigatePage, new Action<NavigatePageEvent>(OnNavigatePage));
            DataManager.Instance.refereeModulesData.Clear();
            UpdageManager.Instance.GetProductConfig(ProductID, ProductVersion);
            DeviceManager.Instance.CheckAllDeviceInfo(DeviceKeys.MAINBOARD);
        }

        private void OnUnLoaded(object sender, RoutedEventArgs e)
        {
            MainThreadEventCenter.Instance.RemoveDelEvent(EventsCode.TellModuleItemObj, new Action<ModuleItemObjectEvent>(OnModuleItem));
            MainThreadEventCenter.Instance.RemoveDelEvent(EventsCode.ReqConfigDownloaded, new Action<ConfigDownloadedEvent>(OnGetFirmwareCfg));
            MainThreadEventCenter.Instance.RemoveDelEvent(EventsCode.NavigatePage, new Action<NavigatePageEvent>(OnNavigatePage));
        }

        /// <summary>
        /// 模块查询回复：新模块加一个控件，已有的刷新版本
        /// </summary>
        private void OnModuleItem(ModuleItemObjectEvent ev)
        {
            ModuleItem item = ev.ModuleItem;
            int key = (item.ModuleType << 8) | item.ModuleId;
            GroupBoxControl control;
            if (!m_modules.TryGetValue(key, out control))
            {
                control = new GroupBoxControl();
                m_modules.Add(key, control);
                ModulesPanel.Children.Add(control);
            }
            control.SetModuleItems(item.ModuleType, item.ModuleId, item.Loader_version, item.App_version, item.Robot, item.DeviceId, m_updateQueue, item.Reserved);
        }

        /// <summary>
        /// 配置下载完成：下载各模块固件（存为 firmwares/模块ID_版本.bin.enc），各模块比较版本
        /// </summary>
        private void OnGetFirmwareCfg(ConfigDownloadedEvent obj)
        {
            DataManager.Instance.FirmwareConfigTable = obj.ProductCfgObj;
            if (obj.ProductCfgObj == null)
            {
                LabNet.Visibility = Visibility.Visible;
                return;
            }
            LabNet.Visibility = Visibility.Hidden;
            UpdageManager.Instance.GetProductFirmware();
            foreach (GroupBoxControl control in m_modules.Values)
            {
                control.UpdateUIFromBinConfig();
            }
        }

        /// <summary>
        /// 1：打开 RFID 模块的读写卡页；0：回到模块列表
        /// </summary>
        private void OnNavigatePage(NavigatePageEvent ev)
        {
            if (ev.page == 1)
            {
                RefereeSetPage page = new RefereeSetPage();
                page.RFIDModuleItem = (ModuleItem)ev.param;
                SetFrame.Navigate(page);
                SetFrame.Visibility = Visibility.Visible;
                ModulesView.Visibility = Visibility.Collapsed;
            }
            else if (ev.page == 0)
            {
                SetFrame.Content = null;
                SetFrame.Visibility = Visibility.Collapsed;
                ModulesView.Visibility = Visibility.Visible;
            }
        }
    }
}
