/*
 * Shows one module's type, id, loader version and app version in a group box, and drives that
 * module's firmware upgrade. SetModuleItems fills the bound GroupBoxItem, then checks the firmware
 * config table to enable the upgrade button and pick a firmware file. The button toggles between
 * joining and leaving a shared CUpdateQueue, and ClickUpdate starts the transfer. Progress and
 * result events from MainThreadEventCenter update the bar and the message. After a result the
 * control leaves the queue and, two seconds later, asks for fresh module info.
 */
namespace RaltaNia.UserControls
{
    using RefereeSys_Pages;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Threading;

    public partial class GroupBoxControl : UserControl
    {
        /// <summary>
        /// Zero means the last upgrade ended without error. A failed result sets it to -1, and a
        /// later success puts it back to 0.
        /// </summary>
        private int isError = 0x00;
        public bool IsError
        {
            get
            {
                if (isError == 0x00)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
        public GroupBoxItem m_LocalModuleItem = new GroupBoxItem();
        /// <summary>
        /// Works as a one-shot delay: OnTimer stops it on its first tick, so each upgrade result
        /// triggers a single info query two seconds later.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Holds only the folder until CompareAppVersionLeglely sets a full file name. Until then
        /// BtnUpdateEnter's File.Exists check fails.
        /// </summary>
        private string m_LocalFirmwPath = "firmwares/";
        /// <summary>
        /// True while this control is queued or upgrading. OnBtnUpdate uses it to decide whether a
        /// click enters the queue or cancels.
        /// </summary>
        private bool bBtnUpdateFlag = false;
        /// <summary>
        /// Shared queue handed in by SetModuleItems. The button handlers and OnUpdateEndAckEvent
        /// use it, so SetModuleItems must run before the button is used.
        /// </summary>
        private CUpdateQueue UpdateQue;
        public GroupBoxControl()
        {
            this.InitializeComponent();
            this.timer.Interval = TimeSpan.FromSeconds(2.0);
            this.timer.Tick += new EventHandler(this.OnTimer);

            // Each binding reads a GroupBoxItem property by name, so these path strings must match
            // the names GroupBoxItem raises in PropertyChanged.
            Binding typebinding = new Binding("ModuleType");
            typebinding.Source = m_LocalModuleItem;
            Binding idbinding = new Binding("ModuleId");
            idbinding.Source = m_LocalModuleItem;
            Binding loaderbinding = new Binding("LoaderVersion");
            loaderbinding.Source = m_LocalModuleItem;
            loaderbinding.Converter = new VersionConverter();
            Binding appbinding=new Binding("AppVersion");
            appbinding.Source=m_LocalModuleItem;
            appbinding.Converter = new VersionConverter();
            Binding progressbinding = new Binding("ProgressValue");
            progressbinding.Source = m_LocalModuleItem;
            Binding bkbinding = new Binding("BKGroudState");
            bkbinding.Converter = new BkConverter();
            bkbinding.Source = m_LocalModuleItem;

            this.TxtType.SetBinding(TextBlock.TextProperty, typebinding);
            this.TxtId.SetBinding(TextBlock.TextProperty,idbinding);
            this.TxtLoader.SetBinding(TextBlock.TextProperty,loaderbinding);
            this.TxtApp.SetBinding(TextBlock.TextProperty,appbinding);
            this.progressUpdate.SetBinding(ProgressBar.ValueProperty,progressbinding);
            this.groupBox.SetBinding(GroupBox.BackgroundProperty, bkbinding);

        }

        private void OnTimer(object sender, EventArgs e)
        {
            this.timer.Stop();

            // ModuleType holds the name made by DeviceKeys.GetKeyTypeName, and Dic_DeviceKeyToType
            // maps that name back to the type byte.
            module_property_t module = new module_property_t();
            module.type = DeviceKeys.Dic_DeviceKeyToType[this.m_LocalModuleItem.ModuleType];
            module.id = this.m_LocalModuleItem.ModuleId;
            // The query always names "mainboard" as the device, whatever this module's type.
            DeviceManager.Instance.CheckRefereeModuleInfo("mainboard", module);
        }

        public void ClickUpdate()
        {          
            this.progressUpdate.Visibility = Visibility.Visible;
            this.TxtInfoShow(InfoLevel.Warning, "Referee_Upgrading");
            // The device name is rebuilt from the type byte and id in the same way SetModuleItems
            // built ModuleType. The firmware path passed on is the one last set by
            // CompareAppVersionLeglely.
            string devicename = DeviceKeys.GetKeyTypeName(DeviceKeys.Dic_DeviceKeyToType[this.m_LocalModuleItem.ModuleType], this.m_LocalModuleItem.ModuleId);
            UpdageManager.Instance.UpdateDevice(devicename, this.m_LocalFirmwPath, this.m_LocalModuleItem.robot, this.m_LocalModuleItem.DeviceId, this.m_LocalModuleItem.ModuleId);
        }

        public void ClickCancleUpdate()
        {
            this.progressUpdate.Visibility = Visibility.Hidden;
            // Only the progress bar is hidden here. The cancel request goes to the update service
            // as an event, and the button caption, flag and queue are not touched.
            ServiceManager.Instance.m_svcArr[ServiceID.UpdateService].PostEvent<UpdateCancleEvent>(new UpdateCancleEvent());
        }

        public void OnBtnUpdate(object sender, RoutedEventArgs e)
        {
            if (this.bBtnUpdateFlag == false)
            {
                BtnUpdateEnter();
            }
            else
            {
                BtnUpdateCancle();
            }
        }

        public void BtnUpdateEnter()
        {
            this.bBtnUpdateFlag = true;
            // A missing file undoes the flag at once and restores the upgrade caption, so the
            // control never joins the queue without a firmware file on disk.
            if (!File.Exists(this.m_LocalFirmwPath))
            {
                this.bBtnUpdateFlag = false;
                this.buttonUpdate.SetResourceReference(Button.ContentProperty, "upgrade");
                this.TxtInfoShow(InfoLevel.Failed, "Referee_BinDownloadFailed");
            }
            else
            {
                this.buttonUpdate.SetResourceReference(Button.ContentProperty, "Referee_Cancle");
                this.TxtInfoShow(InfoLevel.Warning, "Referee_WaitUpgrade");
                this.UpdateQue.EnterQueue(this);
            }
        }

        public void BtnUpdateCancle()
        {
            this.bBtnUpdateFlag = false;
            this.UpdateQue.Remove(this);
            this.buttonUpdate.SetResourceReference(Button.ContentProperty, "upgrade");
            this.TxtInfoShow(InfoLevel.Success, "Referee_CancleUpgrade");
        }

        private void OnBtnSet(object sender, RoutedEventArgs e)
        {
            byte moduleType = DeviceKeys.Dic_DeviceKeyToType[this.m_LocalModuleItem.ModuleType];
            // Packs the module's type byte, id, versions, device id and robot into a ModuleItem
            // whose last argument is 0. It then posts that item with navigation code 1 to the main
            // thread.
            ModuleItem param = new ModuleItem(moduleType, this.m_LocalModuleItem.ModuleId, this.m_LocalModuleItem.LoaderVersion, this.m_LocalModuleItem.AppVersion, this.m_LocalModuleItem.DeviceId, this.m_LocalModuleItem.robot, 0);
            MainThreadEventCenter.Instance.PostEvent<NavigatePageEvent>(new NavigatePageEvent(1, param));
        }

        public void SetModuleItems(byte type, byte id, uint loadversion, uint appversion, robot_property_t robo, byte[] devicedid, CUpdateQueue updateque, uint reserved = 0)
        {
            this.m_LocalModuleItem.ModuleType = DeviceKeys.GetKeyTypeName(type, id);
            this.m_LocalModuleItem.ModuleId = id;
            this.m_LocalModuleItem.LoaderVersion = loadversion;
            this.m_LocalModuleItem.AppVersion = appversion;
            this.m_LocalModuleItem.DeviceId = devicedid;
            this.m_LocalModuleItem.Reserved = reserved;
            this.m_LocalModuleItem.robot = robo;
            this.UpdateQue = updateque;

            // Only an RFID module makes the set button visible. For other modules its visibility
            // is left unchanged.
            if (m_LocalModuleItem.ModuleType == "RFID")
            {
                buttonSet.Visibility = Visibility.Visible;
            }

            UpdateUIFromBinConfig();                                              
        }

        private void ControlLoaded(object sender, RoutedEventArgs e)
        {
            // Every GroupBoxControl subscribes to the same broadcast events, so each handler
            // filters by module name and id.
            MainThreadEventCenter.Instance.AddEvent(EventsCode.DeviceUpdateAck, new Action<DeviceUpdateAckEvent>(this.OnUpdateDataAckEvent));
            MainThreadEventCenter.Instance.AddEvent(EventsCode.DeviceUpdateRES, new Action<DeviceUpdateRESEvent>(this.OnUpdateEndAckEvent));
        }

        private void OnUpdateEndAckEvent(DeviceUpdateRESEvent obj)
        {
            // On a match the flag, caption and progress bar are reset and the control leaves the
            // queue, whatever the result, so a failed upgrade can be retried. Only success
            // disables the button.
            if ((obj.ModuleName == this.m_LocalModuleItem.ModuleType) && (obj.ModuleId == this.m_LocalModuleItem.ModuleId))
            {
                if (obj.Result == 0)
                {
                    this.TxtInfoShow(InfoLevel.Success, "Referee_UpgradeSuccess");
                    this.buttonUpdate.IsEnabled = false;
                    this.isError = 0;
                }
                else
                {
                    this.TxtInfoShow(InfoLevel.Failed, "Referee_UpgradeFailed");
                    this.isError = -1;
                }
                this.bBtnUpdateFlag = false;
                this.buttonUpdate.SetResourceReference(Button.ContentProperty, "upgrade");
                this.progressUpdate.Visibility = Visibility.Hidden;
                this.UpdateQue.Dequeue();
                this.timer.Start();
            }
        }

        private void TxtInfoShow(InfoLevel level, string str)
        {
            switch (level)
            {
                case InfoLevel.Normal:
                    {
                        TxtInfo.Foreground = null;
                        break;
                    }
                case InfoLevel.Success:
                    {
                        TxtInfo.Foreground = Brushes.Green;
                        break;
                    }
                case InfoLevel.Failed:
                    {
                        TxtInfo.Foreground = Brushes.Red;
                        break;
                    }
                case InfoLevel.Warning:
                    {
                        TxtInfo.Foreground = Brushes.OrangeRed;
                        break;
                    }

            }
            // The text is set as a resource reference by key, so the message changes when the
            // resource behind that key changes.
            TxtInfo.SetResourceReference(TextBlock.TextProperty,str);            
        }

        private void OnUpdateDataAckEvent(DeviceUpdateAckEvent obj)
        {
            if ((obj.ModuleName == this.m_LocalModuleItem.ModuleType) && (obj.ModuleId == this.m_LocalModuleItem.ModuleId))
            {
                // Copying the control's own Visibility shows the bar on the first progress event,
                // even if ClickUpdate did not run.
                if (this.progressUpdate.Visibility != this.Visibility)
                {
                    this.progressUpdate.Visibility = this.Visibility;
                }
                this.m_LocalModuleItem.ProgressValue = (int)obj.updateProgress;
            }
        }

        private void ControlUnloaded(object sender, RoutedEventArgs e)
        {
            MainThreadEventCenter.Instance.RemoveDelEvent(EventsCode.DeviceUpdateAck, new Action<DeviceUpdateAckEvent>(this.OnUpdateDataAckEvent));
            MainThreadEventCenter.Instance.RemoveDelEvent(EventsCode.DeviceUpdateRES, new Action<DeviceUpdateRESEvent>(this.OnUpdateEndAckEvent));
        }                      

        public void UpdateUIFromBinConfig()
        {
            // With no config table, the button state and firmware path stay as they are.
            ProductAndFirmwareInfo firmwarecfg = DataManager.Instance.FirmwareConfigTable;
            if (firmwarecfg == null)
            {
                return;
            }
            foreach (ModuleInfo info in firmwarecfg.ListModules)
            {
                // Names are matched here without regard to case, but the branch below compares
                // exact strings, so a name differing only in case goes to OtherModuleUpdateUI.
                if (info.ModuleName.ToLower() != m_LocalModuleItem.ModuleType.ToLower())
                    continue; 
                // Every matching entry is processed, so when several pass their checks, the last
                // one decides the firmware path.
                if (m_LocalModuleItem.ModuleType == "mainboard")
                {
                    
                    MainBorderModuleUpdateUI(info);
                    
                }
                else if (m_LocalModuleItem.ModuleType == "speedDetect")
                {
                    DetectSpeedModuleUpdateUI(info);
                    continue;
                }
                else
                {
                    OtherModuleUpdateUI(info);
                    continue;
                }
            }
        }

        private void MainBorderModuleUpdateUI(ModuleInfo configItm)
        {
            string normalRobotId = "0001";
            string heroId = "5001";
            bool bOK = false;
            // Robot type picks which config ID fits this mainboard. Types 5 and 255 need "5001",
            // and every other type needs "0001". Example: a type 3 robot accepts only an entry
            // whose ModuleID is "0001".
            if (m_LocalModuleItem.robot.type == 5)
            {
                if (configItm.ModuleID == heroId)
                {
                    bOK = true;
                }
            }
            else if ((m_LocalModuleItem.robot.type >=1 && m_LocalModuleItem.robot.type <=4) || (m_LocalModuleItem.robot.type == 6))
            {
                if (configItm.ModuleID == normalRobotId)
                {
                    bOK = true;
                }
            }
            else if (m_LocalModuleItem.robot.type == 255)
            {
                if (configItm.ModuleID == heroId)
                {
                    bOK = true;
                }
            }
            else
            {
                if (configItm.ModuleID == normalRobotId)
                {
                    bOK = true;
                }
            }
            if (bOK == true)
            {
                this.CompareAppVersionLeglely(configItm);
            }
        }

        private void DetectSpeedModuleUpdateUI(ModuleInfo configItm)
        {
            string strLoaderVersion = Utility.MakeLongVersionStr(this.m_LocalModuleItem.LoaderVersion);
            string str1 = Utility.MakeLongVersionStr(this.m_LocalModuleItem.AppVersion);
            string oldID = "1603";
            string newID = "1703";
            string newNewID = "0003";
            bool bOk = false;

            if (strLoaderVersion == "2.0.0.0")
            {
                if (configItm.ModuleID != oldID)
                {
                    return;
                }
                bOk = true;

            }
            else if ((strLoaderVersion == "2.0.0.1") && (this.m_LocalModuleItem.AppVersion < Utility.MakeLongVersionInt("4.0.1.0")))
            {
                if (configItm.ModuleID != newID)
                {
                    return;
                }
                bOk = true;
            }
            else if ((this.m_LocalModuleItem.AppVersion >= Utility.MakeLongVersionInt("4.0.1.0")) && ((this.m_LocalModuleItem.AppVersion < Utility.MakeLongVersionInt("255.255.255.255"))))
            {
                if (configItm.ModuleID != newNewID)
                {
                    return;
                }
                bOk = true;
            }
            else if ((this.m_LocalModuleItem.AppVersion == Utility.MakeLongVersionInt("255.255.255.255")) &&
                (strLoaderVersion == "2.0.0.1"))
            {
                if (configItm.ModuleID != newID)
                {
                    return;
                }
                bOk = true;
            }
            if (bOk == true)
            {
                this.CompareAppVersionLeglely(configItm);
            }
        }

        private void OtherModuleUpdateUI(ModuleInfo configItm)
        {
            this.CompareAppVersionLeglely(configItm);
        }
        private void CompareAppVersionLeglely(ModuleInfo configItm)
        {
            if (configItm.ModuleVersion != Utility.MakeLongVersionStr(this.m_LocalModuleItem.AppVersion))
            {
                this.buttonUpdate.IsEnabled = true;
                this.m_LocalFirmwPath = "firmwares/" + string.Format("{0}_{1}.bin.enc", configItm.ModuleID, configItm.ModuleVersion);
            }
            else
            {
                TxtInfoShow(InfoLevel.Success, "Referee_Normal");
            }
        }

        public enum InfoLevel : int
        {
            Normal,Success,Failed,Warning
        }
    }
}
