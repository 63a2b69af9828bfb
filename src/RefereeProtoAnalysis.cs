using System.Runtime.InteropServices;
using RaCtrlBox.ProtocolInterface;
using MotorUtility;

/// <summary>
/// 裁判系统模块回复解析：主控板及其后的装甲、测速、RFID等模块（"mainboard"、"strike"、"speedDetect"、"RFID"…）
/// </summary>
public class RefereeProtoAnalysis
{
    public static void ProtocalAnalysis(byte[] package, string _deviceName)
    {
        CommonHeader_V3 hdr = (CommonHeader_V3)Utility.BytesToStruct(package, 0, typeof(CommonHeader_V3));

        if (0 == hdr.length)
        {
            return;
        }

        int commandIndexStart = Marshal.SizeOf(hdr);

        //模块查询回复：存入裁判系统模块表，并通知升级页面
        if (ProtocolCommand.CMD_ID_QUERY_DEVICE_INFO == hdr.cmd_Id)
        {
            query_device_info_ack_t info = (query_device_info_ack_t)Utility.BytesToStruct(package,
                commandIndexStart, typeof(query_device_info_ack_t));

            CommonHeaderData item = new CommonHeaderData();
            item.robot = hdr.robot;
            item.module = hdr.sender;
            item.appVersion = info.app_version;
            item.loaderVersion = info.loader_version;
            item.deviceId = info.deviceId;
            DataManager.Instance.refereeModulesData.Push(item);

            ModuleItem pushItem = new ModuleItem(hdr.sender.type, hdr.sender.id, info.loader_version,
                info.app_version, info.deviceId, hdr.robot, info.reserved);
            MainThreadEventCenter.Instance.PostEvent(new ModuleItemObjectEvent(pushItem, _deviceName));
            Shell.WriteLine(Shell.INFO, "{0}[{1}] AppVersion:{2},Load_version:{3}", _deviceName, hdr.sender.id,
                Utility.MakeLongVersionStr(info.app_version), Utility.MakeLongVersionStr(info.loader_version));
        }
        //读卡回复
        else if (RFID_Protocal_Command.CMD_RFID_READ == hdr.cmd_Id)
        {
            RFID_data_t card = (RFID_data_t)Utility.BytesToStruct(package, commandIndexStart, typeof(RFID_data_t));
            MainThreadEventCenter.Instance.PostEvent(new RFIDReadInfoEvent(card, new Cmodule_property(hdr.sender.type, hdr.sender.id)));
        }
        //写卡回复
        else if (RFID_Protocal_Command.CMD_RFID_WRITE == hdr.cmd_Id)
        {
            byte recode = package[commandIndexStart];
            if (0x00 == recode)
                Shell.WriteLine(Shell.INFO, "RFID写卡成功");
            else
                Shell.WriteLine(Shell.ERROR, "RFID写卡失败:0x{0:X2}", recode);
        }
    }
}
