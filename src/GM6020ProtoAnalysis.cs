/*
 * Decodes one received protocol frame for a named device. It reads the common header from the
 * start of the byte array, drops frames whose payload length is zero, then dispatches on the
 * command id. The payload starts right after the header and is read as the ack struct that matches
 * that command. Query and exchange replies are written into the shared DataManager singleton
 * together with a timestamp. Set acknowledgements only log and post a MotorBaseSetAckEvent.
 * Device-info replies also build a ModuleItem and post it through MainThreadEventCenter, so other
 * code learns of the device from that event.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using RaCtrlBox.ProtocolInterface;
using MotorUtility;

public class GM6020ProtoAnalysis
{


    /// <summary>
    /// The buffer must hold at least the header plus the payload struct for the command, because
    /// BytesToStruct reads from fixed offsets and takes the struct size from its type, not from
    /// hdr.length. Command ids that match no branch are ignored.
    /// </summary>
    public static void ProtocalAnalysis(byte[] package, string _deviceName)
    {

        DataManager data = DataManager.Instance;

        CommonHeader_V3 hdr = (CommonHeader_V3)Utility.BytesToStruct(package, 0, typeof(CommonHeader_V3));

        // A zero length means there is no payload past the header, so even a device-info reply is
        // dropped in that case.
        if (0 == hdr.length)
        {
            return;
        }

        // The payload offset is the marshalled size of the packed header, which is the same size
        // the send side uses when it builds frames.
        int commandIndexStart = Marshal.SizeOf(hdr);

        //设备查询回复
        if (ProtocolCommand.CMD_ID_QUERY_DEVICE_INFO == hdr.cmd_Id)
        {
            query_device_info_ack_t package_info = (query_device_info_ack_t)Utility.BytesToStruct(package,
                commandIndexStart, typeof(query_device_info_ack_t));

            // The per-device id map is keyed by the connection name and overwrites any earlier
            // entry. UpdageManager.UpdateDevice reads it back when it is called without an
            // explicit id.
            DataManager.Instance.DicDeviceIDs[_deviceName] = package_info.deviceId;

            package_info.deviceId.CopyTo(data.Cpu_id, 0);
            data.App_version = package_info.app_version;
            data.Loader_version = package_info.loader_version;
            data.CheckTime = System.DateTime.Now;
            data.Commom_Robot = hdr.robot;
            data.ProductInfo.ProductType = hdr.sender.type;
            // The same sender id byte is read twice with BitFormOneByte, at (0, 5) and at (5, 3),
            // splitting it into a submodule id and a submodule type. DeviceKeys.GetKeyTypeName
            // reads the same (5, 3) field to pick the motor subtype.
            data.ProductInfo.SubModuleID = Utility.BitFormOneByte(hdr.sender.id, 0, 5);
            data.ProductInfo.SubModuleType = Utility.BitFormOneByte(hdr.sender.id, 5, 3);
            data.ProductInfo.LoadVersion = package_info.loader_version;
            data.ProductInfo.AppVersion = package_info.app_version;
            package_info.deviceId.CopyTo(data.ProductInfo.CpuID, 0);
            data.ProductInfo.ProductName = _deviceName;
            // ProductID and ProductVersion are fixed values here. UpdageManager.GetProductConfig
            // sends exactly these when it is called without arguments.
            data.ProductInfo.ProductID = "motor";
            data.ProductInfo.ProductVersion = "0.0.0.0";

            // The robot header fields are copied into a robot_property_t because ModuleItem stores
            // that type.
            robot_property_t robotProperty;
            robotProperty.type = hdr.robot.type;
            robotProperty.id = hdr.robot.id;

            ModuleItem pushItem = new ModuleItem(hdr.sender.type, hdr.sender.id,
                package_info.loader_version,
                package_info.app_version, package_info.deviceId,
                robotProperty,
                package_info.reserved);
            MainThreadEventCenter.Instance.PostEvent(new ModuleItemObjectEvent(pushItem, _deviceName));
            Shell.WriteLine(Shell.INFO, "device_id:0x {0},AppVersion:{1},Load_version:{2}", Utility.hex2string(package_info.deviceId, 4), Utility.MakeLongVersionStr(package_info.app_version),
                Utility.MakeLongVersionStr(package_info.loader_version));

        }
        ///GM6020参数查询回复
        else if (hdr.cmd_Id == ProtocolCommand.CMD_ID_MOTOR_GM6020_BASIC_CHECK)
        {
            data.m_GM6020Data.basicParams =
                (motor_gm6020_parameter_check_ack_t)Utility.BytesToStruct(package,
                commandIndexStart, typeof(motor_gm6020_parameter_check_ack_t));
            data.m_GM6020Data.basicCheckTStamp = System.DateTime.Now;
            Shell.WriteLine(Shell.INFO, "收到基本数据查询包，并提交到数据中心");

        }
        //GM6020基本参数设置回复
        else if (hdr.cmd_Id == ProtocolCommand.CMD_ID_MOTOR_GM6020_BASIC_SET)
        {
            motor_gm6020_basicparam_set_ack_t mesg =
                (motor_gm6020_basicparam_set_ack_t)Utility.BytesToStruct(package,
                commandIndexStart, typeof(motor_gm6020_basicparam_set_ack_t));

            // Both outcomes post the same event carrying the raw recode, and only the log line
            // differs. Subscribers must therefore inspect recode to tell success from failure.
            if (0x00 == mesg.recode)
            {
                Shell.WriteLine(Shell.INFO, "电调基本参数设置成功");
                MainThreadEventCenter.Instance.PostEvent(new MotorBaseSetAckEvent("base", mesg.recode));
            }
            else
            {
                Shell.WriteLine(Shell.INFO, "电调基本参数设置失败:0x{0:X2}", mesg.recode);
                MainThreadEventCenter.Instance.PostEvent(new MotorBaseSetAckEvent("base", mesg.recode));
            }

        }
        //GM6020电流环查询回复
        else if (hdr.cmd_Id == ProtocolCommand.CMD_ID_MOTOR_GM6020_CL_CHECK)
        {
            data.m_GM6020Data.clParams = (motor_gm6020_cl_check_ack_t)Utility.BytesToStruct(package,
                commandIndexStart, typeof(motor_gm6020_cl_check_ack_t));
            data.m_GM6020Data.basicCheckTStamp = System.DateTime.Now;
            Shell.WriteLine(Shell.INFO, "收到电流环查询包，并提交到数据中心");

        }
        //GM6020电流环参数设置回复
        else if (hdr.cmd_Id == ProtocolCommand.CMD_ID_MOTOR_GM6020_CL_SET)
        {
            motor_gm6020_cl_set_ack_t mesg = (motor_gm6020_cl_set_ack_t)Utility.BytesToStruct(package,
                commandIndexStart, typeof(motor_gm6020_cl_set_ack_t));

            // This uses the same pattern as the basic set reply, but tags the event "cl" so
            // subscribers can tell the two acknowledgements apart.
            if (0x00 == mesg.recode)
            {
                Shell.WriteLine(Shell.INFO, "电调电流环参数设置成功");
                MainThreadEventCenter.Instance.PostEvent(new MotorBaseSetAckEvent("cl", mesg.recode));
            }
            else
            {
                Shell.WriteLine(Shell.INFO, "电调电流环参数设置失败:0x{0:X2}", mesg.recode);
                MainThreadEventCenter.Instance.PostEvent(new MotorBaseSetAckEvent("cl", mesg.recode));
            }

        }

        else if (hdr.cmd_Id == ProtocolCommand.CMD_ID_MOTOR_GM6020_DATA_EXCHANGE)
        {
            // Exchange replies are stored whatever their recode, and the push event is posted even
            // when the reply reports a failure. A non-zero recode is only logged.
            data.m_GM6020Data.exchangeParams
                = (motor_gm6020_data_exchage_ack_t)Utility.BytesToStruct(package,
                commandIndexStart, typeof(motor_gm6020_data_exchage_ack_t));

            data.m_GM6020Data.exchangeTStamp = System.DateTime.Now;

            if (0 != data.m_GM6020Data.exchangeParams.recode)
                Shell.WriteLine(Shell.INFO, "电调周期数据交互失败:0x{0:X2}", data.m_GM6020Data.exchangeParams.recode);

            MainThreadEventCenter.Instance.PostEvent(new ExchangeDataPushEvent());
        }
    }
}
