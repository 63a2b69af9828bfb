using System;
using System.Collections.Generic;
using RaCtrlBox.ProtocolInterface;
using RaCtrlBox.DataModel;
using MotorUtility;

/// <summary>
/// 设备请求管理：界面通过它组包下发到设备，设备回复按设备主键分发给各协议解析
/// </summary>
public class DeviceManager
{
    static DeviceManager instance = null;
    static readonly object objLock = new object();

    //设备主键 -> 最近一次回复的发送方（作为下发的接收方）
    readonly Dictionary<string, module_property_t> m_receivers = new Dictionary<string, module_property_t>();
    ushort m_seq = 0;

    private DeviceManager()
    {
        MainThreadEventCenter.Instance.AddEvent(EventsCode.PackageReceived, new Action<PackageReceivedEvent>(OnPackageReceived));
    }

    public static DeviceManager Instance
    {
        get
        {
            if (instance == null)
            {
                lock (objLock)
                {
                    if (instance == null)
                        instance = new DeviceManager();
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// 按设备主键分发收到的包
    /// </summary>
    void OnPackageReceived(PackageReceivedEvent ev)
    {
        CommonHeader_V3 hdr = (CommonHeader_V3)Utility.BytesToStruct(ev.data, 0, typeof(CommonHeader_V3));
        lock (m_receivers)
            m_receivers[ev.device] = hdr.sender;

        switch (ev.device)
        {
            case DeviceKeys.MOTOR_GM6020:
                GM6020ProtoAnalysis.ProtocalAnalysis(ev.data, ev.device);
                break;
        }
    }

    /// <summary>
    /// 接收方：该设备回复过则用其模块属性，否则按主键类型广播
    /// </summary>
    module_property_t Receiver(string device)
    {
        lock (m_receivers)
        {
            if (m_receivers.ContainsKey(device))
                return m_receivers[device];
        }
        module_property_t receiver;
        receiver.type = DeviceKeys.Dic_DeviceKeyToType[device];
        receiver.id = 0xFF;
        return receiver;
    }

    void Send(string device, int cmd, object req)
    {
        byte[] data = req == null ? null : Utility.StrcutToBytes(req);
        ProtocalManager.SendPackage(device, (ushort)cmd, m_seq++, data, data == null ? 0 : data.Length, Receiver(device));
    }

    /// <summary>
    /// 查询设备版本及CPU ID
    /// </summary>
    public void CheckAllDeviceInfo(string device)
    {
        Send(device, ProtocolCommand.CMD_ID_QUERY_DEVICE_INFO, null);
    }
}
