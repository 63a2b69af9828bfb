using System;
using System.Runtime.InteropServices;
using RaCtrlBox.ProtocolInterface;

/// <summary>
/// UWB 定位模块回复解析（"uwb"）
/// </summary>
public class UWBProtoAnalysis
{
    public static void ProtocalAnalysis(byte[] package, string _deviceName)
    {
        DataManager data = DataManager.Instance;

        CommonHeader_V3 hdr = (CommonHeader_V3)Utility.BytesToStruct(package, 0, typeof(CommonHeader_V3));

        if (0 == hdr.length)
        {
            return;
        }

        int commandIndexStart = Marshal.SizeOf(hdr);

        //模块ID与子类型（2 标签，3 基站），工作模式设置后会变
        data.UWBID = Utility.BitFormOneByte(hdr.sender.id, 0, 5);
        data.UWBType = Utility.BitFormOneByte(hdr.sender.id, 5, 3);

        //设备查询回复，同 GM6020
        if (ProtocolCommand.CMD_ID_QUERY_DEVICE_INFO == hdr.cmd_Id)
        {
            GM6020ProtoAnalysis.ProtocalAnalysis(package, _deviceName);
            data.ProductInfo.ProductID = _deviceName;
        }
        //模组位置、角度
        else if (hdr.cmd_Id == ProtocolCommand.CMD_UWB_GET_POS_YAW)
        {
            module_info_t info = (module_info_t)Utility.BytesToStruct(package, commandIndexStart, typeof(module_info_t));
            data.modInfoX = info.x;
            data.modInfoY = info.y;
            data.modInfoYaw = (short)info.yaw;
            info.distance.CopyTo(data.modInfoDist, 0);
            data.modInfoErrMask = (ushort)info.err_mask;
            data.modTime = DateTime.Now;
        }
        //IMU标定回复：0 收到，3 标定成功，其他失败
        else if (hdr.cmd_Id == ProtocolCommand.CMD_UWB_IMU_CALIB)
        {
            uwb_imu_calib_ack_t ack = (uwb_imu_calib_ack_t)Utility.BytesToStruct(package, commandIndexStart, typeof(uwb_imu_calib_ack_t));
            data.SetCalibAck = ack.recode;
            data.SetCalibAckTime = DateTime.Now;
        }
        //设置基站坐标回复
        else if (hdr.cmd_Id == ProtocolCommand.CMD_UWB_SET_ANCH_POS)
        {
            uwb_set_anch_buff_ack_t ack = (uwb_set_anch_buff_ack_t)Utility.BytesToStruct(package, commandIndexStart, typeof(uwb_set_anch_buff_ack_t));
            data.SetAnchAck = ack.recode;
            data.SetAnchAckTime = DateTime.Now;
        }
        //读取基站坐标回复
        else if (hdr.cmd_Id == ProtocolCommand.CMD_UWB_GET_ANCH_POS)
        {
            get_anch_pos_t pos = (get_anch_pos_t)Utility.BytesToStruct(package, commandIndexStart, typeof(get_anch_pos_t));
            data.anchId = pos.anch_id;
            data.anchX = pos.x;
            data.anchY = pos.y;
            data.anchZ = pos.z;
            data.anchTime = DateTime.Now;
        }
        //设置工作模式回复
        else if (hdr.cmd_Id == ProtocolCommand.CMD_UWB_SET_WORK_MODE)
        {
            uwb_set_work_mode_ack_t ack = (uwb_set_work_mode_ack_t)Utility.BytesToStruct(package, commandIndexStart, typeof(uwb_set_work_mode_ack_t));
            data.SetWorkModeAck = ack.recode;
            data.SetWorkModeAckTime = DateTime.Now;
        }
    }
}
