/*
 * Runs a WPF page that force-updates firmware on one referee module picked by type, ID and robot.
 * Picking a module type refills the module ID list and the firmware list, and picking a firmware
 * sets the encrypted file path. The robot type and ID boxes feed the robot values used when no
 * stored record supplies them. The update button checks the file, builds or patches a header
 * record and hands it to UpdageManager.UpdateDevice. Progress and result events are subscribed
 * only while the page is loaded, and they drive the progress bar and the tip label.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace RaltaNia.RefereeSys_Pages
{
    /// <summary>
    /// RefereeForceUpdarePage.xaml 的交互逻辑
    /// </summary>
    public partial class RefereeForceUpdarePage : Page
    {
        DataManager m_data;
        UpdageManager m_updateMgr;
        string m_currentEncPath;
        private byte m_moduleType;
        private byte m_moudleId;

        private byte m_robotType;
        private byte m_robotId;
        /// <summary>
        /// Maps the module type box's item index to a module type byte; for example index 6 maps to
        /// type 8. Index 0 is the "-" item and has no key, so picking it changes nothing.
        /// </summary>
        Dictionary<int, byte> m_ModTypeComboxHash = new Dictionary<int, Byte>()
            {
            {1, 1},
            {2, 2},
            {3, 3},
            {4, 4},
            {5, 5},
            {6, 8},
            {7, 14}};

        public RefereeForceUpdarePage()
        {
            m_data = DataManager.Instance;
            m_updateMgr = UpdageManager.Instance;
            InitializeComponent();
            Init();
        }

        void Init()
        {
            InitCombModuleTypeBox();
            //机器人类型：下拉框序号即类型，有名称的显示名称；机器人ID：显示的数字即ID
            for (int i = 0; i <= 255; i++)
            {
                // Items are added in order 0 to 255, so an item's index equals the robot type
                // value; defined Robot_Type values show their name, and the rest show the number.
                comboBox_RobotType.Items.Add(new ComboBoxItem { Content = Enum.IsDefined(typeof(Robot_Type), i) ? ((Robot_Type)i).ToString() : i.ToString() });
                comboBox_RobotId.Items.Add(new ComboBoxItem { Content = i.ToString() });
            }
        }

        void InitCombModuleTypeBox()
        {
            //序号0不对应模块类型
            comboBox_moduleType.Items.Add(new ComboBoxItem { Content = "-" });
            // Keys must run without gaps from 1 to Count so that the item added at position i
            // shows the type stored under key i.
            for (int i = 1; i <= m_ModTypeComboxHash.Count; i++)
            {
                comboBox_moduleType.Items.Add(new ComboBoxItem { Content = DeviceKeys.Dic_DeviceTypeToString[m_ModTypeComboxHash[i]] });
            }
        }

        void OnBtnForceUpdate(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(m_currentEncPath))
            {
                this.label_Tip.Content = "Firware path is null!";
                return;
            }

            if (!System.IO.File.Exists(m_currentEncPath))
            {
                this.label_Tip.Content = "Firware is not exist!";
                    return;
            }

            string module = DeviceKeys.GetKeyTypeName(m_moduleType, 0);

            // A stored record keeps its own deviceId and robot. Without one, a new header gets a
            // 12-byte deviceId of zeros plus the robot and module chosen in the boxes.
            CommonHeaderData data = m_data.refereeModulesData.FindData(m_moduleType, m_moudleId);
            if (data == null)
            {
                data = new CommonHeaderData();
                data.deviceId = new byte[12];

                data.robot.type = m_robotType;
                data.robot.id = m_robotId;

                data.module.type = m_moduleType;
                data.module.id = m_moudleId;
            }
            else
            {
                // A stored robot type of 255 is replaced by the chosen robot type and ID; any
                // other stored robot is kept as is.
                if (data.robot.type == 255)
                {
                    data.robot.type = m_robotType;
                    data.robot.id = m_robotId;
                }
            }

            UpdageManager.Instance.UpdateDevice(module, m_currentEncPath, data.robot, data.deviceId, data.module.id);

        }

        void OnPageLoad(object sender, RoutedEventArgs e)
        {
            // The same handler methods must be removed in OnPageUnload, or events keep updating a
            // page that is gone.
            MainThreadEventCenter.Instance.AddEvent(MessageType.UpdateModule_CMD_PROGRESS_ACK, new Action<DeviceUpdateAckEvent>(OnUpdateDataAckEvent));
            MainThreadEventCenter.Instance.AddEvent(MessageType.UpdateModule_CMD_RES, new Action<DeviceUpdateRESEvent>(OnUpdateEndAckEvent));
            return;
        }

        void OnPageUnload(object sender, RoutedEventArgs e)
        {
            MainThreadEventCenter.Instance.RemoveDelEvent(MessageType.UpdateModule_CMD_PROGRESS_ACK, new Action<DeviceUpdateAckEvent>(OnUpdateDataAckEvent));
            MainThreadEventCenter.Instance.RemoveDelEvent(MessageType.UpdateModule_CMD_RES, new Action<DeviceUpdateRESEvent>(OnUpdateEndAckEvent));
            return;
        }

        private void OnMoudleTypeSelected(object sender, SelectionChangedEventArgs e)
        {
            int index = comboBox_moduleType.SelectedIndex;
            // Index 0 and the -1 of an empty selection are not keys, so the last module type stays
            // in effect.
            if (m_ModTypeComboxHash.ContainsKey(index))
            {
                m_moduleType = m_ModTypeComboxHash[index];
                ModuleIDSetter(m_moduleType);
                FirmwareSetter(m_moduleType);
            }
        }

        private void OnMoudleIDSelected(object sender, SelectionChangedEventArgs e)
        {
            // Index equals module ID, because ModuleIDSetter lists IDs 0 to count-1 in order.
            m_moudleId = (byte)checkbox_ModuleID.SelectedIndex;
        }

        private void OnFirmwareSelected(object sender, SelectionChangedEventArgs e)
        {
            if (this.comboBox_firmare.SelectedItem == null)
                return;
            string moduleId = (string)(this.comboBox_firmare.SelectedItem as ComboBoxItem).Content;
            foreach(var item in m_data.FirmwareConfigTable.ListModules)
            {
                if(item.ModuleID == moduleId)
                {
                    // Builds a path relative to the working directory, for example ID "A" with
                    // version "2" gives firmwares/A_2.bin.enc; if several entries share the ID,
                    // the last one wins.
                    m_currentEncPath = $"firmwares/{item.ModuleID}_{item.ModuleVersion}.bin.enc";
                }
            }
        }

        private void OnRobotTypeSelected(object sender, SelectionChangedEventArgs e)
        {
            m_robotType = (byte)comboBox_RobotType.SelectedIndex;
        }

        private void OnRobotIdSelected(object sender, SelectionChangedEventArgs e)
        {
            // Parses the shown number rather than using the index, though with items 0 to 255 in
            // order both give the same value.
            m_robotId = (byte)Convert.ToInt32((this.comboBox_RobotId.SelectedItem as ComboBoxItem).Content.ToString());
        }

        void OnUpdateEndAckEvent(DeviceUpdateRESEvent ev)
        {
            // Result 0 means success, and any other value means failure.
            if (ev.Result == 0)
            {
                this.label_Tip.Content = "升级成功";
            }
            else
            {
                this.label_Tip.Content = "升级失败";
            }
        }

        void OnUpdateDataAckEvent(DeviceUpdateAckEvent ev)
        {
            this.progressBar_update.Value = ev.updateProgress;
        }

        //模块ID下拉框序号即模块ID：装甲模块4个，测速模块2个（17mm、42mm），其他1个
        void ModuleIDSetter(byte moduleType)
        {
            // Strike modules get 4 IDs, speed-detect modules get 2, and every other type gets 1.
            int count = 1;
            if (moduleType == (byte)Protocal_MoudleType_e.MOUDLE_TYPE_STRIKE)
                count = 4;
            else if (moduleType == (byte)Protocal_MoudleType_e.MOUDLE_TYPE_SPEEDDETECT)
                count = 2;
            checkbox_ModuleID.Items.Clear();
            for (int i = 0; i < count; i++)
            {
                checkbox_ModuleID.Items.Add(new ComboBoxItem { Content = i.ToString() });
            }
            // Setting index 0 raises OnMoudleIDSelected, which resets m_moudleId to 0.
            checkbox_ModuleID.SelectedIndex = 0;
        }

        //已下载的配置中该类型模块的固件，按模块ID列出
        void FirmwareSetter(byte moduleType)
        {
            comboBox_firmare.Items.Clear();
            // Clears the path so a firmware from the previous module type cannot be sent; if
            // nothing matches, the button reports a null path.
            m_currentEncPath = null;
            if (m_data.FirmwareConfigTable == null)
                return;
            string name = DeviceKeys.Dic_DeviceTypeToString[moduleType];
            foreach (var item in m_data.FirmwareConfigTable.ListModules)
            {
                // Compares the lowercased names, so a config name that differs only in case still
                // matches.
                if (item.ModuleName.ToLower() == name.ToLower())
                    comboBox_firmare.Items.Add(new ComboBoxItem { Content = item.ModuleID });
            }
            // Selecting the first entry raises OnFirmwareSelected, which sets m_currentEncPath.
            if (comboBox_firmare.Items.Count > 0)
                comboBox_firmare.SelectedIndex = 0;
        }
    }
}
