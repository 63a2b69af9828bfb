using System;
using System.Collections.Generic;
using System.Threading;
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

    //GM6020 周期数据交互：保持最近一次请求，定时下发
    public const int ExchangePeriod = 200;
    readonly Timer m_exchangeTimer;
    string m_exchangeDevice;
    motor_gm6020_data_exchage_request_t m_exchangeReq;

    //最近一次交出基站坐标回复的分发序号
    int m_anchDrain;

    private DeviceManager()
    {
        MainThreadEventCenter.Instance.AddEvent(EventsCode.PackageReceived, new Action<PackageReceivedEvent>(OnPackageReceived));
        m_exchangeTimer = new Timer(OnExchangeTimer, null, Timeout.Infinite, Timeout.Infinite);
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
            case DeviceKeys.MOTOR:
            case DeviceKeys.MOTOR_C610:
            case DeviceKeys.EMARKER:
                C620ProtoAnalysis.ProtocalAnalysis(ev.data, ev.device);
                break;
            case DeviceKeys.UWB:
                //基站坐标回复每次分发只交一个：界面逐个从 DataManager 读取
                if (hdr.cmd_Id == ProtocolCommand.CMD_UWB_GET_ANCH_POS)
                {
                    if (m_anchDrain == MainThreadEventCenter.Instance.DrainCount)
                    {
                        MainThreadEventCenter.Instance.PostEvent(ev);
                        break;
                    }
                    m_anchDrain = MainThreadEventCenter.Instance.DrainCount;
                }
                UWBProtoAnalysis.ProtocalAnalysis(ev.data, ev.device);
                break;
            case DeviceKeys.MAINBOARD:
            case DeviceKeys.STRIKE:
            case DeviceKeys.SPEEDDETECT:
            case DeviceKeys.RFID:
            case DeviceKeys.BLOODBAR:
            case DeviceKeys.CAMERA:
            case DeviceKeys.VIDEOTRANSFER:
            case DeviceKeys.WIRELESS:
            case DeviceKeys.ROBOTCONTROL:
            case DeviceKeys.BLOODPOOL:
            case DeviceKeys.TRAP:
            case DeviceKeys.AIRCRAFTTRIGGER:
            case DeviceKeys.UWB_REF:
                RefereeProtoAnalysis.ProtocalAnalysis(ev.data, ev.device);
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
        Send(device, cmd, req == null ? null : Utility.StrcutToBytes(req), Receiver(device), null);
    }

    /// <summary>
    /// 经 device 的串口发给指定接收方（裁判系统：主控板后的模块），robot 为空时不指定机器人
    /// </summary>
    void Send(string device, int cmd, byte[] data, module_property_t receiver, CRobot_property_t robot)
    {
        ushort seq;
        lock (m_receivers)
            seq = m_seq++;
        ProtocalManager.SendPackage(device, (ushort)cmd, seq, data, data == null ? 0 : data.Length, receiver, robot);
    }

    /// <summary>
    /// 查询设备版本及CPU ID；主控板为广播查询，主控板及其后的各模块都回复
    /// </summary>
    public void CheckAllDeviceInfo(string device)
    {
        if (device == DeviceKeys.MAINBOARD)
        {
            module_property_t all;
            all.type = 0xFF;
            all.id = 0xFF;
            Send(device, ProtocolCommand.CMD_ID_QUERY_DEVICE_INFO, null, all, null);
            return;
        }
        Send(device, ProtocolCommand.CMD_ID_QUERY_DEVICE_INFO, null);
    }

    #region C620 / C610
    public void CheckMotorBasicInfo(string device)
    {
        Send(device, ProtocolCommand.CMD_ID_MOTOR_BASIC_CHECK, null);
    }

    /// <summary>
    /// 基本参数设置，code 为1恢复出厂值，other 按位：方向、电调温度保护、电机温度保护、EEPROM、高4位PWM频率
    /// </summary>
    public void SetMotorBasicInfo(byte id, byte code, byte pwmMode, ushort speedP, ushort speedI, ushort userMaxSpeed, byte other, string device)
    {
        motor_basicparam_set_request_t req;
        req.dt_id = id;
        req.dt_rerurndefault = code;
        req.dt_pwm_model = pwmMode;
        req.dt_pwm_speedp = speedP;
        req.dt_pwm_speedi = speedI;
        req.dt_pwm_usermaxspeed = userMaxSpeed;
        req.setpara = other;
        Send(device, ProtocolCommand.CMD_ID_MOTOR_BASIC_SET, req);
    }

    public void CheckMotorAdvanceInfo(string device)
    {
        Send(device, ProtocolCommand.CMD_ID_MOTOR_ADVANCE_CHECK, null);
    }

    /// <summary>
    /// 安全参数设置：输出电压、电流、转速限制
    /// </summary>
    public void SetMotorAdvanceInfo(byte id, ushort vLimit, ushort eLimit, ushort sLimit, string device)
    {
        motor_crypticparam_set_request_t req;
        req.dt_id = id;
        req.dt_outvoltage_limit = vLimit;
        req.dt_outecurrent_limit = eLimit;
        req.dt_outrotate_limit = sLimit;
        Send(device, ProtocolCommand.CMD_ID_MOTOR_ADVANCE_SET, req);
    }

    /// <summary>
    /// 数据交互：model 0 电流，1 速度
    /// </summary>
    public void DataExchange(byte deviceId, byte model, short value, string device)
    {
        motor_data_exchage_request_t req;
        req.dt_id = deviceId;
        req.control_model = model;
        req.model_value = value;
        Send(device, ProtocolCommand.CMD_ID_MOTOR_DATA_EXCHANGE, req);
    }
    #endregion

    #region GM6020
    public void CheckGM6020BasicInfo(string device)
    {
        Send(device, ProtocolCommand.CMD_ID_MOTOR_GM6020_BASIC_CHECK, null);
    }

    public void SetGM6020MotorBasicInfo(string device, motor_gm6020_basicparam_set_request_t req)
    {
        Send(device, ProtocolCommand.CMD_ID_MOTOR_GM6020_BASIC_SET, req);
    }

    public void CheckGM6020CurrentLoopInfo(string device)
    {
        Send(device, ProtocolCommand.CMD_ID_MOTOR_GM6020_CL_CHECK, null);
    }

    public void SetGM602CurrentLoopInfo(string device, motor_gm6020_cl_set_request_t req)
    {
        Send(device, ProtocolCommand.CMD_ID_MOTOR_GM6020_CL_SET, req);
    }

    /// <summary>
    /// 开始（或更新）周期数据交互：立即下发，之后每 ExchangePeriod 毫秒重发
    /// </summary>
    public void GM6020DataExchange(string device, motor_gm6020_data_exchage_request_t req)
    {
        lock (m_exchangeTimer)
        {
            m_exchangeDevice = device;
            m_exchangeReq = req;
        }
        OnExchangeTimer(null);
        m_exchangeTimer.Change(ExchangePeriod, ExchangePeriod);
    }

    void OnExchangeTimer(object state)
    {
        lock (m_exchangeTimer)
        {
            if (m_exchangeDevice != null)
                Send(m_exchangeDevice, ProtocolCommand.CMD_ID_MOTOR_GM6020_DATA_EXCHANGE, m_exchangeReq);
        }
    }

    /// <summary>
    /// 暂停：停止周期下发，曲线停止刷新
    /// </summary>
    public void SetExchangeDataPause()
    {
        m_exchangeTimer.Change(Timeout.Infinite, Timeout.Infinite);
    }

    /// <summary>
    /// 下线：停止周期下发，并下发给定值0让电机停止输出
    /// </summary>
    public void SetExchangeDataOffline()
    {
        SetExchangeDataPause();
        lock (m_exchangeTimer)
        {
            if (m_exchangeDevice == null)
                return;
            m_exchangeReq.gas_sig = 0;
            Send(m_exchangeDevice, ProtocolCommand.CMD_ID_MOTOR_GM6020_DATA_EXCHANGE, m_exchangeReq);
            m_exchangeDevice = null;
        }
    }
    #endregion

    #region UWB
    /// <summary>
    /// on 为1开始推送模组位置、角度，为0停止
    /// </summary>
    public void GetUWBPosYaW(byte on)
    {
        module_info_req_t req;
        req.bend = on;
        Send(DeviceKeys.UWB, ProtocolCommand.CMD_UWB_GET_POS_YAW, req);
    }

    public void SetImuCalib()
    {
        uwb_imu_calib_t req;
        req.is_calib = 0; //为0时进行标定
        Send(DeviceKeys.UWB, ProtocolCommand.CMD_UWB_IMU_CALIB, req);
    }

    public void GetUWBAnchPos(byte id)
    {
        get_anch_pos_t req = new get_anch_pos_t();
        req.anch_id = id;
        Send(DeviceKeys.UWB, ProtocolCommand.CMD_UWB_GET_ANCH_POS, req);
    }

    public void SetUWBAnchPos(byte id, short x, short y, short z)
    {
        set_anch_pos_t req;
        req.anch_id = id;
        req.x = x;
        req.y = y;
        req.z = z;
        Send(DeviceKeys.UWB, ProtocolCommand.CMD_UWB_SET_ANCH_POS, req);
    }

    /// <summary>
    /// mode 1 标签，2 基站；id 模块ID
    /// </summary>
    public void SetUWBWorkMode(byte mode, byte id)
    {
        set_work_model_t req;
        req.mode = mode;
        req.id = id;
        Send(DeviceKeys.UWB, ProtocolCommand.CMD_UWB_SET_WORK_MODE, req);
    }
    #endregion

    #region 裁判系统
    /// <summary>
    /// 经 device（主控板）查询其后一个模块的版本及CPU ID
    /// </summary>
    public void CheckRefereeModuleInfo(string device, module_property_t module)
    {
        Send(device, ProtocolCommand.CMD_ID_QUERY_DEVICE_INFO, null, module, null);
    }

    /// <summary>
    /// 读RFID卡，回复为 RFIDReadInfoEvent
    /// </summary>
    public void RFID_Read_Req(string deviceKey, module_property_t target, CRobot_property_t robot)
    {
        Send(deviceKey, RFID_Protocal_Command.CMD_RFID_READ, null, target, robot);
    }

    /// <summary>
    /// 写RFID卡，data 为 RFID_data_t 的8字节
    /// </summary>
    public void RFID_WRITE(string deviceKey, module_property_t target, CRobot_property_t robot, byte[] data)
    {
        Send(deviceKey, RFID_Protocal_Command.CMD_RFID_WRITE, data, target, robot);
    }
    #endregion
}
