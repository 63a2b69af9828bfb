/*
 * Drives the firmware update flow around the shared DataManager. It requests product configs and
 * firmware files through the FTP service, saves downloaded firmware to disk, and asks the
 * firmware-config service to flash a device. The constructor registers three event handlers, so
 * the singleton must be created before downloads complete or their events are not handled here.
 * Results come back as events that update DataManager fields such as BytesFirmware,
 * FirmwareConfigTable and ProgressValue.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;

namespace MotorUtility
{
    public class UpdageManager
    {
        private static UpdageManager m_instance = null;
        private static readonly object lockObj = new object();
        private DataManager m_data;

        /// <summary>
        /// Creating the singleton is what subscribes the handlers. Init runs once because the
        /// instance is created only once.
        /// </summary>
        private UpdageManager()
        {
            m_data = DataManager.Instance;
            Init();
        }

        //单例模式
        public static UpdageManager Instance
        {
            get
            {
                if (m_instance == null)
                {
                    lock (lockObj)
                    {
                        if (m_instance == null)
                            m_instance = new UpdageManager();
                    }
                }
                return m_instance;
            }
        }

        //事件初始化
        private void Init()
        {
            MainThreadEventCenter.Instance.AddEvent(MainEventType.DEVICE_UPDATE_ACK, OnDeviceUpdateAck);
            MainThreadEventCenter.Instance.AddEvent(MainEventType.DOWNLOAD_FIRMWARE, OnGetFirmware);
            MainThreadEventCenter.Instance.AddEvent(EventType.ConfigDownloadedEvent, OnGetConfig);

        }



        //发来固件数据
        //处理下载后的固件数据
        private void OnGetFirmware(FirmwareDownloadedEvent obj)
        {
            // A null cache leaves BytesFirmware unchanged and writes nothing to disk.
            if (obj.FirmwareCache == null)
                return;
                  
            // The in-memory copy is kept even if the disk write below fails, because that
            // exception is only logged.
            m_data.BytesFirmware = obj.FirmwareCache;

            try
            {
                // Without a local name, the firmware goes to one fixed file in the working
                // directory and replaces it each time. With a name, it goes to
                // firmwares/<name>.bin.enc, and the folder is created on first use.
                if (obj.LocalName == null)
                {
                    File.WriteAllBytes("firmware.bin.enc", obj.FirmwareCache);
                }
                else
                {
                    //判断固件的现有文件夹中是否存在
                    if (!Directory.Exists("firmwares"))
                    {
                        Directory.CreateDirectory("firmwares");
                        Shell.WriteLine(Shell.INFO,string.Format("Folder {0} has been created", "firmwares"));
                    }
                    File.WriteAllBytes(Path.Combine("firmwares", obj.LocalName + ".bin.enc"), obj.FirmwareCache);
                }
            }

            catch (Exception e)
            {
                Shell.WriteLine(Shell.ERROR, e.Message + e.StackTrace);
            }
         

        }

        //产品配置文件更新
        private void OnGetConfig(ConfigDownloadedEvent obj)
        {
            m_data.FirmwareConfigTable = obj.ProductCfgObj;            
            m_data.FirmwareConfigObjExistTime = DateTime.Now;
        }

        //更新固件进度更新
        private void OnDeviceUpdateAck(DeviceUpdateAckEvent obj)
        {
            // Only successful acks move the progress value. A non-zero recode leaves the last
            // progress value in place.
            if (obj.recode == 0)//更新成功
            {
                m_data.ProgressValue = (int)obj.updateProgress;
            }
        }

        //更新指定fmc设备固件
        public void UpdateDevice(string deviceName, string bin_path, robot_property_t robot,byte[] deviceId=null, byte receiverId = 0)
        {
            // When no id is given, the id recorded from this device's info reply is used. The
            // dictionary indexer throws KeyNotFoundException if no reply has arrived for that
            // device name.
            if (deviceId == null)
            {
                ServiceManager.Instance.m_svcArr[(int)SerivceIndex.FRIMWARMCONFIG].PostEvent(new DeviceUpdateReqEvent(deviceName, bin_path, DataManager.Instance.DicDeviceIDs[deviceName], robot,receiverId));
              
            }
            else
            {
                ServiceManager.Instance.m_svcArr[(int)SerivceIndex.FRIMWARMCONFIG].PostEvent(new DeviceUpdateReqEvent(deviceName, bin_path, deviceId, robot,receiverId));
            }

        }


        public void GetProductConfig(string productid=null, string productversion =null)
        {
            m_data.BytesFirmware = null; //换产品：丢弃上一产品缓存的固件
            // Both arguments must be non-null to be used. If either one is null, the product id
            // and version taken from the last device-info reply are sent instead.
            if (productid != null && productversion != null)
            {
                ServiceManager.Instance.m_svcArr[(int)SerivceIndex.FTP].PostEvent(new ConfigDownloadEvent(productid, productversion, null));
            }
            else
            {
                ServiceManager.Instance.m_svcArr[(int)SerivceIndex.FTP].PostEvent(new ConfigDownloadEvent(m_data.ProductInfo.ProductID,
                    m_data.ProductInfo.ProductVersion));
            }
        }

        public void GetProductFirmware()
        {
            // Needs a config that has already been downloaded. One FTP request is posted per
            // listed module, and each reply reaches OnGetFirmware separately, so BytesFirmware
            // ends up holding whichever file was handled last.
            foreach(ModuleInfo item in m_data.FirmwareConfigTable.ListModules)
            {
                ServiceManager.Instance.m_svcArr[(int)SerivceIndex.FTP].PostEvent(new FirmwareDownloadEvent(
                     m_data.FirmwareConfigTable.ProductVersion,m_data.FirmwareConfigTable.ProductID,
                    item.ModuleVersion, item.ModuleID, item.ModuleFirmwName));
            }
        }

        public void test()
        {
            ServiceManager.Instance.m_svcArr[(int)SerivceIndex.FRIMWARMCONFIG].PostEvent(new TestEvent());
            ServiceManager.Instance.m_svcArr[(int)SerivceIndex.SERIAL_PORT].PostEvent(new TestEvent());
        }



    }


}
