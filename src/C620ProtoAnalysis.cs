using System;
using System.Runtime.InteropServices;
using RaCtrlBox.ProtocolInterface;

/// <summary>
/// C620/C610 电调回复解析（"motor"、"motorC610"）
/// </summary>
public class C620ProtoAnalysis
{
    //数据交互曲线保留点数
    public const int QueMax = 500;

    public static void ProtocalAnalysis(byte[] package, string _deviceName)
    {
        DataManager data = DataManager.Instance;

        CommonHeader_V3 hdr = (CommonHeader_V3)Utility.BytesToStruct(package, 0, typeof(CommonHeader_V3));

        if (0 == hdr.length)
        {
            return;
        }

        int commandIndexStart = Marshal.SizeOf(hdr);

        //设备查询回复，同 GM6020
        if (ProtocolCommand.CMD_ID_QUERY_DEVICE_INFO == hdr.cmd_Id)
        {
            GM6020ProtoAnalysis.ProtocalAnalysis(package, _deviceName);
            data.ProductInfo.ProductID = _deviceName;
        }
        //基本参数查询回复
        else if (hdr.cmd_Id == ProtocolCommand.CMD_ID_MOTOR_BASIC_CHECK)
        {
            motor_parameter_check_ack_t ack = (motor_parameter_check_ack_t)Utility.BytesToStruct(package,
                commandIndexStart, typeof(motor_parameter_check_ack_t));
            data.bsDeviceCode = ack.dt_id;
            data.bsPwm_model = ack.dt_pwm_model;
            data.bsPwm_SpeedP = ack.dt_pwm_speedp;
            data.bsPwm_SpeedI = ack.dt_pwm_speedi;
            data.bsPwm_UserMaxSpeed = ack.dt_pwm_usermaxspeed;
            data.bsBasicRecode = ack.recode;
            data.BasicCheckTime = DateTime.Now;
            Shell.WriteLine(Shell.INFO, "收到基本数据查询包，并提交到数据中心");
        }
        //基本参数设置回复
        else if (hdr.cmd_Id == ProtocolCommand.CMD_ID_MOTOR_BASIC_SET)
        {
            motor_basicparam_set_ack_t mesg = (motor_basicparam_set_ack_t)Utility.BytesToStruct(package,
                commandIndexStart, typeof(motor_basicparam_set_ack_t));
            Shell.WriteLine(Shell.INFO, "电调基本参数设置结果:0x{0:X2}", mesg.recode);
            MainThreadEventCenter.Instance.PostEvent(new MotorBaseSetAckEvent("base", mesg.recode));
        }
        //高级参数查询回复
        else if (hdr.cmd_Id == ProtocolCommand.CMD_ID_MOTOR_ADVANCE_CHECK)
        {
            motor_crypticparam_check_ack_t ack = (motor_crypticparam_check_ack_t)Utility.BytesToStruct(package,
                commandIndexStart, typeof(motor_crypticparam_check_ack_t));
            data.adDeviceId = ack.dt_id;
            data.adVlimit = ack.dt_outvoltage_limit;
            data.adElimit = ack.dt_outecurrent_limit;
            data.adSlimit = ack.dt_outrotate_limit;
            data.AdvanceCheckTime = DateTime.Now;
            Shell.WriteLine(Shell.INFO, "收到高级数据查询包，并提交到数据中心");
        }
        //高级参数设置回复
        else if (hdr.cmd_Id == ProtocolCommand.CMD_ID_MOTOR_ADVANCE_SET)
        {
            motor_crypticparam_set_ack_t mesg = (motor_crypticparam_set_ack_t)Utility.BytesToStruct(package,
                commandIndexStart, typeof(motor_crypticparam_set_ack_t));
            Shell.WriteLine(Shell.INFO, "电调高级参数设置结果:0x{0:X2}", mesg.recode);
            MainThreadEventCenter.Instance.PostEvent(new MotorBaseSetAckEvent("advance", mesg.recode));
        }
        //数据交互回复
        else if (hdr.cmd_Id == ProtocolCommand.CMD_ID_MOTOR_DATA_EXCHANGE)
        {
            PelsaNo.DataStruct.motor_data_exchage_ack_t ack = (PelsaNo.DataStruct.motor_data_exchage_ack_t)Utility.BytesToStruct(package,
                commandIndexStart, typeof(PelsaNo.DataStruct.motor_data_exchage_ack_t));
            data.edDeviceid = ack.dt_id;
            data.edVoltage = ack.dt_valtage;
            data.edEcurrent = ack.dt_ecurrent;
            data.edSpeed = ack.dt_rotationalspeed;
            data.edDtTemp = ack.dt_dttemperature;
            data.edMotorTemp = ack.dt_motortemperature;
            data.edRecode = ack.recode;
            data.DataExchangeTime = DateTime.Now;
            if (data.edQuepoints.Count >= QueMax)
                data.edQuepoints.Dequeue();
            data.edQuepoints.Enqueue(ack.dt_rotationalspeed);

            if (0 != ack.recode)
                Shell.WriteLine(Shell.INFO, "电调周期数据交互失败:0x{0:X2}", ack.recode);

            MainThreadEventCenter.Instance.PostEvent(new ExchangeDataPushEvent());
        }
    }
}
